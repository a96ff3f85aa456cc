/*
 * Places the children of a RectTransform on an arc of a circle centred on their anchor reference
 * point, with one equal angular step per child. CalculateMaxCount works out the arc span, the
 * angle each child needs, how many children fit and where the first one goes. RecalculateLayout
 * then rotates that first position step by step for each child, and shrinks all children alike
 * when there are too many to fit. UpdateLayout runs the two in that order, and no Unity callback
 * in this class triggers it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Plugins.UGUIExpand
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("Layout/QuarterCircleLayout")]
    public class QuarterCircleLayout : UIBehaviour
    {
        [SerializeField] private float childMaxRadius = 25;
        [SerializeField] private float childMargin = 0.05f;

        /// <summary>
        /// 圆心坐标 (0,0)
        /// </summary>
        [SerializeField] private float mLayoutRadius = 110;
        [SerializeField] private float mLayoutStartDegreeAngle = 30;
        [SerializeField] private float mLayoutReverseWiseDirection = 1;
        [SerializeField] private float mLayoutEndDegreeAngle = 270;

        private int childMaxCount;
        private float childRadAngle;
        private float childScale;

        private float mLayoutStartRadAngle;
        private float mLayoutEndRadAngle;
        private float mLayoutRadAngles;

        private Vector2 mInitPosition;
        private Vector2 mStartPosition;

        private void CalculateMaxCount()
        {
            mLayoutStartRadAngle = Mathf.Deg2Rad * mLayoutStartDegreeAngle;
            mLayoutEndRadAngle = Mathf.Deg2Rad * mLayoutEndDegreeAngle;
            // With direction 1 the span runs clockwise from start round to end: start 30, end 270
            // gives 360 - 240 = 120 degrees, start 90, end 0 gives 90, equal angles a full circle;
            // otherwise it runs counterclockwise, 240 and 270 degrees.
            if (mLayoutReverseWiseDirection == 1)
                mLayoutRadAngles = 2 * Mathf.PI - (mLayoutEndRadAngle - mLayoutStartRadAngle + 2 * Mathf.PI) % (2 * Mathf.PI);
            else
                mLayoutRadAngles = (mLayoutEndRadAngle - mLayoutStartRadAngle + 2 * Mathf.PI) % (2 * Mathf.PI);
            mLayoutRadAngles = Mathf.Abs(mLayoutRadAngles);

            mInitPosition = new Vector2(mLayoutRadius, 0);

            // This is half the angle one child occupies on the arc: its padded radius as seen from
            // the centre at distance mLayoutRadius. With the defaults, atan2(26.25, 110) is about
            // 0.234 rad, so childRadAngle is about 0.469 rad (26.8 degrees). A 120 degree span
            // therefore holds int(4.47) = 4 children.
            var halfChildRadAngle = Mathf.Atan2(childMaxRadius * (1 + childMargin), mLayoutRadius);

            childRadAngle = halfChildRadAngle * 2;
            childMaxCount = (int)(mLayoutRadAngles / childRadAngle);

            var Cos = Mathf.Cos(mLayoutStartRadAngle);
            var Sin = Mathf.Sin(mLayoutStartRadAngle);

            // This rotates (mLayoutRadius, 0) by the start angle; with the defaults, 30 degrees
            // gives about (95.3, 55).
            mStartPosition.x = mInitPosition.x * Cos - mInitPosition.y * Sin;
            mStartPosition.y = mInitPosition.x * Sin + mInitPosition.y * Cos;

            // The scale is reset here because RecalculateLayout only ever lowers childScale and
            // overwrites childRadAngle. Skipping CalculateMaxCount would keep the shrunken values
            // after children are removed.
            childScale = 1;
        }

        public void RecalculateLayout()
        {
            var ChildCount = gameObject.transform.childCount;
            // When there are too many children, they are spread evenly over the span and each is
            // scaled so its padded radius matches half the chord. For 6 children on 120 degrees,
            // each gets 20 degrees: 110 * tan(10°) ≈ 19.4, divided by 1.05 ≈ 18.5, giving a scale
            // of about 0.74.
            if (ChildCount > childMaxCount)
            {
                //重新计算
                childRadAngle = mLayoutRadAngles / ChildCount;
                var halfChildWidth = mLayoutRadius * Mathf.Tan((childRadAngle) / 2.0f);

                var childRadius = halfChildWidth / (1 + childMargin);
                childScale = childRadius / childMaxRadius;
            }

            float radAngle = 0;
            var rt = gameObject.transform as RectTransform;
            foreach (RectTransform tChild in rt)
            {
                var Cos = Mathf.Cos(radAngle);
                var Sin = Mathf.Sin(radAngle);

                var position = new Vector2();
                if (mLayoutReverseWiseDirection == 1)
                {
                    position.x = (mStartPosition.x * Cos) - (mStartPosition.y * Sin);
                    position.y = (mStartPosition.x * Sin) + (mStartPosition.y * Cos);
                    // The first child sits exactly at mStartPosition. With direction 1, each
                    // following child steps clockwise; any other value steps counterclockwise.
                    radAngle -= childRadAngle;
                }
                else
                {
                    position.x = (mStartPosition.x * Cos) - (mStartPosition.y * Sin);
                    position.y = (mStartPosition.x * Sin) + (mStartPosition.y * Cos);
                    radAngle += childRadAngle;
                }

                tChild.anchoredPosition = position;
                tChild.localScale = new Vector3(childScale, childScale, childScale);
            }
        }

        [ContextMenu("UpdateLayout")]
        public void UpdateLayout()
        {
            CalculateMaxCount();
            RecalculateLayout();
        }
    }
}
