/*
 * Turns an invisible UI graphic into a button or on-screen joystick. Each pointer handler passes
 * its event through checkLimit, raises the matching UnityEvent and forwards the event to a
 * ModeBase controller. Start builds that controller from Mode and wires it to the assigned images.
 * A press starts a timer that Update advances to fire OnPressEvent, while a drag only stores the
 * latest PointerEventData. Update hands that data to the controller every frame, raising
 * OnAxisEvent when the controller reports an axis and OnInnerAxisEvent when it does not. IsEnable
 * lives on the controller, so it reads false until Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

using Assets.Target.Common.Controllers.UI.AdvancedButtonMode;

using Plugins.MobaEditor.Scripts.UIExtensions;

namespace Assets.Target.Common.Controllers.UI
{
    /// <summary>
    /// The CanvasGroup is fetched in Start and switched by the IsEnable setter, so requiring it
    /// keeps that lookup from coming back empty.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class AdvancedButton : MaskableGraphic,IPointerDownHandler,IPointerUpHandler,IPointerClickHandler,IBeginDragHandler,IEndDragHandler,IDragHandler
    {
        /// <summary>
        /// Each value maps to one ModeBase subclass in Start's switch.
        /// </summary>
        public enum ButtonMode
        {
            Button,                 // 普通点击按钮

            FixedJoystick,          // 固定摇杆

            FollowJoystick,         // 浮动摇杆

            FollowFixedPointJoystick, // 浮动但回固定点摇杆
        }
        /// <summary>
        /// Read only in Start, so a change made afterwards takes effect only when Start runs again
        /// and rebuilds the controller.
        /// </summary>
        public ButtonMode Mode;

        /// <summary>
        /// Stays null until Start runs; the IsEnable setter treats null as the sign that Start has
        /// not run yet.
        /// </summary>
        private CanvasGroup mCanvasGroup;

        // 实际工作的控制器
        private ModeBase mModeController;

        // 是否按住按钮了
        private bool mIsPress;

        // 按住计数器
        private float mPressTimer;

        // 摇杆的核心圆半径
        public float CoreRadius;
        // 摇杆触摸的移动范围半径
        public float RangeRadius;

        // 轴输入的开关,注意不是报销那个全局开关
        private bool mAxisEventOnOff;

        // 驱动摇杆的事件
        private PointerEventData mOnDragEventData;

        // 所在的 UI图,注意不是Canvas图
        public RectTransform ParentRT;

        // 原始UI地址
        public Vector2 OrginalUiPosition;

        // 背景启用时的UnityImage
        public RectTransform BgEnableRT;

        // 背景禁用时的 UIImage
        public RectTransform BgDisableRT;

        // 背景发光点的 UiImage
        public RectTransform BgHaloRT;

        // 摇杆背景点的Image
        public RectTransform BgPointRT;

        // 内部圆的 UIImage
        public RectTransform DragInsideRT;

        // 外部圆的 UIImage
        public RectTransform DragOutsideRT;


        // 单击事件，数据为最后点击发生时的手指XY坐标位置
        [FormerlySerializedAs("OnClickEvent")]
        [SerializeField]
        private MyUnityEvent<PointerEventData> mOnClickEvent = new MyUnityEvent<PointerEventData>();

        // 按下事件
        [FormerlySerializedAs("OnPointerDownEvent")]
        [SerializeField]
        private MyUnityEvent mOnPointerDownEvent = new MyUnityEvent();

        // 松开事件
        [FormerlySerializedAs("OnPointerUpEvent")]
        [SerializeField]
        private MyUnityEvent mOnPointerUpEvent = new MyUnityEvent();


        // 按住响应的间隔
        public float PressInterval = 0.2f;
        // 按住事件会发起多次，可以设置响应一次后取消该按住标志
        public bool PressOnce = true;

        // 按住事件
        [FormerlySerializedAs("OnPressEvent")]
        [SerializeField]
        private MyUnityEvent mOnPressEvent = new MyUnityEvent();


        // 开始准备拖动事件，数据为最后拖动发生时的手指XY坐标位置（不是最终拖动的位置）
        [FormerlySerializedAs("OnBeginDragEvent")]
        [SerializeField]
        private MyUnityEvent<Vector2> mOnBeginDragEvent = new MyUnityEvent<Vector2>();

        // 结束拖动事件
        [FormerlySerializedAs("OnEndDragEvent")]
        [SerializeField]
        private MyUnityEvent<Vector2> mOnEndDragEvent = new MyUnityEvent<Vector2>();
        
        // 拖动事件
        [FormerlySerializedAs("OnDragEvent")]
        [SerializeField]
        private MyUnityEvent<Vector2> mOnDragEvent = new MyUnityEvent<Vector2>();

        // 轴事件，第一个参数是轴的方向，是一个Vector2,范围是在[-1,1,-1,1]之间变化，第二个参数为轴强度，范围在[-1，1]之间，上层代码可以反向使用
        [FormerlySerializedAs("OnAxisEvent")]
        [SerializeField]
        private MyUnityEvent<Vector2, float> mOnAxisEvent = new MyUnityEvent<Vector2, float>();

        // 内部的轴事件
        private MyUnityEvent<Vector2, float> mOnInnerAxisEvent = new MyUnityEvent<Vector2, float>();

        /// <summary>
        /// Turning off legacy mesh generation makes Unity call the VertexHelper overload of
        /// OnPopulateMesh below.
        /// </summary>
        public AdvancedButton()
        {
			base.useLegacyMeshGeneration = false;
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // Leaving the vertex list empty draws nothing, while the Graphic still takes part in
            // UI raycasts, so the component acts as an invisible touch area above its images.
            toFill.Clear();
        }

        // 是否可以响应触控事件
        public bool IsEnable
        {
            get
            {
                // With no controller built yet the button counts as disabled, so checkLimit
                // rejects all input before Start.
                if (mModeController != null)
                    return mModeController.IsEnable;

                return false;
            }
            set
            {
                // Before Start, calling Start here builds the mode controller early, so it gets
                // the value too; Unity's own Start later keeps it.
                if (mCanvasGroup == null)
                    Start();
                if (mModeController != null)
                    mModeController.IsEnable = value;
                // Switching the CanvasGroup as well makes the whole group, children included,
                // non-interactable and transparent to raycasts while disabled.
                mCanvasGroup.interactable = value;
                mCanvasGroup.blocksRaycasts = value;
            }
        }

        /// <summary>
        /// The setters on this and the following event properties replace the event object, so
        /// listeners added to the old one are dropped.
        /// </summary>
        public MyUnityEvent<PointerEventData> OnClickEvent
        {
            get
            {
                return mOnClickEvent;
            }
            set
            {
                mOnClickEvent = value;
            }
        }

        public MyUnityEvent OnPointerDownEvent
        {
            get
            {
                return mOnPointerDownEvent;
            }
            set
            {
                mOnPointerDownEvent = value;
            }
        }

        public MyUnityEvent OnPointerUpEvent
        {
            get
            {
                return mOnPointerUpEvent;
            }
            set
            {
                mOnPointerUpEvent = value;
            }
        }

        public MyUnityEvent OnPressEvent
        {
            get
            {
                return mOnPressEvent;
            }
            set
            {
                mOnPressEvent = value;
            }
        }

        public MyUnityEvent<Vector2> OnBeginDragEvent
        {
            get
            {
                return mOnBeginDragEvent;
            }
            set
            {
                mOnBeginDragEvent = value;
            }
        }

        public MyUnityEvent<Vector2> OnEndDragEvent
        {
            get
            {
                return mOnEndDragEvent;
            }
            set
            {
                mOnEndDragEvent = value;
            }
        }

        public MyUnityEvent<Vector2> OnDragEvent
        {
            get
            {
                return mOnDragEvent;
            }
            set
            {
                mOnDragEvent = value;
            }
        }

        public MyUnityEvent<Vector2, float> OnAxisEvent
        {
            get
            {
                return mOnAxisEvent;
            }
            set
            {
                mOnAxisEvent = value;
            }
        }

        /// <summary>
        /// Not serialized, so listeners can only be added from code; it fires on frames where the
        /// controller's OnDrag returns false.
        /// </summary>
        public MyUnityEvent<Vector2, float> OnInnerAxisEvent
        {
            get
            {
                return mOnInnerAxisEvent;
            }
            set
            {
                mOnInnerAxisEvent = value;
            }
        }

        

        // 是否正在拖拽中
        public bool IsDragging
        {
            get
            {
                // True from an accepted OnBeginDrag until OnEndDrag or ResetButton clears it.
                return mAxisEventOnOff;
            }
        }

        protected override void Start()
        {
            // Because Start can run twice, the controller is rebuilt from scratch on each run and
            // only the enable state is carried over.
            base.Start();

            // Set by IsEnable when it ran this Start early; the rebuilt controller keeps it.
            bool wIsEnable = mModeController == null || mModeController.IsEnable;

            // 初始化 mModeController
            mCanvasGroup = GetComponent<CanvasGroup>();

            // Each case builds the controller for its mode, hands it only the images that mode
            // uses, and hides the images it ignores so they do not stay on screen.
            switch (Mode)
            {
                case ButtonMode.Button:
                    {
                        var wMC = new AdvancedButtonMode.Button();

                        wMC.BgEnableRT = this.BgEnableRT;
                        wMC.BgDisableRT = this.BgDisableRT;
                        wMC.BgHaloRT = this.BgHaloRT;

                        mModeController = wMC;

                        // Drag circles are optional in Button mode, hence the null checks before
                        // hiding them.
                        if (this.DragInsideRT != null)
                        {
                            this.DragInsideRT.gameObject.SetActive(false);
                        }
                        if (this.DragOutsideRT != null)
                        {
                            this.DragOutsideRT.gameObject.SetActive(false);
                        }
                    }
                    break;

                case ButtonMode.FixedJoystick:
                    {
                        var wMC = new FixedJoystick();

                        wMC.BgEnableRT = this.BgEnableRT;
                        wMC.DragInsideRT = this.DragInsideRT;
                        wMC.DragOutsideRT = this.DragOutsideRT;

                        mModeController = wMC;

                        // FixedJoystick is given no disabled or halo image, so both stay hidden in
                        // this mode.
                        if (this.BgDisableRT != null)
                        {
                            this.BgDisableRT.gameObject.SetActive(false);
                        }

                        if (this.BgHaloRT != null)
                        {
                            this.BgHaloRT.gameObject.SetActive(false);
                        }
                    }
                    break;

                case ButtonMode.FollowJoystick:
                    {
                        var wMC = new FollowJoystick();

                        // Both follow modes return their images to OrginalUiPosition on release
                        // and whenever IsEnable is set.
                        wMC.OrginalUiPosition = this.OrginalUiPosition;

                        wMC.BgEnableRT = this.BgEnableRT;

                        wMC.BgPointRT = this.BgPointRT;
                        wMC.DragInsideRT = this.DragInsideRT;
                        wMC.DragOutsideRT = this.DragOutsideRT;

                        mModeController = wMC;

                        if (this.BgHaloRT != null)
                        {
                            this.BgHaloRT.gameObject.SetActive(false);
                        }
                    }
                    break;

                case ButtonMode.FollowFixedPointJoystick:
                    {
                        var wMC = new FollowFixedPointJoystick();

                        wMC.OrginalUiPosition = this.OrginalUiPosition;

                        wMC.BgEnableRT = this.BgEnableRT;

                        wMC.BgPointRT = this.BgPointRT;
                        wMC.DragInsideRT = this.DragInsideRT;
                        wMC.DragOutsideRT = this.DragOutsideRT;

                        mModeController = wMC;

                        if (this.BgHaloRT != null)
                        {
                            this.BgHaloRT.gameObject.SetActive(false);
                        }

                    }
                    break;
            }

            // Radii, parent and canvas are copied once here; later edits to CoreRadius,
            // RangeRadius or ParentRT do not reach the controller until Start runs again.
            mModeController.CoreRadius = CoreRadius;
            mModeController.RangeRadius = RangeRadius;

            mModeController.ParentRT = ParentRT;
            mModeController.Canvas = canvas;
            
            // Reset checks the required images and, in each shown mode, sets IsEnable to true,
            // which positions and shows the resting images; it has to follow the assignments
            // above.
            mModeController.Reset();
            // Reset has just forced the controller on, so a false value captured before the
            // rebuild is applied again afterwards.
            if (!wIsEnable)
                mModeController.IsEnable = false;
        }

        private void Update()
        {
            // The press timer runs before the axis update, so on a frame where both apply
            // OnPressEvent fires first.
            onPressUpdate();
            onAxisEventUpdate();
        }

        /// <summary>
        /// Gate shared by all pointer handlers: the component must be active, the input must be the
        /// left or primary touch button, and the controller must be enabled unless the handler
        /// releases a press or drag begun before IsEnable went false.
        /// </summary>
        private bool checkLimit(PointerEventData eventData, bool releasing = false)
        {
            // IsActive is false when the component is disabled or its GameObject is inactive.
            if (!IsActive())
                return false;

            // Touches arrive as the Left button, so this passes touches and left mouse clicks and
            // drops right and middle clicks.
            if (PointerEventData.InputButton.Left != eventData.button)
                return false;

            // The releasing flag lets a pointer-up or end-drag through while disabled, so a
            // gesture begun before IsEnable went false can still finish.
            if (!IsEnable && !releasing)
                return false;

            return true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!checkLimit(eventData))
                return;

            // Adds a marker named after this button to the UI profiler timeline.
            UISystemProfilerApi.AddMarker("AdvancedButton.onClick", this);

            // 业务响应
            OnClickEvent.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!checkLimit(eventData))
                return;

            // 业务响应
            OnPointerDownEvent.Invoke();

            // 准备响应按住交互
            mIsPress = true;
            // Restarting the timer means the first OnPressEvent comes after PressInterval seconds
            // of holding, counted from this press.
            mPressTimer = 0.0f;

            // The controller updates its images for the press, such as the halo in Button mode or
            // the moved base in the follow modes.
            mModeController.OnPointerDown(eventData);

        }
        public void OnPointerUp(PointerEventData eventData)
        {
            // mIsPress serves as the releasing flag, so a release while disabled is handled only
            // if the press is still tracked; once PressOnce has cleared it, a disabled button
            // ignores the release.
            if (!checkLimit(eventData, mIsPress))
                return;

            // 业务响应
            OnPointerUpEvent.Invoke();

            // 取消响应
            mIsPress = false;

            // A disabled controller has already put its images back; its OnPointerUp would show
            // the inner circle again.
            if (IsEnable)
                mModeController.OnPointerUp();
        }

        /// <summary>
        /// Counts held time frame by frame. With PressInterval 0.2 at 60 frames per second
        /// (deltaTime about 0.0167) the event fires after about 12 frames; with PressOnce false it
        /// then repeats every 0.2 seconds until release.
        /// </summary>
        private void onPressUpdate()
        {
            if (!mIsPress)
                return;

            mPressTimer = mPressTimer + Time.deltaTime;
            if (mPressTimer >= PressInterval)
            {
                // The timer is zeroed rather than reduced by PressInterval, so time past the
                // threshold is dropped and each repeat starts counting afresh.
                mPressTimer = 0.0f;

                // 调用一次
                OnPressEvent.Invoke();

                // 是否一直持续
                if (PressOnce)
                    mIsPress = false;
            }
        }

        /// <summary>
        /// Only arms the axis updates; the axis itself is computed in Update from the data OnDrag
        /// stores.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!checkLimit(eventData))
                return;

            // 业务响应
            OnBeginDragEvent.Invoke(eventData.position);

            // 启动轴响应
            mAxisEventOnOff = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Passing mAxisEventOnOff as the releasing flag lets a drag that started while enabled
            // end even after IsEnable went false.
            if (!checkLimit(eventData, mAxisEventOnOff))
                return;

            // 业务响应
            OnEndDragEvent.Invoke(eventData.position);

            // 停止轴响应
            mAxisEventOnOff = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!checkLimit(eventData))
                return;

            OnDragEvent.Invoke(eventData.position);

            // Keeping the event object lets Update recompute the axis every frame, so OnAxisEvent
            // keeps firing while the finger holds still.
            mOnDragEventData = eventData;
        }

        private void onAxisEventUpdate()
        {
            if (!mAxisEventOnOff)
                return;

            // Guards the frames after OnBeginDrag where no drag event data has been stored yet.
            if (mOnDragEventData == null)
                return;

            Vector2 axis;
            float strength;

            // Axis and strength are raised on one event or the other every frame of a drag; in the
            // Button and FixedJoystick controllers strength is 0 on the false path.
            if (mModeController.OnDrag(mOnDragEventData, out axis, out strength))
            {
                // 业务响应
                OnAxisEvent.Invoke(axis, strength);
            }
            else
            {
                OnInnerAxisEvent.Invoke(axis, strength);
            }
        }


        public void ResetButton()
        {
            // Forces the released state without a pointer event, raising the events a release
            // would raise; it skips checkLimit and the IsEnable test.
            mIsPress = false;

            if(mModeController != null)
            {
                // Called even when no press was active, so the controller's images return to their
                // resting layout.
                mModeController.OnPointerUp();
            }
            
            // 业务响应
            OnPointerUpEvent.Invoke();

            // OnEndDragEvent gets Vector2.zero because there is no pointer position to report
            // here.
            if (mAxisEventOnOff)
            {
                OnEndDragEvent.Invoke(Vector2.zero);
                mAxisEventOnOff = false;
            }
        }
    }
}
