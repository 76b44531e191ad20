/*
 * Returns a RectTransform's rect size. When both width and height are zero, it falls back to
 * LayoutUtility's preferred size, then to an attached LayoutGroup's preferred size. A rect with
 * only one zero axis is returned unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtension
{
    public static Vector2 GetProperSize(this RectTransform rectTransform)
    {
        Vector2 size = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
        if (size.x == 0f && size.y == 0f)
        {
            size.x = LayoutUtility.GetPreferredWidth(rectTransform);
            size.y = LayoutUtility.GetPreferredHeight(rectTransform);
        }

        if (size.x == 0f && size.y == 0f)
        {
            var layout = rectTransform.GetComponent<LayoutGroup>();
            if (layout != null)
            {
                size.x = layout.preferredWidth;
                size.y = layout.preferredHeight;
            }
        }

        return size;
    }
}
