using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtension
{
    /// <summary>
    /// Uses the rect size, then the preferred layout size, then the LayoutGroup's preferred size,
    /// moving on only when both values are zero.
    /// </summary>
    public static Vector2 GetProperSize(this RectTransform rectTransform)
    {
        Vector2 vec2 = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
        // Only the case where both are zero counts as unsized, so a 0 by 100 rect is returned as
        // it is.
        if (vec2.x == 0f && vec2.y == 0f)
        {
            vec2.x = LayoutUtility.GetPreferredWidth(rectTransform);
            vec2.y = LayoutUtility.GetPreferredHeight(rectTransform);
        }

        if (vec2.x == 0f && vec2.y == 0f)
        {
            var layout = rectTransform.GetComponent<LayoutGroup>();
            // With no LayoutGroup the result stays zero.
            if (layout != null)
            {
                vec2.x = layout.preferredWidth;
                vec2.y = layout.preferredHeight;
            }
        }

        return vec2;
    }
}
