/*
 * Exercises scene components by building GameObjects, driving them through EngineLoop's play-mode
 * frames, edit-mode frames and gizmo passes, and then checking component state, log entries and
 * recorded gizmo lines. Each test inherits SceneTest, so it starts from a freshly reset scene.
 * Within a test, the order of frames and calls is part of what is checked, such as a second Load
 * or a second EnterTrigger having no effect. Small helpers build the shared fixtures: a tagged
 * main camera, a lightmap controller with two child renderers, lightmap entries and a camera with
 * a known field of view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Plugins.MobaEditor.Scripts.Lightmap;
using Assets.Target.App.Game.Utils;
using Plugins.MobaEditor.Scripts.Scene;
using Plugins.MobaEditor.Scripts.Tools;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests;

public class SceneComponentTests : SceneTest
{
    /// <summary>
    /// Passes when Vector3's == operator holds; the failure message prints the expected vector
    /// before the actual one.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) { Assert.True(e == a, e + " != " + a); }

    /// <summary>
    /// The MainCamera tag is what lets Camera.main find this camera, which the camera-driven
    /// components read.
    /// </summary>
    static Camera MainCamera() => new GameObject("cam", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();

    [Fact]
    public void CaveEntranceSwitchesRocksLightAndRoofOncePerVisit()
    {
        // The object stays inactive while its fields are filled in, so the components' enable and
        // start logic runs only at the activation below, once every reference is set.
        var go = new GameObject("cave");
        go.SetActive(false);
        var box = go.AddComponent<BoxCollider>();
        var cave = go.AddComponent<CaveEntrance>();
        cave.triggerType = SceneTriggerType.CaveBorderEvent;
        cave.CaveRoof = new GameObject("roof", typeof(Animator));
        cave.CaveRocks = new GameObject("rocks").AddComponent<MeshRenderer>();
        cave.CaveRocks.enabled = false;
        var cliff = new GameObject("cliff").AddComponent<MeshRenderer>();
        // The null entry checks that a missing cliff renderer is tolerated while the real one is
        // still toggled.
        cave.CliffRocks = new Renderer[] { cliff, null };
        cave.CaveLight = new GameObject("light");
        cave.CaveLight.SetActive(false);
        go.SetActive(true);
        // After activation and one frame, the entrance is expected to have picked up the
        // BoxCollider on its own object as TriggerCollider.
        EngineLoop.RunFrame(0.1f);
        Assert.Same(box, cave.TriggerCollider);

        var roof = cave.CaveRoof.GetComponent<Animator>();
        var seen = new List<SceneTriggerType>();
        // Entering twice must report the trigger type only once, so the callback fires once per
        // visit; the roof animator's state integer becomes 1 on entry.
        cave.EnterTrigger(seen.Add);
        cave.EnterTrigger(seen.Add);
        Assert.Equal(new[] { SceneTriggerType.CaveBorderEvent }, seen);
        Assert.True(cave.InTrigger && cave.CaveRocks.enabled && cave.CaveLight.activeSelf);
        Assert.False(cliff.enabled);
        Assert.Equal(1, roof.GetInteger("state"));

        // Leaving reverses every toggle and sets state 2; the second LeaveTrigger adds nothing, so
        // seen holds exactly one enter and one leave.
        cave.LeaveTrigger(seen.Add);
        cave.LeaveTrigger(seen.Add);
        Assert.Equal(2, seen.Count);
        Assert.False(cave.InTrigger || cave.CaveRocks.enabled || cave.CaveLight.activeSelf);
        Assert.True(cliff.enabled);
        Assert.Equal(2, roof.GetInteger("state"));

        // With CaveEvent the roof moves on to states 3 and 4, and a null callback is accepted on
        // both enter and leave.
        cave.triggerType = SceneTriggerType.CaveEvent;
        cave.EnterTrigger(null);
        Assert.Equal(3, roof.GetInteger("state"));
        cave.LeaveTrigger(null);
        Assert.Equal(4, roof.GetInteger("state"));
    }

    [Fact]
    public void ChangeCameraTypeSetsUpTheMainCamera()
    {
        // Placed at (3, 5, 2) and facing forward so that any move or turn made by changeCameraType
        // shows up.
        var cam = MainCamera();
        cam.transform.position = new Vector3(3, 5, 2);
        var config = new GameObject("config").AddComponent<SceneInfoConfig>();

        // From this starting state Ortho is expected to leave the camera alone: still perspective
        // and still facing forward.
        config.changeCameraType(SceneInfoConfig.CameraType.Ortho);
        Assert.False(cam.orthographic);
        Near(Vector3.forward, cam.transform.forward);

        // Perspective keeps x and z but lifts the camera to y 16 and points it straight down,
        // turning (3, 5, 2) into (3, 16, 2).
        config.changeCameraType(SceneInfoConfig.CameraType.Perspective);
        Assert.False(cam.orthographic);
        Near(new Vector3(3, 16, 2), cam.transform.position);
        Near(Vector3.down, cam.transform.forward);

        // Turning the camera sideways first shows that Ortho re-aims it downward, switches to
        // orthographic with size 10 and keeps the position set by Perspective.
        cam.transform.forward = Vector3.right;
        config.changeCameraType(SceneInfoConfig.CameraType.Ortho);
        Assert.True(cam.orthographic);
        Assert.Equal(10f, cam.orthographicSize);
        Near(Vector3.down, cam.transform.forward);
        Near(new Vector3(3, 16, 2), cam.transform.position);
    }

    [Fact]
    public void GenerateBuildsAWallFromEachChildToTheNext()
    {
        // The four children form an open chain: walls run from child 0 to 1, 1 to 2 and 2 to 3,
        // with no wall closing back to child 0.
        var root = new GameObject("walls").AddComponent<GeneratePolygonWalls>();
        // Segment lengths are 5 (a 3-4-5 triangle from (0, 1, 0) to (3, 1, 4)), then 6 along z,
        // then 3 along x, matching the lengths array below.
        var points = new[] { new Vector3(0, 1, 0), new Vector3(3, 1, 4), new Vector3(3, 1, 10), new Vector3(0, 1, 10) };
        var kids = points.Select(p =>
        {
            var t = new GameObject("p").transform;
            t.SetParent(root.transform);
            t.position = p;
            return t;
        }).ToList();
        // Child 0 already has a BoxCollider, which must be reused rather than duplicated; child 3
        // has components that must be removed because no wall starts there.
        var old = kids[0].gameObject.AddComponent<BoxCollider>();
        kids[3].gameObject.AddComponent<BoxCollider>();
        kids[3].gameObject.AddComponent<NavMeshObstacle>();

        EngineLoop.RunEditModeFrame(0.1f, root.Generate);

        var lengths = new[] { 5f, 6f, 3f };
        for (int i = 0; i < 3; i++)
        {
            var go = kids[i].gameObject;
            // Each child turns to face the next point, so its local z axis runs along its wall.
            Near((points[i + 1] - points[i]).normalized, kids[i].forward);
            var box = go.GetComponents<BoxCollider>().Single();
            var obs = go.GetComponents<NavMeshObstacle>().Single();
            // Each wall is 0.001 thick, 5 high and as long as its segment; the centre sits half
            // the thickness to the left, half the height up and half the length forward, e.g.
            // (-0.0005, 2.5, 2.5) for the 5-long wall, and the carving NavMeshObstacle matches the
            // collider.
            var size = new Vector3(0.001f, 5, lengths[i]);
            var center = new Vector3(-0.0005f, 2.5f, lengths[i] / 2);
            Assert.True(box.size == size && box.center == center && obs.size == size && obs.center == center && obs.carving);
        }
        Assert.Same(old, kids[0].GetComponent<BoxCollider>());
        Assert.Null(kids[3].GetComponent<BoxCollider>());
        Assert.Null(kids[3].GetComponent<NavMeshObstacle>());
        // No warnings or errors may be logged while generating.
        Assert.Empty(EngineLoop.Logs);
    }

    [Fact]
    public void GenerateWithTwoChildrenClearsTheEndPointInEditAndPlayMode()
    {
        var root = new GameObject("walls").AddComponent<GeneratePolygonWalls>();
        // Three points give walls 0 to 1 and 1 to 2; the third child is then destroyed, so child 1
        // becomes the end of the chain.
        var kids = new[] { Vector3.zero, new Vector3(6, 0, 0), new Vector3(6, 0, 8) }.Select(p =>
        {
            var t = new GameObject("p").transform;
            t.SetParent(root.transform);
            t.position = p;
            return t;
        }).ToList();
        EngineLoop.RunEditModeFrame(0.1f, root.Generate);
        EngineLoop.RunEditModeFrame(0.1f, () => Object.DestroyImmediate(kids[2].gameObject));
        // The same check runs once inside an edit-mode frame and once with Generate called
        // directly; the BoxCollider added to child 1 at the end of the first pass must be removed
        // again by the second.
        foreach (var run in new System.Action[] { () => EngineLoop.RunEditModeFrame(0.1f, root.Generate), root.Generate })
        {
            run();
            var box = kids[0].GetComponent<BoxCollider>();
            // The remaining wall runs 6 units along x, so its size is (0.001, 5, 6) with the
            // centre 3 units forward.
            Assert.True(box.size == new Vector3(0.001f, 5, 6) && box.center == new Vector3(-0.0005f, 2.5f, 3));
            Assert.True(kids[1].GetComponent<BoxCollider>() == null && kids[1].GetComponent<NavMeshObstacle>() == null);
            Assert.Empty(EngineLoop.Logs);
            kids[1].gameObject.AddComponent<BoxCollider>();
        }
    }

    /// <summary>
    /// Builds a controller with two child MeshRenderers, the second inactive, so loading is seen to
    /// reach inactive children too.
    /// </summary>
    static (LightmapDataController, Renderer[]) LightmapScene()
    {
        var ctrl = new GameObject("lit").AddComponent<LightmapDataController>();
        var renderers = new Renderer[2];
        for (int i = 0; i < 2; i++)
        {
            var child = new GameObject("r" + i);
            child.transform.SetParent(ctrl.transform);
            renderers[i] = child.AddComponent<MeshRenderer>();
        }
        renderers[1].gameObject.SetActive(false);
        return (ctrl, renderers);
    }

    /// <summary>
    /// Builds a lightmap entry whose scale is 0.5 on both axes and whose x offset is the given
    /// value; entries are matched to renderers by their position in the list.
    /// </summary>
    static LightmapSettingData Entry(int index, float offset) =>
        new LightmapSettingData { LightmapIndex = index, LightmapOffsetScale = new Vector4(0.5f, 0.5f, offset, 0) };

    [Fact]
    public void LoadPutsTexturesAndRendererSettingsInPlaceOnce()
    {
        var (ctrl, renderers) = LightmapScene();
        var textures = new[] { new Texture2D(4, 4), new Texture2D(4, 4) };
        ctrl.m_LightmapTextureList.AddRange(textures);
        ctrl.m_LightmapSettingDataList.AddRange(new[] { Entry(1, 0.25f), Entry(0, 0.5f) });

        // The first entry, index 1, lands on renderer 0, and the second, index 0 with offset 0.5,
        // on the inactive renderer 1; the textures become the scene's lightmaps in list order.
        ctrl.Load();
        Assert.Equal(textures, LightmapSettings.lightmaps.Select(l => l.lightmapColor));
        Assert.Equal(new[] { 1, 0 }, renderers.Select(r => r.lightmapIndex));
        Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 0), renderers[1].lightmapScaleOffset);
        Assert.Equal("Load Lightmap Finish", EngineLoop.Logs.Last().Value);

        // Changing an entry and calling Load again leaves renderer 0 at index 1, so a controller
        // loads only once.
        ctrl.m_LightmapSettingDataList[0] = Entry(5, 0);
        ctrl.Load();
        Assert.Equal(1, renderers[0].lightmapIndex);

        // Clear through the manager empties the scene lightmaps and forgets the current
        // controller.
        LightmapManager.Instance.CurrentController = ctrl;
        LightmapManager.Instance.Clear();
        Assert.Empty(LightmapSettings.lightmaps);
        Assert.Null(LightmapManager.Instance.CurrentController);
    }

    [Fact]
    public void LoadWithoutTexturesOrWithMismatchedEntriesLogsAndCanBeRetried()
    {
        var (ctrl, renderers) = LightmapScene();
        // Three entries for two renderers: the first Load fails for lack of textures, and the
        // second, with a texture, fails on the count mismatch, each logging one error and touching
        // no renderer.
        ctrl.m_LightmapSettingDataList.AddRange(new[] { Entry(1, 0), Entry(1, 0), Entry(1, 0) });
        ctrl.Load();
        ctrl.m_LightmapTextureList.Add(new Texture2D(4, 4));
        ctrl.Load();
        Assert.Equal(2, EngineLoop.Logs.Count(l => l.Key == LogType.Error));
        Assert.All(renderers, r => Assert.Equal(-1, r.lightmapIndex));

        // Once the counts match, Load succeeds, so the earlier failures did not mark the
        // controller as loaded.
        ctrl.m_LightmapSettingDataList.RemoveAt(2);
        ctrl.Load();
        Assert.All(renderers, r => Assert.Equal(1, r.lightmapIndex));
    }

    [Fact]
    public void GetLookingObjFindsRegisteredObjects()
    {
        var guide = new GameObject("guide").AddComponent<GuideBinding>();
        var door = new GameObject("door");
        // Objects are looked up by key in lookingObjDic; an unknown key gives null rather than an
        // exception.
        guide.lookingObjDic["door"] = door;
        Assert.Same(door, guide.GetLookingObj("door"));
        Assert.Null(guide.GetLookingObj("window"));
    }

    [Fact]
    public void LoadSkyBoxSetsItsMaterialOnlyWhenAssigned()
    {
        var sky = new Material(new Shader("Skybox/6 Sided"));
        var loader = new GameObject("sky").AddComponent<LoadSkyBox>();
        var empty = new GameObject("none").AddComponent<LoadSkyBox>();
        // m_Skybox is non-public, so the test sets it by reflection; the second loader has none
        // and must leave the skybox set by the first.
        typeof(LoadSkyBox).GetField("m_Skybox", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loader, sky);
        loader.Load();
        Assert.Same(sky, RenderSettings.skybox);
        empty.Load();
        Assert.Same(sky, RenderSettings.skybox);
    }

    [Fact]
    public void LookAtCameraTakesTheMainCameraRotationEachFrame()
    {
        var cam = MainCamera();
        var board = new GameObject("board").AddComponent<LookAtCamera>();
        // The board copies the main camera's rotation on play-mode and edit-mode frames alike.
        cam.transform.rotation = Quaternion.Euler(30, 45, 0);
        EngineLoop.RunFrame(0.1f);
        Assert.True(cam.transform.rotation == board.transform.rotation);
        cam.transform.rotation = Quaternion.Euler(60, -20, 10);
        EngineLoop.RunEditModeFrame(0.1f);
        Assert.True(cam.transform.rotation == board.transform.rotation);
        // Once untagged, Camera.main no longer finds the camera; both kinds of frame must then run
        // without failing and leave the last copied rotation in place.
        cam.tag = "Untagged";
        EngineLoop.RunEditModeFrame(0.1f);
        EngineLoop.RunFrame(0.1f);
        Assert.True(cam.transform.rotation == board.transform.rotation);
    }

    [Fact]
    public void ObjectSaclerScalesOnlyInsideItsWindow()
    {
        var a = new GameObject("a").transform;
        var b = new GameObject("b").transform;
        var start = new Vector3(0.5f, 0.7f, 1f);
        // Both targets start at the same non-uniform scale, which is replaced by a uniform one
        // once scaling begins.
        a.localScale = b.localScale = start;
        var scaler = new GameObject("s").AddComponent<ObjectSacler>();
        // Scale goes linearly from 1 to 2 between 1 s and 3 s after Start: at 2 s the fraction is
        // (2 - 1) / (3 - 1) = 0.5, giving 1.5.
        scaler.BeginTime = 1; scaler.EndTime = 3; scaler.BeginScale = 1; scaler.EndScale = 2;
        scaler.ScaleTransList = new List<Transform> { a, b };

        EngineLoop.RunFrames(4, 0.25f); // Start in the first frame; 0.75 s after it
        Near(start, a.localScale);
        EngineLoop.RunFrames(5, 0.25f); // 2 s
        Near(Vector3.one * 1.5f, a.localScale);
        Near(Vector3.one * 1.5f, b.localScale);
        EngineLoop.RunFrame(0.5f); // 2.5 s
        EngineLoop.RunFrame(1f); // 3.5 s
        // Past EndTime at 3.5 s, b keeps 1.75, the value from the 2.5 s frame, so a frame outside
        // the window leaves the scale as it was.
        Near(Vector3.one * 1.75f, b.localScale);
    }

    [Fact]
    public void ShowForwardLogsForwardOnStartAndEachEnable()
    {
        // A 90 degree yaw makes forward point along x, so the logged text differs from
        // Vector3.forward's.
        var go = new GameObject("f") { transform = { rotation = Quaternion.Euler(0, 90, 0) } };
        var show = go.AddComponent<ShowForward>();
        // Three equal log entries are expected: one from enabling on AddComponent, one from Start
        // in this frame and one from re-enabling.
        EngineLoop.RunFrame(0.1f);
        show.enabled = false;
        show.enabled = true;
        var text = go.transform.forward.ToString();
        Assert.NotEqual(Vector3.forward.ToString(), text);
        Assert.Equal(new[] { text, text, text }, EngineLoop.Logs.Select(l => l.Value));
    }

    static CameraView CameraViewScene()
    {
        // A 90 degree field of view and aspect 2 make the frustum at distance d reach d above and
        // below the axis and 2d to each side, so the corners are (±2d, ±d, d) shifted by the
        // camera's z of 10.
        var go = new GameObject("view", typeof(Camera));
        go.GetComponent<Camera>().fieldOfView = 90;
        go.GetComponent<Camera>().aspect = 2;
        go.transform.position = new Vector3(0, 0, 10);
        var view = go.AddComponent<CameraView>();
        view.NearPlaneDistance = 1;
        view.FarPlaneDistance = 2;
        return view;
    }

    [Fact]
    public void CameraViewDrawsTheFrustumRectanglesWhileSelected()
    {
        var view = CameraViewScene();
        var pointer = new GameObject("pointer") { transform = { position = new Vector3(1, 2, 3), forward = Vector3.up } };
        // ForwardIndicator is looked up by name in the assembly that defines CameraView.
        pointer.AddComponent(typeof(CameraView).Assembly.GetType("Assets.Plugins.MobaEditor.Scripts.GizmosHelper.ForwardIndicator"));

        EngineLoop.DrawGizmos(view.gameObject);
        // Lines starting at z 10 or more belong to the frustum; the ForwardIndicator arrow starts
        // at z 3 and is left out.
        var lines = Gizmos.Lines.Where(l => l.from.z >= 10).ToList();
        Assert.Equal(8, lines.Count);
        for (int d = 1; d <= 2; d++)
        {
            var c = new[] { new Vector3(-2, 1, 1), new Vector3(2, 1, 1), new Vector3(-2, -1, 1), new Vector3(2, -1, 1) }
                .Select(v => v * d + new Vector3(0, 0, 10)).ToArray();
            // The first four lines are the near rectangle and the next four the far one; the order
            // 0, 1, 3, 2, 0 walks top-left, top-right, bottom-right, bottom-left and back.
            var side = lines.Skip(4 * (d - 1)).Take(4).ToList();
            Assert.All(side, l => Assert.Equal(d == 1 ? view.NearPlaneColor : view.FarPlaneColor, l.color));
            int[] order = { 0, 1, 3, 2, 0 };
            for (int i = 0; i < 4; i++)
            {
                Near(c[order[i]], side[i].from);
                Near(c[order[i + 1]], side[i].to);
            }
        }
        // The arrow runs one unit from the pointer's position along its forward, which is up: (1,
        // 2, 3) to (1, 3, 3).
        var arrow = Gizmos.Lines.Except(lines).Single();
        Assert.Equal(Color.red, arrow.color);
        Near(new Vector3(1, 2, 3), arrow.from);
        Near(new Vector3(1, 3, 3), arrow.to);
    }

    [Fact]
    public void CameraViewDrawsOnEveryPassWithAlwaysShowAndNothingWithoutACamera()
    {
        var view = CameraViewScene();
        // With no selection and without AlwaysShow, nothing is drawn.
        EngineLoop.DrawGizmos();
        Assert.Empty(Gizmos.Lines);
        view.AlwaysShow = true;
        EngineLoop.DrawGizmos();
        Assert.Equal(8, Gizmos.Lines.Count);
        // Selected with AlwaysShow still gives 8 lines, not 16, so the rectangles are drawn once
        // per pass.
        EngineLoop.DrawGizmos(view.gameObject);
        Assert.Equal(8, Gizmos.Lines.Count);

        Object.DestroyImmediate(view.gameObject);
        // An object without a Camera draws nothing, even with AlwaysShow.
        var bare = new GameObject("bare").AddComponent<CameraView>();
        bare.AlwaysShow = true;
        EngineLoop.DrawGizmos(bare.gameObject);
        Assert.Empty(Gizmos.Lines);
    }

    [Fact]
    public void IKHandlingGivesTheAnimatorItsTargetsAndWeights()
    {
        var ik = new GameObject("body").AddComponent<IKHandling>();
        // The object already has an Animator after IKHandling is added; the test hands it to the
        // component and then reads the IK values back from it.
        var anim = ik.m_Animator = ik.GetComponent<Animator>();
        Transform Target(float x, float yaw) => new GameObject("t") { transform = { position = new Vector3(x, 1, 0), rotation = Quaternion.Euler(0, yaw, 0) } }.transform;
        ik.m_LookTarget = Target(0, 0);
        ik.m_RightHandTarget = Target(1, 90);
        ik.m_RightElbowTarget = Target(2, 0);
        ik.m_LeftHandTarget = Target(3, -90);
        ik.m_LeftHandWeight = 0.4f;
        ik.m_IsActive = true;
        EngineLoop.RunFrame(0.1f);

        // Looking at the target uses full weight for the whole, body and head, none for the eyes,
        // and a clamp of 0.3.
        Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0.3f },
            new[] { anim.LookAtWeight, anim.LookAtBodyWeight, anim.LookAtHeadWeight, anim.LookAtEyesWeight, anim.LookAtClampWeight });
        Near(new Vector3(0, 1, 0), anim.LookAtPosition);
        Near(new Vector3(1, 1, 0), anim.GetIKPosition(AvatarIKGoal.RightHand));
        Assert.True(Quaternion.Euler(0, 90, 0) == anim.GetIKRotation(AvatarIKGoal.RightHand));
        // The right hand and elbow use full weights, while the left hand takes its position weight
        // 0.4 from m_LeftHandWeight; the left elbow has no target here and stays at weight 0.
        Assert.Equal(1f, anim.GetIKRotationWeight(AvatarIKGoal.RightHand));
        Near(new Vector3(2, 1, 0), anim.GetIKHintPosition(AvatarIKHint.RightElbow));
        Assert.Equal(1f, anim.GetIKHintPositionWeight(AvatarIKHint.RightElbow));
        Near(new Vector3(3, 1, 0), anim.GetIKPosition(AvatarIKGoal.LeftHand));
        Assert.True(Quaternion.Euler(0, -90, 0) == anim.GetIKRotation(AvatarIKGoal.LeftHand));
        Assert.Equal(0.4f, anim.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Assert.Equal(0f, anim.GetIKHintPositionWeight(AvatarIKHint.LeftElbow));
    }

    [Fact]
    public void IKHandlingTurnsGoalsOffWhenInactiveAndFindsItsAnimatorInEditMode()
    {
        var ik = new GameObject("body").AddComponent<IKHandling>();
        var anim = ik.m_Animator = ik.GetComponent<Animator>();
        ik.m_LookTarget = ik.m_RightHandTarget = ik.m_RightElbowTarget = ik.m_LeftHandTarget = ik.m_LeftElbowTarget = new GameObject("t").transform;
        ik.m_IsActive = true;
        EngineLoop.RunFrame(0.1f);
        // Turning m_IsActive off on a later frame must zero every look-at, goal and hint weight
        // set by the previous frame.
        ik.m_IsActive = false;
        EngineLoop.RunFrame(0.1f);
        Assert.Equal(0f, anim.LookAtWeight);
        foreach (var goal in new[] { AvatarIKGoal.RightHand, AvatarIKGoal.LeftHand })
            Assert.Equal(0f, anim.GetIKPositionWeight(goal) + anim.GetIKRotationWeight(goal));
        Assert.Equal(0f, anim.GetIKHintPositionWeight(AvatarIKHint.RightElbow) + anim.GetIKHintPositionWeight(AvatarIKHint.LeftElbow));

        // With the Animator cleared, an edit-mode frame finds the one on the object again.
        ik.m_Animator = null;
        EngineLoop.RunEditModeFrame(0.1f);
        Assert.Same(anim, ik.m_Animator);
    }

    [Fact]
    public void IconManagerExtensionSetsAndRemovesIcons()
    {
        var go = new GameObject("marker");
        var tex = new Texture2D(8, 8);
        // Label icons, regular icons and textures are each read back; the None value of either
        // enum removes the icon, as RemoveIcon does.
        go.SetIcon(IconManager.LabelIcon.Red);
        Assert.Equal(IconManager.LabelIcon.Red, IconManager.GetIcon(go));
        go.SetIcon(IconManager.LabelIcon.None);
        Assert.Null(IconManager.GetIcon(go));
        go.SetIcon(IconManager.Icon.DiamondBlue);
        Assert.Equal(IconManager.Icon.DiamondBlue, IconManager.GetIcon(go));
        go.SetIcon(IconManager.Icon.None);
        Assert.Null(IconManager.GetIcon(go));
        go.SetIcon(tex);
        Assert.Same(tex, IconManager.GetIcon(go));
        go.RemoveIcon();
        Assert.Null(IconManager.GetIcon(go));
    }
}
