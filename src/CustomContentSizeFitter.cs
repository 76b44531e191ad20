/*
 * Resizes the attached RectTransform to its layout's preferred width and/or height just before
 * canvases render, in edit mode and in play mode, while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CustomContentSizeFitter : MonoBehaviour
{
    public bool fitX;
    public bool fitY;
    public RectTransform rect;
    int childCount;
    Vector2 size;

    private void OnEnable()
    {
        rect = GetComponent<RectTransform>();
        // Fit runs once per canvas render pass, and OnDisable removes it so a disabled fitter
        // stops resizing.
        Canvas.willRenderCanvases += Fit;
    }

    private void OnDisable()
    {
        Canvas.willRenderCanvases -= Fit;
    }

    private void Fit()
    {
        childCount = rect.childCount;
        size = rect.sizeDelta;
        if (fitX) size.x = LayoutUtility.GetPreferredWidth(rect);
        if (fitY) size.y = LayoutUtility.GetPreferredHeight(rect);
        rect.sizeDelta = size;
    }
}
