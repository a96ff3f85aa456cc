/*
 * Controller for the plain button mode: IsEnable swaps the enabled and disabled backgrounds, a
 * press lights the halo and a release hides it, and a drag measures the finger from the enabled
 * background's anchored position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Target.Common.Controllers.UI.AdvancedButtonMode
{
    /// <summary>
    /// Members use all three images without checks, so Reset has to pass its null test before the
    /// controller is used.
    /// </summary>
    public class Button : ModeBase
    {
        // 背景可点击的 UIImage
        public RectTransform BgEnableRT;

        // 背景禁用时的 UIImage
        public RectTransform BgDisableRT;

        // 背景发光点的 UiImage
        public RectTransform BgHaloRT;

        // 是否可以响应触控事件
        public override bool IsEnable
        {
            get
            {
                return mIsEnable;
            }

            set
            {
                mIsEnable = value;

                // 激活或者禁用 对应的图像
                BgEnableRT.gameObject.SetActive(mIsEnable);
                BgDisableRT.gameObject.SetActive(!mIsEnable);
                // The halo is hidden on every set, so disabling during a press also turns it off.
                BgHaloRT.gameObject.SetActive(false);
            }
        }

        // 恢复成初始状态,必须先改成本控制器
        public override void Reset()
        {
            // 检查
            if (BgEnableRT == null || BgDisableRT == null || BgHaloRT == null)
            {
                Debug.LogError("Button 模式下按钮的背景图不能为空");
                // Returning early leaves IsEnable unset and the images in whatever state they had.
                return;
            }

            IsEnable = true;
        }

        // 当按下时的处理
        public override void OnPointerDown(PointerEventData eventData)
        {
            // 父类
            base.OnPointerDown(eventData);

            BgHaloRT.gameObject.SetActive(true);
        }

        // 当松开时的处理
        public override void OnPointerUp()
        {
            // 父类
            base.OnPointerUp();

            BgHaloRT.gameObject.SetActive(false);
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
            bool result = calculateAxisAndFingerPosition(originalPosition, fingerPosition, out axis, out virtualFingerPosition);

            // 计算轴大小
            strength = 0.0f;
            // Strength stays 0 when no axis is reported, so listeners never see a leftover value.
            if (result)
                strength = calculateStrength(originalPosition, virtualFingerPosition);

            return result;
        }
    }
}
