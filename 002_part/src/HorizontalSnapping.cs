/*
 * Makes a horizontal scroll view snap to whole items after a drag and keeps a pagination toggle in
 * step. On start the grid is widened and padded so any cell can be centred. The grid's x position
 * at each item's normalized scroll value is then recorded. Ending a drag finds the recorded
 * position closest to the grid's current x and tweens there, but snapping is skipped while the
 * scroll rect uses inertia.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

using VelraVel.Common.Runtime.ExtensionMethods;

[RequireComponent(typeof(ScrollRect))]
public class HorizontalSnapping : MonoBehaviour, IEndDragHandler
{
    [SerializeField]
    int _startItemIndex;

    [SerializeField]
    ScrollRect _scrollRect;

    [SerializeField]
    GridLayoutGroup _grid;

    [SerializeField]
    GridLayoutGroup _pagination;

    float _padding;
    float _cellWidth;
    List<float> _positions;

    void Start()
    {
        AdjustSize();
        SavePositions();
    }

    void AdjustSize()
    {
        float width = _scrollRect.GetComponent<RectTransform>().rect.width;

        _cellWidth = _grid.cellSize.x;
        // Half the leftover viewport on each side lets the first and last cells sit centred. E.g.
        // viewport 800, cell 200, five items and spacing 20 give padding 300 and width 1000 + 80 +
        // 600 = 1680.
        _padding = (width - _cellWidth) / 2;

        int childCount = _grid.transform.childCount;
        _grid.GetComponent<RectTransform>().SetWidth((childCount * _grid.cellSize.x) + ((childCount - 1) * _grid.spacing.x) + (_padding * 2));
        _grid.padding.left = (int)_padding;

        // Toggling the component off and on makes the layout rebuild with the new padding.
        _grid.enabled = false;
        _grid.enabled = true;
    }

    /// <summary>
    /// Samples grid x for each normalized scroll position so snapping can compare raw positions.
    /// With one child, its only position is 0.
    /// </summary>
    void SavePositions()
    {
        _positions = new List<float>();

        int childCount = _grid.transform.childCount;

        for (int i = 0; i < childCount; ++i)
        {
            _scrollRect.horizontalNormalizedPosition = childCount > 1 ? (float)i / (childCount - 1) : 0f;

            _positions.Add(_grid.transform.localPosition.x);
        }
        _scrollRect.horizontalNormalizedPosition = childCount > 1 ? (float)_startItemIndex / (childCount - 1) : 0f;
        // The start index must be a valid child of both the grid and the pagination.
        _pagination.transform.GetChild(_startItemIndex).GetComponent<Toggle>().isOn = true;
    }

    int IndexOfClosestPosition(Vector3 position)
    {
        int index = 0;
        float deltaDistance = float.PositiveInfinity;

        for (int i = 0; i < _positions.Count; ++i)
        {
            float distance = Mathf.Abs(_positions[i] - position.x);
            // With >= a tie keeps the earlier index.
            if (distance >= deltaDistance)
                continue;

            deltaDistance = distance;
            index = i;
        }

        return index;
    }

    void Snap()
    {
        if (_scrollRect.inertia)
            return;

        Vector3 p = _grid.transform.localPosition;
        Snap(IndexOfClosestPosition(p));
    }

    void Snap(int index)
    {
        if (_scrollRect.inertia)
            return;

        Vector3 p = _grid.transform.localPosition;
        p.x = _positions[index];

        _grid.transform.DOLocalMoveX(p.x, 0.2f);
        _pagination.transform.GetChild(index).GetComponent<Toggle>().isOn = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Snap();
    }
}
