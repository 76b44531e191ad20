using UnityEngine;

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
        // Fit runs before every canvas render while enabled, in the editor too.
        Canvas.willRenderCanvases += Fit;
    }

    private void OnDisable()
    {
        Canvas.willRenderCanvases -= Fit;
    }

    private void Fit()
    {
        childCount = rect.childCount;

        rect.sizeDelta = size;
    }
}
