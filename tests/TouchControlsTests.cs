/*
 * Drives the touch-control components by calling their pointer and drag handlers directly with
 * hand-built PointerEventData. It steps EngineLoop frames between calls so that per-frame work,
 * such as repeated presses and axis output, happens. Every listener appends a short string to one
 * shared log, and Expect compares that log in order and then empties it, so each check covers only
 * what happened since the previous one. Make and MakeEnchanced wire all listeners and then run one
 * frame, so the component has started before a test touches it.
 */
using System.Collections.Generic;
using Assets.Target.Common.Controllers.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Mode = Assets.Target.Common.Controllers.UI.AdvancedButton.ButtonMode;
using Btn = UnityEngine.EventSystems.PointerEventData.InputButton;

namespace Tests
{
    /// <summary>Touch controls on an overlay canvas (a screen point is a canvas point), events handed in as the EventSystem would.</summary>
    public class TouchControlsTests : SceneTest
    {
        /// <summary>
        /// Order matters here: Expect compares the whole sequence, so an extra, missing or
        /// reordered event fails the test.
        /// </summary>
        readonly List<string> log = new List<string>();
        AdvancedButton button;

        /// <summary>
        /// The log is cleared after comparing, so Expect() with no arguments asserts that nothing
        /// was raised since the last check.
        /// </summary>
        void Expect(params string[] events) { Assert.Equal(events, log); log.Clear(); }

        /// <summary>
        /// Vector2.ToString rounds to two decimals, for example (60.00, 0.00), so positions are
        /// compared as exact strings with no float tolerance.
        /// </summary>
        static string At(RectTransform rt) { return rt.anchoredPosition.ToString(); }

        /// <summary>
        /// activeSelf reads the object's own flag, not whether its parents are active too.
        /// </summary>
        static bool On(RectTransform rt) { return rt.gameObject.activeSelf; }

        /// <summary>
        /// Only position and button are set, and the button defaults to left, the one the controls
        /// react to.
        /// </summary>
        static PointerEventData Pointer(float x, float y, Btn b = Btn.Left)
        {
            return new PointerEventData(null) { position = new Vector2(x, y), button = b };
        }

        /// <summary>
        /// Passing false for worldPositionStays keeps the new rect's local defaults under its
        /// parent, so anchored positions start at zero.
        /// </summary>
        static RectTransform Ui(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// Each call makes a fresh root canvas, so controls built within one test never share a
        /// parent.
        /// </summary>
        static Transform Canvas() { return new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>().transform; }

        /// <summary>An AdvancedButton (core 20) whose fields are set while inactive, then started by the first frame.</summary>
        AdvancedButton Make(Mode mode, float range = 100, float ox = 0, float oy = 0, bool enable = true)
        {
            // Area becomes ParentRT and also holds every background and knob image, as siblings of
            // the button.
            var area = Ui("Area", Canvas());
            var go = Ui("Button", area).gameObject;
            // The object stays inactive so the component does not wake before its fields and
            // images are assigned; activating it below starts it with everything in place.
            go.SetActive(false);
            var b = button = go.AddComponent<AdvancedButton>();
            // With core 20 and range 100, the strengths checked later match (distance − 20) / (100
            // − 20), so a pointer 60 out gives 0.50. The original UI position is where the
            // fixed-point mode puts its images after release.
            b.Mode = mode; b.CoreRadius = 20; b.RangeRadius = range; b.ParentRT = area; b.OrginalUiPosition = new Vector2(ox, oy);
            b.BgEnableRT = Ui("Enable", area); b.BgDisableRT = Ui("Disable", area); b.BgHaloRT = Ui("Halo", area);
            b.BgPointRT = Ui("Point", area); b.DragInsideRT = Ui("Inside", area); b.DragOutsideRT = Ui("Outside", area);
            b.OnPointerDownEvent.AddListener(() => log.Add("down"));
            b.OnPointerUpEvent.AddListener(() => log.Add("up"));
            b.OnClickEvent.AddListener(e => log.Add("click"));
            b.OnBeginDragEvent.AddListener(v => log.Add("begin"));
            // The end vector is logged exactly as raised, for example end (300.00, 0.00) after a
            // drag, or (0.00, 0.00) from a reset.
            b.OnEndDragEvent.AddListener(v => log.Add("end " + v));
            // Axis and inner events carry a direction and a strength, and the strength is logged
            // to two decimals.
            b.OnAxisEvent.AddListener((a, s) => log.Add("axis " + a + " " + s.ToString("0.00")));
            b.OnInnerAxisEvent.AddListener((a, s) => log.Add("inner " + a + " " + s.ToString("0.00")));
            // This is set before activation, so the button starts out disabled rather than being
            // switched off afterwards.
            if (!enable) b.IsEnable = false;
            go.SetActive(true);
            // One 0.1 s frame lets the component run its start-up with the assigned fields.
            EngineLoop.RunFrame(0.1f);
            return b;
        }

        /// <summary>Moves the pointer, hands the drag to the button, and runs the frame that turns it into an axis.</summary>
        void Drag(PointerEventData p, float x, float y)
        {
            p.position = new Vector2(x, y);
            button.OnDrag(p);
            EngineLoop.RunFrame(0.1f);
        }

        [Fact]
        public void ButtonModePressHoldReleaseClickDisableAndReset()
        {
            // A fresh Button-mode control is enabled and shows only its enable background.
            var b = Make(Mode.Button);
            Assert.True(b.IsEnable && On(b.BgEnableRT));
            Assert.False(On(b.BgDisableRT) || On(b.BgHaloRT) || On(b.DragInsideRT) || On(b.DragOutsideRT));
            b.OnPressEvent.AddListener(() => log.Add("press"));
            PointerEventData clicked = null;
            b.OnClickEvent.AddListener(e => clicked = e);
            var p = Pointer(5, 5);

            // The halo shows while the pointer is held and hides again after release.
            b.OnPointerDown(p);
            Assert.True(On(b.BgHaloRT));
            // Ten 0.1 s frames hold the press for one second, yet with PressOnce left on only a
            // single press follows the down.
            EngineLoop.RunFrames(10, 0.1f);
            b.OnPointerUp(p);
            b.OnPointerClick(p);
            Expect("down", "press", "up", "click");
            Assert.False(On(b.BgHaloRT));
            Assert.Same(p, clicked);

            // With PressOnce off, the same one-second hold repeats the press, giving five press
            // events between down and up.
            b.PressOnce = false;
            b.OnPointerDown(p);
            EngineLoop.RunFrames(10, 0.1f);
            b.OnPointerUp(p);
            Expect("down", "press", "press", "press", "press", "press", "up");

            // A right-button press is ignored, and so is a left press after disabling; neither
            // logs anything during the five frames that follow.
            b.OnPointerDown(Pointer(5, 5, Btn.Right));
            b.IsEnable = false;
            // Disabling also turns off the CanvasGroup's interaction and raycast blocking, and
            // swaps the enable background for the disabled one.
            var group = b.GetComponent<CanvasGroup>();
            Assert.False(group.interactable || group.blocksRaycasts || On(b.BgEnableRT));
            Assert.True(On(b.BgDisableRT));
            b.OnPointerDown(p);
            EngineLoop.RunFrames(5, 0.1f);
            Expect();

            b.IsEnable = true;
            // ResetButton ends an active drag only once, with a zero vector, but raises up on
            // every call, so the second reset adds just up.
            b.OnBeginDrag(p);
            b.ResetButton();
            b.ResetButton();
            Expect("begin", "up", "end (0.00, 0.00)", "up");
        }

        [Fact]
        public void FixedJoystickAxisInnerAxisAndRelease()
        {
            var b = Make(Mode.FixedJoystick);
            var p = Pointer(0, 0);
            // Pressing at the centre and dragging 60 to the right gives direction (1, 0) and
            // strength 0.50, with the DragInsideRT image at the pointer.
            b.OnPointerDown(p);
            b.OnBeginDrag(p);
            Drag(p, 60, 0);
            Expect("down", "begin", "axis (1.00, 0.00) 0.50");
            Assert.Equal("(60.00, 0.00)", At(b.DragInsideRT));
            Assert.True(On(b.DragInsideRT) && !On(b.DragOutsideRT));

            // Back within the 20-unit core, the control reports an inner event at strength 0.00,
            // and DragOutsideRT takes over at the pointer.
            Drag(p, 10, 0);
            Expect("inner (1.00, 0.00) 0.00");
            Assert.True(On(b.DragOutsideRT) && !On(b.DragInsideRT));
            Assert.Equal("(10.00, 0.00)", At(b.DragOutsideRT));

            // A pointer 300 out is past the range of 100, so strength caps at 1.00. No axis
            // follows the end of the drag, and release puts the knob back at the centre with
            // DragInsideRT shown.
            Drag(p, 300, 0);
            b.OnEndDrag(p);
            EngineLoop.RunFrames(3, 0.1f);
            b.OnPointerUp(p);
            Expect("axis (1.00, 0.00) 1.00", "end (300.00, 0.00)", "up");
            Assert.Equal("(0.00, 0.00)", At(b.DragInsideRT));
            Assert.True(On(b.DragInsideRT) && !On(b.DragOutsideRT));
        }

        [Fact]
        public void FollowJoystickPullsTheBackgroundAfterTheFinger()
        {
            var b = Make(Mode.FollowJoystick);
            var p = Pointer(200, 100);
            // In follow mode, the background and the centre point jump to where the pointer goes
            // down.
            b.OnPointerDown(p);
            Assert.Equal("(200.00, 100.00)", At(b.BgEnableRT));
            Assert.Equal("(200.00, 100.00)", At(b.BgPointRT));
            Assert.True(On(b.BgPointRT));

            b.OnBeginDrag(p);
            // The pointer at 430 is 230 from the background at 200, beyond the range of 100, so
            // the background is pulled to 430 − 100 = 330 and the strength is full.
            Drag(p, 430, 100);
            Expect("down", "begin", "axis (1.00, 0.00) 1.00");
            Assert.Equal("(330.00, 100.00)", At(b.BgEnableRT));
            Assert.Equal("(330.00, 100.00)", At(b.BgPointRT));

            // Release returns every image to (0, 0) and hides the centre point.
            b.OnEndDrag(p);
            b.OnPointerUp(p);
            foreach (var rt in new[] { b.BgEnableRT, b.BgPointRT, b.DragInsideRT, b.DragOutsideRT })
                Assert.Equal("(0.00, 0.00)", At(rt));
            Assert.False(On(b.BgPointRT));
        }

        [Fact]
        public void FollowFixedPointJoystickClampsTheRingAndReturnsHome()
        {
            // Home is set to (10, 20), which is where this mode puts all its images after release.
            var b = Make(Mode.FollowFixedPointJoystick, ox: 10, oy: 20);
            var p = Pointer(200, 100);
            b.OnPointerDown(p);
            Assert.Equal("(200.00, 100.00)", At(b.BgEnableRT));

            b.OnBeginDrag(p);
            // A pointer 60 from the press point gives strength 0.50; in this mode the knob image
            // that follows the pointer is DragOutsideRT.
            Drag(p, 260, 100);
            Expect("down", "begin", "axis (1.00, 0.00) 0.50");
            Assert.Equal("(260.00, 100.00)", At(b.DragOutsideRT));

            // At 500 the knob clamps to the ring at 200 + 100 = 300 while the background stays
            // put, unlike follow mode.
            Drag(p, 500, 100);
            Assert.Equal("(300.00, 100.00)", At(b.DragOutsideRT));
            Assert.Equal("(200.00, 100.00)", At(b.BgEnableRT));

            b.OnPointerUp(p);
            foreach (var rt in new[] { b.BgEnableRT, b.BgPointRT, b.DragInsideRT, b.DragOutsideRT })
                Assert.Equal("(10.00, 20.00)", At(rt));
        }

        [Fact]
        public void CheckLimitPassesOnlyTheLeftButtonWhileEnabled()
        {
            var b = Make(Mode.FixedJoystick);
            // Right and middle buttons go through every handler but change nothing: the knob stays
            // at the centre, and the empty Expect below shows that no event was logged.
            foreach (var right in new[] { Pointer(60, 0, Btn.Right), Pointer(60, 0, Btn.Middle) })
            {
                b.OnPointerDown(right); b.OnBeginDrag(right); b.OnDrag(right); b.OnPointerClick(right);
                EngineLoop.RunFrame(0.1f);
                b.OnEndDrag(right); b.OnPointerUp(right);
            }
            Assert.Equal("(0.00, 0.00)", At(b.DragInsideRT));

            // Disabling hides the knob image, and every handler stays silent for a left pointer
            // too.
            b.IsEnable = false;
            Assert.False(b.IsEnable || On(b.DragInsideRT));
            var p = Pointer(60, 0);
            b.OnPointerDown(p); b.OnBeginDrag(p); Drag(p, 60, 0); b.OnPointerClick(p); b.OnPointerUp(p);
            Expect();

            b.IsEnable = true;
            // After re-enabling, drag and click work again without a fresh pointer down, so no
            // down is logged.
            b.OnBeginDrag(p); Drag(p, 60, 0); b.OnPointerClick(p);
            Expect("begin", "axis (1.00, 0.00) 0.50", "click");

            // Disabled while held and dragged: the release still ends both.
            b.PressOnce = false;
            b.OnPressEvent.AddListener(() => log.Add("press"));
            // No press is logged because the button is disabled before any frame runs. The end
            // vector is the last pointer position, (60, 0), and the knob image stays hidden.
            b.OnPointerDown(p);
            b.IsEnable = false;
            b.OnEndDrag(p); b.OnPointerUp(p);
            EngineLoop.RunFrames(5, 0.1f);
            Expect("down", "end (60.00, 0.00)", "up");
            Assert.False(On(b.DragInsideRT));

            // A button made disabled before its first frame stays disabled and keeps its enable
            // background hidden.
            b = Make(Mode.Button, enable: false);
            Assert.False(b.IsEnable || On(b.BgEnableRT));
        }

        [Fact]
        public void DeadZoneEdgeRingEdgeDiagonalClampAndBadRadiiOrImages()
        {
            var b = Make(Mode.FollowFixedPointJoystick);
            var p = Pointer(0, 0);
            b.OnPointerDown(p);
            b.OnBeginDrag(p);
            // These drags test the boundaries. Exactly 20 out is still inner at 0.00, and exactly
            // 100 out already gives 1.00. The pointer at (300, 400) is 500 out, giving direction
            // (0.60, 0.80), so the knob clamps to 100 times that, which is (60, 80).
            Drag(p, 20, 0);
            Drag(p, 100, 0);
            Drag(p, 300, 400);
            b.OnEndDrag(p);
            Expect("down", "begin", "inner (1.00, 0.00) 0.00", "axis (1.00, 0.00) 1.00", "axis (0.60, 0.80) 1.00", "end (300.00, 400.00)");
            Assert.Equal("(60.00, 80.00)", At(b.DragOutsideRT));

            // With the range equal to the core, a far drag yields only an inner event, and an
            // error is logged whose text the assertion matches.
            b = Make(Mode.FixedJoystick, range: 20);
            b.OnBeginDrag(p);
            Drag(p, 300, 0);
            Expect("begin", "inner (1.00, 0.00) 0.00");
            Assert.Contains(EngineLoop.Logs, l => l.Key == LogType.Error && l.Value.Contains("核心圈 >= 最外圈"));

            // A missing image is reported under the mode's own name.
            Ui("Bare", Canvas()).gameObject.AddComponent<AdvancedButton>().Mode = Mode.FollowFixedPointJoystick;
            // This frame starts the bare control, which has none of its images assigned and never
            // went through Make.
            EngineLoop.RunFrame(0.1f);
            Assert.Contains(EngineLoop.Logs, l => l.Key == LogType.Error && l.Value == "FollowFixedPointJoystick 模式下背景，中心圆的图都不能为空");
        }

        /// <summary>
        /// Down, up and toggle are C# events, while click is registered on the onClick UnityEvent.
        /// </summary>
        EnchancedButton MakeEnchanced()
        {
            var eb = Ui("Enchanced", Canvas()).gameObject.AddComponent<EnchancedButton>();
            eb.OnButtonDown += () => log.Add("down");
            eb.OnButtonUp += () => log.Add("up");
            eb.OnToggleButtonStateChanged += on => log.Add("toggle " + on);
            eb.onClick.AddListener(() => log.Add("click"));
            EngineLoop.RunFrame(0.1f);
            return eb;
        }

        [Fact]
        public void EnchancedButtonDownUpClickToggleAndRemoveAllListener()
        {
            var eb = MakeEnchanced();
            var p = Pointer(0, 0);
            eb.OnPointerDown(p); eb.OnPointerUp(p); eb.OnPointerClick(p);
            Expect("down", "up", "click");

            // ToggleButton returns the button, so the release can be chained. In toggle mode each
            // release logs up and then flips the state, first to True and then to False.
            // SetToggleButtonChecked reports its value as a toggle event.
            eb.ToggleButton(true).OnPointerUp(p);
            eb.OnPointerUp(p);
            eb.SetToggleButtonChecked(true);
            Expect("up", "toggle True", "up", "toggle False", "toggle True");

            // RemoveAllListener drops the down, up and toggle handlers, but the onClick listener
            // still fires.
            eb.RemoveAllListener();
            eb.OnPointerDown(p); eb.OnPointerUp(p); eb.OnPointerClick(p);
            Expect("click");
        }

        [Fact]
        public void ToggleFlipsOnlyInToggleModeFromTheLastState()
        {
            var eb = MakeEnchanced();
            var p = Pointer(0, 0);
            // Outside toggle mode, setting the checked state logs nothing. As the later release
            // that flips to True shows, it also does not count as the last state.
            eb.SetToggleButtonChecked(true);
            eb.OnPointerUp(p);
            Expect("up");

            eb.ToggleButton(true);
            eb.OnPointerUp(p);
            // Setting the same value twice reports it both times, and the next release flips from
            // that True to False.
            eb.SetToggleButtonChecked(true);
            eb.SetToggleButtonChecked(true);
            eb.OnPointerUp(p);
            Expect("up", "toggle True", "toggle True", "toggle True", "up", "toggle False");

            // Leaving toggle mode stops the flip, so a release logs only up.
            eb.ToggleButton(false).OnPointerUp(p);
            Expect("up");
        }

        [Fact]
        public void UGUIEventsForwardPointerAndDragEvents()
        {
            var go = Ui("Target", Canvas()).gameObject;
            var p = Pointer(0, 0);
            // Handlers are called with no callbacks assigned, to show they tolerate being unset.
            UGUIEvents.GetPointer(go).OnPointerClick(p);
            UGUIEvents.GetDrag(go).OnDrop(p);

            var pointer = UGUIEvents.GetPointer(go, "a");
            pointer.onClick = (e, s) => log.Add("click " + s.Extra + " " + (e == p));
            pointer.onPress = (e, s, down) => log.Add("press " + down);
            // A second GetPointer with another extra returns the same component and replaces its
            // Extra, so the click reports b and there is still only one component.
            Assert.Same(pointer, UGUIEvents.GetPointer(go, "b"));
            Assert.Single(go.GetComponents<UGUIEventPointer>());
            // onPress receives true on down and false on up.
            pointer.OnPointerDown(p); pointer.OnPointerUp(p); pointer.OnPointerClick(p);
            Expect("press True", "press False", "click b True");
            // Calling without an extra sets Extra back to null.
            Assert.Null(UGUIEvents.GetPointer(go).Extra);

            var drag = UGUIEvents.GetDrag(go, 1);
            drag.onBeginDrag = (e, s) => log.Add("begin " + s.Extra);
            drag.onDrag = (e, s) => log.Add("drag");
            drag.onDrop = (e, s) => log.Add("drop");
            drag.onEndDrag = (e, s) => log.Add("end");
            // GetDrag likewise reuses one component and keeps the latest extra, which is 2.
            Assert.Same(drag, UGUIEvents.GetDrag(go, 2));
            drag.OnBeginDrag(p); drag.OnDrag(p); drag.OnDrop(p); drag.OnEndDrag(p);
            Expect("begin 2", "drag", "drop", "end");
        }

        [Fact]
        public void DragableObjectFollowsTheMouseYAndShrinksWhilePressed()
        {
            var d = Ui("Card", Canvas()).gameObject.AddComponent<DragableObject>();
            d.transform.localPosition = new Vector3(40, 10, 5);
            EngineLoop.MousePosition = new Vector3(120, 300, 0);
            // This frame lets the component read the mouse position set just before it.
            EngineLoop.RunFrame(0.1f);
            var p = Pointer(120, 300);
            // Pressing shrinks the object to 0.95 scale, and release restores it to 1.
            d.OnPointerDown(p);
            Assert.Equal("(0.95, 0.95, 0.95)", d.transform.localScale.ToString());
            // Dragging sets only y to the mouse y of 300, while x and z keep their values.
            d.OnDrag(p);
            Assert.Equal("(40.00, 300.00, 5.00)", d.transform.localPosition.ToString());
            var panel = Ui("Panel", Canvas());
            panel.localPosition = new Vector3(0, 100, 0); panel.localScale = new Vector3(2, 2, 2);
            d.transform.SetParent(panel, false);
            d.OnDrag(p);
            // Under a panel at y 100 scaled by 2, the local y becomes (300 − 100) / 2 = 100, so
            // the mouse height is converted into the parent's space.
            Assert.Equal("(40.00, 100.00, 5.00)", d.transform.localPosition.ToString());
            d.OnPointerUp(p);
            Assert.Equal("(1.00, 1.00, 1.00)", d.transform.localScale.ToString());
        }
    }
}
