/*
 * Spacer that pads a row so that it and the siblings before it end on a column boundary, spanning
 * at least _minColSpan columns. The width is computed once after Start and again after each
 * disable, when the component is next updated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class FlexibleSpace : MonoBehaviour
    {
        [SerializeField] private int _minColSpan;
        [SerializeField] private float _colSize;
        [SerializeField] private float _colSpacing;
        [SerializeField] private LayoutElement _layout;

        bool _needsResize;

        void Start()
        {
            _needsResize = true;
        }

        void OnDisable()
        {
            _needsResize = true;
        }

        void Update()
        {
            if (_needsResize)
            {
                var currentWidth = 0f;
                // Adds up the widths of the siblings that come before this one.
                for (int i = 0; i < transform.parent.childCount && i < transform.GetSiblingIndex(); i++)
                {
                    var element = transform.parent.GetChild(i) as RectTransform;
                    currentWidth += element.rect.width;
                }

                
                // Example: a column of 90 and spacing of 10 make a pitch of 100. A current width
                // of 250 floors to 2, and max(2, minColSpan 2 - 1) + 1 = 3, so the target is 300
                // and the spacer's minWidth becomes 50.
                var setWidth = (Mathf.Max(Mathf.FloorToInt(currentWidth / (_colSize + _colSpacing)), _minColSpan - 1) + 1) * (_colSize + _colSpacing);
                _layout.minWidth = setWidth - currentWidth;

                // force update layout
                var layoutGroup = transform.parent as RectTransform;
                // A parent that ignores layout is not sized by its own parent, so its width is set
                // to the target directly.
                if (layoutGroup.GetComponent<LayoutElement>().ignoreLayout)
                {
                    var size = layoutGroup.sizeDelta;
                    size.x = setWidth;
                    layoutGroup.sizeDelta = size;
                }

                _needsResize = false;
            }
        }
    }
}
