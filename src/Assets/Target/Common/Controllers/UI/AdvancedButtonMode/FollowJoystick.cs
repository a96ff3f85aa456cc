using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
    /// <summary>
    /// Floating joystick that only computes the axis: unlike the fixed-point mode, OnDrag moves no
    /// circles after touch-down.
    /// </summary>
    public class FollowJoystick : ModeBase
    {
        // UI 初始开始位置
        public Vector2 OrginalUiPosition;

        // 背景启用时的UnityImage
        public RectTransform BgEnableRT;

        // 摇杆的点UnityImage
        public RectTransform BgPointRT;

        // 内部圆的 UIImage
        public RectTransform DragInsideRT;

        // 外部圆的 UIImage
        public RectTransform DragOutsideRT;

        // 按下时的始点
        private Vector2 mPointerDownUiPosition;

        // 是否可以响应触控事件
        public override bool IsEnable
        {
            get
            {
                return mIsEnable;
            }

            set
            {
                // All four images must be non-null, or this setter throws.
                mIsEnable = value;

                // 背景复原
                BgEnableRT.anchoredPosition = OrginalUiPosition;

                // 中心圆复原
                DragInsideRT.gameObject.SetActive(mIsEnable);
                DragInsideRT.anchoredPosition = OrginalUiPosition;

                // 摇杆点复原
                BgPointRT.gameObject.SetActive(false);
                BgPointRT.anchoredPosition = OrginalUiPosition;

                // 外围圈圆隐藏
                DragOutsideRT.gameObject.SetActive(false);
                DragOutsideRT.anchoredPosition = OrginalUiPosition;
            }
        }

        // 恢复成初始状态,必须先改成本控制器
        public override void Reset()
        {
            // 检查
            if (BgEnableRT == null || BgPointRT == null || DragInsideRT == null || DragOutsideRT == null)
            {
                Debug.LogError("FollowJoystick 模式下背景，中心圆的图都不能为空");
                return;
            }

            IsEnable = true;
        }

        // 当按下时的处理
        public override void OnPointerDown(PointerEventData eventData)
        {
            // 父类
            base.OnPointerDown(eventData);

            // 当前 UI坐标
            mPointerDownUiPosition = screenPosition2UIPosition(eventData.position);
            
            // 背景动到点下去的地方
            BgEnableRT.anchoredPosition = mPointerDownUiPosition;

            // 摇杆点动到点下去的地方
            BgPointRT.anchoredPosition = mPointerDownUiPosition;
            BgPointRT.gameObject.SetActive(true);

            // 假装接受 鼠标拖拽
            Vector2 axis;
            float strength;
            // Computed only for consistency with the other modes; the result is discarded and no
            // visuals change in OnDrag.
            OnDrag(eventData, out axis, out strength);
        }

        // 当松开时的处理
        public override void OnPointerUp()
        {
            // 父类
            base.OnPointerUp();

            // 背景复原
            BgEnableRT.anchoredPosition = OrginalUiPosition; 

            // 中心圆复原
            DragInsideRT.gameObject.SetActive(true);
            DragInsideRT.anchoredPosition = OrginalUiPosition;

            // 摇杆点复原
            BgPointRT.gameObject.SetActive(false);
            BgPointRT.anchoredPosition = OrginalUiPosition;
            
            // 外围圈圆隐藏
            DragOutsideRT.gameObject.SetActive(false);
            DragOutsideRT.anchoredPosition = OrginalUiPosition;
        }

        // 当Draging时,提供小方向和大小,只要True就表示成功触发了轴
        public override bool OnDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            // UI 位置
            Vector2 originalUiPosition = mPointerDownUiPosition;

            // 实时手指 UI坐标
            Vector2 fingerPosition = screenPosition2UIPosition(eventData.position);

            // 轴的原始坐标
            Vector2 virtualFingerPosition;

            // 计算轴和手指位置
            bool isFireEvent = calculateAxisAndFingerPosition(originalUiPosition, fingerPosition, out axis, out virtualFingerPosition);

            // 计算轴大小
            strength = 0.0f;
            // Strength stays 0 whenever the axis did not fire.
            if (isFireEvent)
                strength = calculateStrength(originalUiPosition, virtualFingerPosition);

            return isFireEvent;
        }
    }
}
