/*
 * A vertical layout group that leaves row placement to the base class along y, but sets each
 * child's width directly. Each child becomes as wide as this group's sizeDelta.x minus the left
 * and right padding.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [AddComponentMenu("Layout/Custom Vertical Layout Group", 151)]
    public class CustomVerticalLayout : HorizontalOrVerticalLayoutGroup
    {
        protected CustomVerticalLayout()
        { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            // The second argument, true, tells the base calculations that this group is vertical.
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal()
        {
            float width = rectTransform.sizeDelta.x;
            int paddingLeft = padding.left;
            int paddingRight = padding.right;
            // For example, a width of 300 with padding 10 and 20 makes each child 270 wide.
            float childWidth = width - (paddingLeft + paddingRight);
            for (int i = 0; i < transform.childCount; i++)
            {
                var rec = transform.GetChild(i).GetComponent<RectTransform>();

                rec.sizeDelta = new Vector2(childWidth, rec.sizeDelta.y);
            }
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }
}
