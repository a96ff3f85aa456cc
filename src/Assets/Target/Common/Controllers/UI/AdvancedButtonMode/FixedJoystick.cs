/*
 * Controller for a joystick fixed at its background. The inner circle rests at the background's
 * anchored position, and each press or drag converts the finger's screen position to UI space and
 * measures it from there. When the shared calculation reports an axis, the inner circle follows
 * the finger. Otherwise the inner circle is hidden and the outer ring is drawn at the adjusted
 * position the calculation returns. Release puts both circles back at the background.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
    public class FixedJoystick : ModeBase
    {
        // 背景启用时的UnityImage
        public RectTransform BgEnableRT;
        
        // 内部圆的 UIImage
        public RectTransform DragInsideRT;
        
        // 外部圆的 UIImage
        public RectTransform DragOutsideRT;
        

        // 是否可以响应触控事件
        public override bool IsEnable
        {
            get
            {
                return mIsEnable;
            }

            set
            {
                // Enabling shows the inner circle at rest and disabling hides it; the outer ring
                // is hidden either way.
                mIsEnable = value;

                DragInsideRT.gameObject.SetActive(mIsEnable);
                DragInsideRT.anchoredPosition = BgEnableRT.anchoredPosition;

                DragOutsideRT.gameObject.SetActive(false);
                DragOutsideRT.anchoredPosition = BgEnableRT.anchoredPosition;
            }
        }

        // 恢复成初始状态,必须先改成本控制器
        public override void Reset()
        {
            // 检查
            if (BgEnableRT == null || DragInsideRT == null || DragOutsideRT == null)
            {
                Debug.LogError("FixedJoystick 模式下背景，中心圆的图都不能为空");
                return;
            }

            IsEnable = true;
        }

        // 当按下时的处理
        public override void OnPointerDown(PointerEventData eventData)
        {
            // 父类
            base.OnPointerDown(eventData);

            // 假装接受 鼠标拖拽
            Vector2 axis;
            float strength;
            // Running the drag logic on press places the circles under the finger at once; the
            // axis result is discarded because AdvancedButton raises axis events only from Update.
            OnDrag(eventData, out axis, out strength);
        }

        // 当松开时的处理
        public override void OnPointerUp()
        {
            // 父类
            base.OnPointerUp();

            // 中心圆复原
            DragInsideRT.gameObject.SetActive(true);
            // The inner circle is shown here regardless of IsEnable.
            DragInsideRT.anchoredPosition = BgEnableRT.anchoredPosition;

            // 外围圈圆隐藏
            DragOutsideRT.gameObject.SetActive(false);
            DragOutsideRT.anchoredPosition = BgEnableRT.anchoredPosition;
        }

        // 当Draging时,提供小方向和大小,只要True就表示成功触发了轴
        public override bool OnDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            // 开始位置
            Vector2 originalPosition = BgEnableRT.anchoredPosition;

            // 实时手指 UI坐标
            Vector2 fingerPosition = screenPosition2UIPosition(eventData.position);

            // 轴的原始坐标
            Vector2 virtualFingerPosition;

            // 计算轴和手指位置
            bool isFireEvent = calculateAxisAndFingerPosition(originalPosition, fingerPosition, out axis, out virtualFingerPosition);

            // 计算轴大小
            strength = 0.0f;
            // Strength is left at 0 when no axis is reported.
            if (isFireEvent)
                strength = calculateStrength(originalPosition, virtualFingerPosition);

            /////////////////////////////////////////////////
            //  绘制外围圆
            if (isFireEvent)
            {
                //--------------------------------
                // 中心圆

                // 移动手指指示的中心圆
                if (DragInsideRT)
                {
                    // The inner circle sits on the raw finger position, not on the calculated one.
                    DragInsideRT.anchoredPosition = fingerPosition;

                    DragInsideRT.gameObject.SetActive(true);
                }

                if (DragOutsideRT)
                {
                    DragOutsideRT.gameObject.SetActive(false);
                }
            }
            else
            {
                //--------------------------------
                // 中心圆

                if (DragInsideRT)
                {
                    DragInsideRT.gameObject.SetActive(false);
                }

                // 外围圆
                if (DragOutsideRT)
                {
                    // The outer ring takes virtualFingerPosition, the point the calculation
                    // returned in place of the raw finger.
                    DragOutsideRT.anchoredPosition = virtualFingerPosition;

                    DragOutsideRT.gameObject.SetActive(true);
                }
            }

            return isFireEvent;
        }
    }
}
