/*
 * Sizes the grid's cells so that constraintCount columns span the viewport's width. Fit is hooked
 * to Canvas.willRenderCanvases while the component is enabled, so it reruns before each canvas
 * render, edit mode included. It reads the viewport size through GetProperSize in
 * RectTransformExtension. Cell height is SizeY when fixed, otherwise the width times AspectYToX,
 * or equal to the width.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class GridFitToViewport : MonoBehaviour {
    public GridLayoutGroup gridLayoutGroup;
    public RectTransform viewportRect;
    public float AspectYToX = 1f;

    public bool scaleYbyX;
    public bool fixedSizeY;
    public float SizeY;

    private void OnEnable()
    {
        Canvas.willRenderCanvases += Fit;
    }
    private void OnDisable()
    {
        Canvas.willRenderCanvases -= Fit;
    }
    void Fit()
    {
        gridLayoutGroup = GetComponent<GridLayoutGroup>();

        Vector2 viewportSize = viewportRect.GetProperSize();

        int padLeft = gridLayoutGroup.padding.left;
        int padRight = gridLayoutGroup.padding.right;

        float spacingX = gridLayoutGroup.spacing.x;
        int columnCount = gridLayoutGroup.constraintCount;
        // With 600 wide, padding 10+10, 3 columns and spacing 12, this gives 580/3 - 12 + 4 =
        // 185.33 per cell.
        float dimX = ((viewportSize.x - (padLeft + padRight)) / columnCount) - (spacingX) + Mathf.Clamp((spacingX) / columnCount, 0, int.MaxValue);
        // fixedSizeY takes precedence over scaleYbyX when both are set.
        if (!fixedSizeY)
        {
            if (scaleYbyX)
                gridLayoutGroup.cellSize = new Vector2(dimX, dimX * AspectYToX);
            else
                gridLayoutGroup.cellSize = new Vector2(dimX, dimX);
        }
        else
            gridLayoutGroup.cellSize = new Vector2(dimX, SizeY);
    }
}
