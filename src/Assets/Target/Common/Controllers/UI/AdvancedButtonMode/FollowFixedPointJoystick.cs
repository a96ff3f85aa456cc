/*
 * Controller for a floating joystick. A press moves the background and the joystick point to the
 * touch spot, drags are measured from that spot, and release returns every image to
 * OrginalUiPosition. mPointerDownUiPosition carries the press point from OnPointerDown to the drag
 * handlers, so it has to be set before OnDrag runs. During a drag the inner circle is hidden and
 * the outer ring marks the finger. Once the finger reaches RangeRadius, the ring is held back at
 * the calculated position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
    public class FollowFixedPointJoystick : ModeBase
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
                // Setting either value recentres all four images at OrginalUiPosition and hides
                // the point and the ring; the inner circle shows only while enabled.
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
                // With a missing image Reset stops here and IsEnable is not set.
                Debug.LogError("FollowFixedPointJoystick 模式下背景，中心圆的图都不能为空");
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
            // The point is visible only between press and release.
            BgPointRT.gameObject.SetActive(true);

            // 假装接受 鼠标拖拽
            Vector2 axis;
            float strength;
            // The drag logic runs on the press itself, so the ring appears under the finger
            // without waiting for movement; the axis result is discarded.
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
            // Release restores the same layout as enabling, except that the inner circle is always
            // shown.
            DragInsideRT.anchoredPosition = OrginalUiPosition;

            // 摇杆点复原
            BgPointRT.gameObject.SetActive(false);
            BgPointRT.anchoredPosition = OrginalUiPosition;

            // 外围圈圆隐藏
            DragOutsideRT.gameObject.SetActive(false);
            DragOutsideRT.anchoredPosition = OrginalUiPosition;
        }

        // 一般处理模式
        private bool onHandleNormalDrag(PointerEventData eventData, out Vector2 axis, out float strength)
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
            // Strength stays 0 when no axis is reported.
            if (isFireEvent)
                strength = calculateStrength(originalUiPosition, virtualFingerPosition);

            /////////////////////////////////////////////////
            //  绘制外围圆


            //--------------------------------
            // 中心圆
            DragInsideRT.gameObject.SetActive(false);

            // 外围圆
            DragOutsideRT.anchoredPosition = fingerPosition;

            // The ring is first placed on the raw finger and moved only in the out-of-range case
            // below.
            DragOutsideRT.gameObject.SetActive(true);

            // 超出范围了
            float lDistance = Vector2.Distance(originalUiPosition, fingerPosition);
            // The test is inclusive, so a finger exactly RangeRadius away already uses the
            // calculated position.
            if (lDistance >= RangeRadius)
            {
                DragOutsideRT.anchoredPosition = virtualFingerPosition;
            }

            // The result only decides which event AdvancedButton raises; the images are updated
            // the same way on both paths.
            return isFireEvent;
        }

        // 手指移动到哪里摇杆就移动到跟随点哪里的处理模式
        private bool onHandleDragWithTraceFinger(PointerEventData eventData, out Vector2 axis, out float strength)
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
            if (isFireEvent)
                strength = calculateStrength(originalUiPosition, virtualFingerPosition);

            /////////////////////////////////////////////////
            //  绘制外围圆

            //--------------------------------
            // 中心圆
            DragInsideRT.gameObject.SetActive(false);

            // 外围圆
            DragOutsideRT.anchoredPosition = fingerPosition;

            DragOutsideRT.gameObject.SetActive(true);

            //////////////////////////////////////////////////
            // 超出范围了

            // 当前位置到始点的距离
            float lDistance = Vector2.Distance(originalUiPosition, fingerPosition);
            if (lDistance >= RangeRadius)
            {
                // 浮动到手指位置
                // 新的USUI 位置
                mPointerDownUiPosition = Vector2.Lerp(mPointerDownUiPosition, fingerPosition, (lDistance - RangeRadius) / lDistance);

                // 背景动到点下去的地方
                BgEnableRT.anchoredPosition = mPointerDownUiPosition;

                // 摇杆点动到点下去的地方
                BgPointRT.anchoredPosition = mPointerDownUiPosition;
            }

            return isFireEvent;
        }

        // 当Draging时,提供小方向和大小,只要True就表示成功触发了轴
        public override bool OnDrag(PointerEventData eventData, out Vector2 axis, out float strength)
        {
            // The flag is fixed to false, so every drag takes the normal path and the press point
            // does not move during a drag.
            bool isDragWithTraceFinger = false;

            // 具体模式处理
            if (isDragWithTraceFinger)
            {
                return onHandleDragWithTraceFinger(eventData, out axis, out strength);
            }

            return onHandleNormalDrag(eventData, out axis, out strength);
        }
    }
}
