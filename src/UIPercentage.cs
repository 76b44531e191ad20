using UnityEngine;
using UnityEngine.UI;

/* This script can be used anywhere in your project when you are using
 * the Unity UI System.
 * This script will allow you to Fit your image, panel or any ui 
 * element in it's parent, beased on the convenience you get.
 * 
 * Example :
 * An Image needs to be 80% of a panel that is inside another panel, It's in a responsive project
 * so the padding or margin on each element cannot be static, The image cannot have a set size either
 * at this time you can make the script handle its size and position.
 * simply attach the script to the image, drag the panel as the reference container and set 
 * the percentings to 80% for height and width. And the image will always be 80% depending on the
 * width and hieght of the reference panel
 */

[ExecuteInEditMode]
public class UIPercentage : MonoBehaviour
{
    private RectTransform rect;
    public RectTransform referenceRect;
    public bool heightControl = true;
    [Range(0, 100)] public float height = 50;
    public bool widthControl = true;
    [Range(0, 100)] public float width = 50;
    private Vector2 size;

    /// <summary>
    /// Without a reference, the root object's RectTransform is used. Fit is hooked to
    /// willRenderCanvases and must be unhooked in OnDisable, as the event is static.
    /// </summary>
    void OnEnable()
    {
        if (referenceRect == null)
        {
            referenceRect = transform.root.GetComponent<RectTransform>();
        }
        rect = GetComponent<RectTransform>();
        //Excute the creation when the canvas is updated, 
        //instead of Update() or FixedUpdate()
        Canvas.willRenderCanvases += Fit;
    }
    void OnDisable()
    {
        Canvas.willRenderCanvases -= Fit;
    }

    //Size is determined by the referencial height and width, or the current size on an uncontrolled axis
    void Fit()
    {
        // E.g. a reference 400 wide with width 80 gives 320. An uncontrolled axis keeps its
        // current sizeDelta. sizeDelta equals the size only for non-stretched anchors.
        float _width = (widthControl) ? (referenceRect.rect.width / 100) * width : rect.sizeDelta.x;
        float _height = (heightControl) ? (referenceRect.rect.height / 100) * height : rect.sizeDelta.y;
        size.Set(_width, _height);
        rect.sizeDelta = size;
    }

}
