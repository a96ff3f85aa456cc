/*
 * Handles a drag for the follow joystick. Each pointer position is converted into parent-local UI
 * space and compared with the stored press origin to get a unit direction and a strength, and the
 * drag marker is moved to the finger. OnDrag uses the tracing handler. Once the finger is
 * RangeRadius or more from the origin, that handler moves the origin and both background rects
 * toward the finger, so the next drag event is measured from the new origin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
	/// <summary>
	/// The drag of FollowJoystick: the base is pulled along, so the finger never sits farther than
	/// RangeRadius from it.
	/// </summary>
	public partial class FollowJoystick
    {
        /// <summary>
        /// Keeps the press origin fixed. When the finger is at or beyond RangeRadius, the marker is
        /// drawn at the clamped point on the outer ring instead of under the finger.
        /// </summary>
        private bool onHandleNormalDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            var originUiPosition = mPointerDownUiPosition;
            var uiPosition = screenPosition2UIPosition(eventData.position);
            var fingerPosition = Vector2.zero;

            // axis and fingerPosition are filled even when this returns false. In that case
            // strength stays 0, because the finger is inside CoreRadius or the radii are invalid.
            var valid = calculateAxisAndFingerPosition(originUiPosition, uiPosition, out axis, out fingerPosition);

            strength = 0.0f;
            if (valid)
                strength = calculateStrength(originUiPosition, fingerPosition);

            DragInsideRT.gameObject.SetActive(false);
            DragOutsideRT.anchoredPosition = uiPosition;
            DragOutsideRT.gameObject.SetActive(true);

            float curDistance = Vector2.Distance(originUiPosition, uiPosition);
            if (curDistance >= RangeRadius)
            {
                DragOutsideRT.anchoredPosition = fingerPosition;
            }

            return valid;
        }

        //手指超出范围时，改变点击范围的原点，以实现跟随手指拖拽的效果
        private bool onHandleDragWithTraceFinger(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            var originUiPosition = mPointerDownUiPosition;
            var uiPosition = screenPosition2UIPosition(eventData.position);
            var fingerPosition = Vector2.zero;

            // Strength is measured from the origin before it moves, so a finger past the ring
            // gives exactly 1 this frame. The origin shift only changes what later events measure
            // from.
            bool valid = calculateAxisAndFingerPosition(originUiPosition, uiPosition, out axis, out fingerPosition);

            strength = 0.0f;
            if (valid)
                strength = calculateStrength(originUiPosition, fingerPosition);

            //调整拖拽UI图片的位置:状态调整
            DragInsideRT.gameObject.SetActive(false);
            DragOutsideRT.anchoredPosition = uiPosition;
            DragOutsideRT.gameObject.SetActive(true);

            //计算手指和摇杆最外圈的距离, 超出最外圈距离后, 摇杆需要跟随手指移动
            float distance = Vector2.Distance(originUiPosition, uiPosition);

            if (distance >= RangeRadius)
            {
                //改变起点
                // Moves the origin toward the finger by the overshoot. Example: RangeRadius 100
                // and finger 130 away give t = 30/130, so the origin moves 30 units and ends
                // exactly 100 from the finger.
                mPointerDownUiPosition = Vector2.Lerp(mPointerDownUiPosition, uiPosition, (distance - RangeRadius) / distance);
                // Both background rects are moved onto the shifted origin, so the drawn base stays
                // centred on the point that later drags measure from.
                BgEnableRT.anchoredPosition = mPointerDownUiPosition;
                BgPointRT.anchoredPosition = mPointerDownUiPosition;
            }

            return valid;
        }

        public override bool OnDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            bool traceFinger = true;
            if (traceFinger)
                return onHandleDragWithTraceFinger(eventData, out axis, out strength);

            return onHandleNormalDrag(eventData, out axis, out strength);
        }
    }
}
