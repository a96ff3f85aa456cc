/*
 * Builds a small scene in code: a camera, a canvas holding a fixed-mode joystick button with its
 * visual parts, and a cube whose mover heads for a target at (4, 0, 2). It then plays pointer
 * input into the button in the order Unity's EventSystem uses (down, begin drag, drags, end drag,
 * up, click). Frames run between the drags and after the release, and each frame prints the cube's
 * position while the button's axis listener prints its own output.
 */
using System;
using Assets.Target.Common.Controllers.UI;
using Plugins.MobaEditor.Scripts.Scene;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The host's part: builds a scene from the game's classes, hands the joystick a press, two drags
/// and a release as Unity's EventSystem would, and runs frames.
/// </summary>
public static class Program
{
    /// <summary>
    /// The cast is valid because a GameObject created with typeof(RectTransform) gets a
    /// RectTransform as its transform.
    /// </summary>
    static RectTransform UiObject(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    public static void Main()
    {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";

        var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        var joystickArea = UiObject("JoystickArea", canvas.transform);
        var buttonObject = new GameObject("Joystick", typeof(RectTransform));
        // The object stays inactive while its fields are set, because Unity delays Awake and
        // OnEnable of added components until activation.
        buttonObject.SetActive(false);
        buttonObject.transform.SetParent(joystickArea, false);
        var button = buttonObject.AddComponent<AdvancedButton>();
        button.Mode = AdvancedButton.ButtonMode.FixedJoystick;
        button.CoreRadius = 20;
        button.RangeRadius = 100;
        button.ParentRT = joystickArea;
        button.BgEnableRT = UiObject("Background", joystickArea);
        button.DragInsideRT = UiObject("Inside", joystickArea);
        button.DragOutsideRT = UiObject("Outside", joystickArea);
        button.OnAxisEvent.AddListener((axis, strength) => Console.WriteLine("axis " + axis + " strength " + strength.ToString("0.00")));
        buttonObject.SetActive(true);

        var cube = new GameObject("Cube");
        var target = new GameObject("Target");
        target.transform.position = new Vector3(4, 0, 2);
        var mover = cube.AddComponent<ObjectMover>();
        mover.MoveToTrans = target.transform;
        mover.Duration = 1f;
        mover.Delay = 0.2f;

        const float frame = 0.1f;
        EngineLoop.RunFrame(frame);
        var pointer = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = Vector2.zero };
        button.OnPointerDown(pointer);
        button.OnBeginDrag(pointer);
        // From the press at the origin, (60, 0) lies 60 away, between CoreRadius 20 and
        // RangeRadius 100; (0, 300) lies 300 away, past the range.
        foreach (var to in new[] { new Vector2(60, 0), new Vector2(0, 300) })
        {
            pointer.position = to;
            button.OnDrag(pointer);
            EngineLoop.RunFrame(frame);
            Console.WriteLine("cube at " + cube.transform.position);
        }
        button.OnEndDrag(pointer);
        button.OnPointerUp(pointer);
        button.OnPointerClick(pointer);
        // Twelve frames of 0.1 s cover 1.2 s, matching the mover's Delay of 0.2 plus Duration of
        // 1.
        for (int i = 0; i < 12; i++)
        {
            EngineLoop.RunFrame(frame);
            Console.WriteLine("cube at " + cube.transform.position);
        }
    }
}
