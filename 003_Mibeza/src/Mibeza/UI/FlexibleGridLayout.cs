/*
 * Places each child of a UI element left to right at its own width and height, starting a new row
 * when the running horizontal position reaches the container's width, with padding and spacing
 * added as offsets. All positioning is done in CalculateLayoutInputVertical; the other layout
 * overrides are left empty.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza.UI;

namespace Mibeza.UI
{
    /// <summary>
    /// This is a simple layout manager, offering similar functionality to the Grid Layout Group component, but the cells will match the size of each element.
    /// It is a work in progress
    /// </summary>
    public class FlexibleGridLayout : LayoutGroup
    {
        [SerializeField] private Vector2 spacing;

        private float maxContainterWidth;

        public override void CalculateLayoutInputVertical()
        {
            // The base horizontal pass rebuilds rectChildren, which the loop below reads.
            base.CalculateLayoutInputHorizontal();

            maxContainterWidth = GetComponent<RectTransform>().rect.width;

            int rows = 0;

            float xPosition = 0;
            float yPosition = 0;

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform item = rectChildren[i];

                float proposedXPosition = xPosition + padding.left;
                float proposedYPosition = yPosition + padding.top;
                xPosition = xPosition + spacing.x + item.rect.width;

                // With a width of 300, spacing.x of 10 and children 100 wide, the running x goes
                // 110, 220, then 330, so the third child moves to row 1 at x = padding.left.
                if (xPosition >= maxContainterWidth)
                {
                    xPosition = 0;
                    rows++;
                    // The row offset uses the wrapping child's height for every earlier row.
                    yPosition = rows * (item.rect.height + spacing.y);

                    proposedXPosition = xPosition + padding.left;
                    proposedYPosition = yPosition + padding.top;
                    xPosition = xPosition + spacing.x + item.rect.width;
                }

                SetChildAlongAxis(item, 0, proposedXPosition, item.rect.width);
                SetChildAlongAxis(item, 1, proposedYPosition, item.rect.height);
            }
        }

        public override void CalculateLayoutInputHorizontal()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }
}
