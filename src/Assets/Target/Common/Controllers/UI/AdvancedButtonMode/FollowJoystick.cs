using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
    /// <summary>
    /// Floating joystick: the base jumps to the touch point on press, and OnDrag (in
    /// FollowJoystick.Drag.cs) pulls it along after the finger.
    /// </summary>
    public partial class FollowJoystick : ModeBase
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
            // The press itself places the handle; the axis result is discarded here.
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
    }
}
