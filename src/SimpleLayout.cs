/*
 * Arranges the children of a RectTransform on a grid of equal cells, filling rows in a chosen
 * horizontal and vertical direction and wrapping after fixedColumn children. RecalculateLayout
 * sets each child's anchoredPosition from UnitSize, Space, a centring offset and Offset, and
 * OnLayoutPositionModify may then adjust the result. The hierarchy and size callbacks only call
 * SetDirty, which merges all changes within a frame into one recalculation on the next frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[DisallowMultipleComponent]
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
[AddComponentMenu("Layout/SimpleLayout")]
public class SimpleLayout : UIBehaviour
{
    private bool dirty;

    /// <summary>
    /// 每个元素的大小
    /// </summary>
    public Vector2 UnitSize = Vector2.one * 100;

    /// <summary>
    /// 每个元素之间的间隔
    /// </summary>
    public Vector2 Space = Vector2.zero;
    /// <summary>
    /// 排序轴向，第一个点从哪里展开
    /// </summary>
    public Axis Ranked = Axis.Righ_Down;

    /// <summary>
    /// 整体的偏移
    /// </summary>
    public Vector2 Offset = Vector2.zero;

    public enum AnchorCenter
    {
        None,
        Horizontal,
        Vertical,
        Cross,
    }

    public enum Axis
    {
        Righ_Down,
        Left_Down,
        Righ_Top,
        Left_Top,
    }

    public AnchorCenter CenterPoint = AnchorCenter.None;

    /// <summary>
    /// 每几个元素换行显示，0表示不换行显示
    /// </summary>
    public int fixedColumn = 0;

    public Func<int, Vector2, Vector2> OnLayoutPositionModify;

    [ContextMenu("Recalculate")]
    public void RecalculateLayout()
    {
        Vector2 axis = getLayoutDirection();

        int childCount = transform.childCount;
        Vector2 cellHalfSize = UnitSize * 0.5f;
        // The first cell starts half a cell from the origin in the fill direction. With Righ_Down
        // and UnitSize 100, the first child is at (50, -50) before the offset is added.
        var firstPosition = new Vector2(axis.x * cellHalfSize.x, axis.y * cellHalfSize.y);
        var offset = CalculateOffset(childCount, axis);

        //子项的下标以及在列表中已经转体器的个数
        for (int i = 0, index = 0; i < childCount; i++, index++)
        {
            var element = transform.GetChild(i) as RectTransform;

            // After fixedColumn children the row wraps: x returns to the first column and y moves
            // one cell height plus Space.y in the fill direction. With fixedColumn 0, every child
            // stays in one row.
            if (fixedColumn > 0 && index >= fixedColumn)
            {
                index = 0;
                firstPosition.x = axis.x * cellHalfSize.x;
                firstPosition.y += (axis.y * (UnitSize.y + Space.y));
            }
            var position = firstPosition + offset;
            if (OnLayoutPositionModify != null)
            {
                // The callback receives the child index and the computed position, offsets
                // included, and its return value replaces that position.
                position = OnLayoutPositionModify(i, position);
            }
            element.anchoredPosition = position;
            firstPosition.x += (axis.x * (UnitSize.x + Space.x));
        }
        dirty = false;
    }

    private Vector2 CalculateOffset(int childCount, Vector2 axis)
    {
        // With fixedColumn set, centring always counts fixedColumn columns, even when fewer
        // children exist. Rows round up, so 7 children in 3 columns count as 3 rows.
        int columnCount = fixedColumn > 0 ? fixedColumn : childCount;
        int rowCount = fixedColumn > 0 ? Mathf.CeilToInt(childCount / (float)fixedColumn) : 1;
        Vector2 centerPoint = getCenterPoint();
        // The block is shifted back against the fill direction by half its size on each centred
        // axis. For Horizontal, Righ_Down, 3 children, UnitSize.x 100 and Space.x 10: the shift is
        // -0.5, the unit part -150, the space part -10, total -160, so the children land at x
        // -110, 0 and 110.
        var centerShift = new Vector2(-axis.x * centerPoint.x, -axis.y * centerPoint.y);
        var SpaceCompensation = new Vector2((columnCount - 1) * (centerShift.x * Space.x),
                                             (rowCount - 1) * (centerShift.y * Space.y));
        var unitOffset = new Vector2(columnCount * (centerShift.x * UnitSize.x), rowCount * (centerShift.y * UnitSize.y));
        return unitOffset + SpaceCompensation + Offset;
    }

    public Vector2 getLayoutDirection()
    {
        switch (Ranked)
        {
            case Axis.Righ_Down:
            default:
                return new Vector2(1, -1);
            case Axis.Left_Down:
                return new Vector2(-1, -1);
            case Axis.Righ_Top:
                return new Vector2(1, 1);
            case Axis.Left_Top:
                return new Vector2(-1, 1);
        }
    }

    public Vector2 getCenterPoint()
    {
        switch (CenterPoint)
        {
            case AnchorCenter.None:
            default:
                return Vector2.zero;
            case AnchorCenter.Horizontal://居中
                return new Vector2(0.5f, 0);
            case AnchorCenter.Vertical://垂直
                return new Vector2(0, 0.5f);
            case AnchorCenter.Cross://十字交叉
                return new Vector2(0.5f, 0.5f);
        }
    }

    public void SetDirty()
    {
        // The flag keeps repeated calls within one frame from starting more than one coroutine,
        // and an inactive component schedules nothing.
        if (IsActive() && !dirty)
        {
            dirty = true;
            StartCoroutine(DelayedRecalculate());
        }
    }

    IEnumerator DelayedRecalculate()
    {
        yield return null;
        // The flag is checked again because a direct RecalculateLayout call during the wait clears
        // it, which makes this pass unnecessary.
        if (dirty)
        {
            RecalculateLayout();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The flag is cleared first so that enabling always schedules a fresh layout.
        dirty = false;
        SetDirty();
    }

    #region callback

    private void OnTransformChildrenChanged()
    {
        SetDirty();
    }

    protected override void OnTransformParentChanged()
    {
        base.OnTransformParentChanged();
        SetDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetDirty();
    }

    protected override void OnCanvasHierarchyChanged()
    {
        base.OnCanvasHierarchyChanged();
        SetDirty();
    }

    protected override void OnCanvasGroupChanged()
    {
        base.OnCanvasGroupChanged();
        SetDirty();
    }

    #endregion

    [ContextMenu("test")]
    void Test()
    {
        var rt = transform as RectTransform;
        // This sets each edge 50 units out from the anchors; for point anchors that gives a 100 by
        // 100 rect.
        rt.offsetMin = new Vector2(-50, -50);
        rt.offsetMax = new Vector2(50, 50);
    }
}
