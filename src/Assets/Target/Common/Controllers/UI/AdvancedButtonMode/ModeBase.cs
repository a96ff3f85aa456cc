/*
 * Base for joystick-style input modes. Subclasses receive pointer down, up and drag events. They
 * share helpers that map screen points into ParentRT's local space and turn a press origin and a
 * finger point into a unit direction and a strength from 0 to 1 between CoreRadius and
 * RangeRadius. Unless overridden, OnDrag reports no input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
	public abstract class ModeBase
    {
        public float CoreRadius;
        public float RangeRadius;
        public RectTransform ParentRT;
        public Canvas Canvas;

        protected bool mIsEnable;
        public virtual bool IsEnable
        {
            get { return mIsEnable; }
            set { mIsEnable = value;}
        }

        public abstract void Reset();

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp()
        {
        }

        public virtual bool OnDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            axis = Vector2.zero;
            strength = 0.0f;
            return false;
        }

        protected Vector2 screenPosition2UIPosition(Vector2 screenPosition)
        {
            Vector2 uiPosition;
            // Uses the canvas's world camera. The result is in ParentRT's local space, so the
            // origin and the finger point must both come through here to be comparable.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ParentRT, screenPosition, Canvas.worldCamera, out uiPosition);
            return uiPosition;
        }

        //计算方向向量 & 手指位置
        protected bool calculateAxisAndFingerPosition(Vector2 originPosition, Vector2 uiPosition, out Vector2 axis, out Vector2 fingerPosition)
        {
            float distance = Vector2.Distance(originPosition, uiPosition);

            axis = (uiPosition - originPosition);
            axis.Normalize();

            fingerPosition = uiPosition;
            if (CoreRadius >= RangeRadius)
            {
                Debug.LogError("错误的参数 核心圈 >= 最外圈");
                return false;
            }

            if (distance <= CoreRadius)
            {
                return false;
            }

            if (distance >= RangeRadius)
            {
                // Clamps the finger onto the outer ring along the direction. Example: origin
                // (0,0), finger (0,150) and RangeRadius 100 give fingerPosition (0,100).
                fingerPosition = axis * RangeRadius + originPosition;
            }
            return true;
        }

        protected float calculateStrength(Vector2 originPosition, Vector2 fingerPosition)
        {
            Vector2 axis = fingerPosition - originPosition;
            axis.Normalize();
            Vector2 corePosition = originPosition + axis*CoreRadius;

            float strength = 0.0f;

            float distance = Vector2.Distance(corePosition, fingerPosition);
            if (Mathf.Abs(distance) > 0.0f)
            {
                // Distance is measured from the point CoreRadius out along the direction. Example:
                // CoreRadius 20, RangeRadius 100 and a finger 60 away give 40/80 = 0.5. A finger
                // clamped to the ring gives 1.
                strength = distance / (RangeRadius - CoreRadius);
            }
            
            return strength;
        }
    }
}
