/*
 * Tests the shadow, trail and effect components by building scenes, stepping EngineLoop with a
 * fixed step, and checking camera command buffers, temporary render textures, generated meshes,
 * particle and animation playback, and timer values. ShadowGenerator keeps its registered objects
 * in the static renderObject collection, so the constructor empties it for each test on top of the
 * SceneTest reset. Helpers build a shared camera pose, a shadow generator with its quad, heroes
 * with a body renderer, a shadow container, a weapon trail whose sword moves once per frame, and
 * an effect with a particle system and an Animation.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra;
using Plugins.MobaEditor.Scripts.Effect;
using UnityEngine;
using UT_Utility;
using Xunit;

namespace Tests;

public class ShadowTrailEffectTests : SceneTest
{
    /// <summary>
    /// A step of 1/16 s is exact in binary floating point, so sums such as four steps reaching 0.25
    /// compare exactly against the times the tests reason about.
    /// </summary>
    const float Dt = 0.0625f;

    /// <summary>
    /// renderObject is static and outlives any one generator, so it is emptied here for each test.
    /// </summary>
    public ShadowTrailEffectTests() { ShadowGenerator.renderObject.Clear(); }

    static GameObject Go(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // SetParent with false keeps the local values; the world position is set afterwards, so
        // the object lands at the given point whatever its parent's pose.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // Compares by distance, 1e-3 by default, so small float error in rotations and
        // interpolation does not fail a test.
        Assert.True((expected - actual).magnitude < tolerance, expected + " != " + actual);
    }

    static Camera MainCamera(string tag = "MainCamera")
    {
        // From (0, 10, -10) pitched 45 degrees down, the forward ray drops 10 while moving 10
        // along z, so it meets the ground at the origin.
        var cam = Go(tag, new Vector3(0, 10, -10)).AddComponent<Camera>();
        cam.tag = tag;
        cam.transform.rotation = Quaternion.Euler(45, 0, 0);
        return cam;
    }

    static ShadowGenerator Generator(out Camera shadowCam, out MeshRenderer quad)
    {
        MainCamera();
        // The quad is placed along the shadow camera's view before it takes the main camera's turn.
        shadowCam = MainCamera("Untagged");
        var q = Go("quad", Vector3.zero);
        quad = q.AddComponent<MeshRenderer>();
        quad.sharedMaterial = new Material(new Shader("Quad"));
        // The generator's target texture is shown on the quad, and the quad's MeshFilter receives
        // the shadow mesh the tests inspect.
        var gen = Go("gen", Vector3.zero).AddComponent<ShadowGenerator>();
        gen.shadowCamera = shadowCam;
        gen.shadowQuadObj = q;
        gen.shadowQuad = quad;
        gen.shadowMesh = q.AddComponent<MeshFilter>();
        gen.shadowMat = new Material(new Shader("Shadow"));
        return gen;
    }

    /// <summary>A character with a "body" child holding one renderer.</summary>
    static GameObject Hero(Vector3 position, float opacity = 1)
    {
        var hero = Go("hero", position);
        // The renderer sits two levels down, under body, which is the child the tests find by
        // name.
        var r = Go("mesh", position, Go("body", position, hero.transform).transform).AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(new Shader("Body"));
        // _Opacity sets the alpha of the body's shadow draw; 0.5 gives black at alpha 0.5 in the
        // first test.
        r.sharedMaterial.SetFloat("_Opacity", opacity);
        return hero;
    }

    [Fact]
    public void ShadowGeneratorDrawsNearbyBodiesAndReleasesEverythingWhenDisabled()
    {
        var gen = Generator(out var shadowCam, out var quad);
        var hero = Hero(new Vector3(2, 1, 3), 0.5f);
        var body = hero.transform.Find("body");
        // The body carries a ShadowWidthScale of 2, and its child renderer on the NoShadow layer
        // must be left out of the shadow draw.
        body.gameObject.AddComponent<ShadowWidthScale>().Scale = 2;
        Go("fx", Vector3.zero, body).AddComponent<MeshRenderer>().gameObject.layer = LayerMask.NameToLayer("NoShadow");
        // The hero is supplied through DefaultRenderObj rather than AddRenderObject.
        gen.DefaultRenderObj.Add(hero);
        EngineLoop.RunFrame(Dt);

        var main = Camera.main.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single();
        Assert.Same(quad, main.DrawRendererCalls.Single().renderer);
        // Exactly one temporary render texture, 1280 × 720, is taken and shown on the quad through
        // _MainTex.
        var tex = RenderTexture.Temporaries.Single();
        Assert.Equal((1280, 720), (tex.width, tex.height));
        Assert.Same(tex, quad.material.GetTexture("_MainTex"));
        var q = quad.transform.position;
        Near(Vector3.zero, q, 0.02f); // where the camera's forward ray meets the ground

        var shadow = shadowCam.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single();
        var draw = shadow.DrawRendererCalls.Single(); // the NoShadow renderer is left out
        Assert.Same(hero.GetComponentInChildren<MeshRenderer>(), draw.renderer);
        Assert.Equal(new Color(0, 0, 0, 0.5f), draw.material.color);

        // The mesh holds one quad per drawn body: two triangles over four vertices.
        var mesh = gen.shadowMesh.mesh;
        Assert.Equal(new[] { 1, 0, 2, 1, 2, 3 }, mesh.triangles);
        // Vertices are relative to the quad's position; vertex 0 and vertex 3 are opposite
        // corners, 2 apart in both x and z, at height 0.2.
        var c = new Vector3(2, 1, 3) - q + new Vector3(-0.5f, 0, -1); // shifted along the light by height 1
        Near(new Vector3(c.x + 0.66f, 0.2f, c.z + 0.6f), mesh.vertices[0]);
        Near(new Vector3(c.x - 1.34f, 0.2f, c.z - 1.4f), mesh.vertices[3]);

        // At x 20 the hero is out of range, so the quad is hidden and both buffers are left with
        // no draw calls.
        hero.transform.position = new Vector3(20, 1, 3);
        EngineLoop.RunFrame(Dt);
        Assert.False(quad.enabled);
        Assert.Empty(main.DrawRendererCalls);
        Assert.Empty(shadow.DrawRendererCalls);

        // Disabling gives back what the generator made: buffers released and detached from both
        // cameras, the target texture cleared, temporary textures returned, and the draw material
        // destroyed, which Unity's overloaded == reports as null.
        gen.enabled = false;
        Assert.True(main.Released && shadow.Released);
        Assert.Equal(0, shadowCam.commandBufferCount + Camera.main.commandBufferCount);
        Assert.Null(shadowCam.targetTexture);
        Assert.Empty(RenderTexture.Temporaries);
        Assert.True(draw.material == null);
        Assert.Empty(ShadowGenerator.renderObject);

        // Re-enabling with the hero back in range draws it again, although renderObject was
        // emptied, so it is taken again from DefaultRenderObj.
        hero.transform.position = new Vector3(2, 1, 3);
        gen.enabled = true;
        EngineLoop.RunFrame(Dt);
        Assert.True(quad.enabled);
        Assert.Single(Camera.main.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single().DrawRendererCalls);
    }

    [Fact]
    public void ShadowGeneratorTakesEachRegisteredObjectOnceWhileInsideTheRange()
    {
        var gen = Generator(out _, out var quad);
        // With nothing registered, the first frame hides the quad and gives it the position that
        // the offsets below are measured from.
        EngineLoop.RunFrame(Dt);
        Assert.False(quad.enabled);
        var q = quad.transform.position;
        // The range is ±10 along x and -5 to +15 along z around the quad; each outer hero sits 0.1
        // past one edge and the two inner ones 0.1 inside.
        var near = Hero(q + new Vector3(-9.9f, 50, -4.9f)); // height is not considered
        ShadowGenerator.AddRenderObject(near);
        // Adding the same object twice registers it once; two bodies in range give two quads, 8
        // vertices, while the main camera still draws just the one shadow quad.
        ShadowGenerator.AddRenderObject(near);
        ShadowGenerator.AddRenderObject(Hero(q + new Vector3(9.9f, 0, 14.9f)));
        ShadowGenerator.AddRenderObject(Hero(q + new Vector3(10.1f, 0, 0)));
        ShadowGenerator.AddRenderObject(Hero(q + new Vector3(-10.1f, 0, 0)));
        ShadowGenerator.AddRenderObject(Hero(q + new Vector3(0, 0, 15.1f)));
        ShadowGenerator.AddRenderObject(Hero(q + new Vector3(0, 0, -5.1f)));
        EngineLoop.RunFrame(Dt);
        Assert.True(quad.enabled);
        Assert.Equal(8, gen.shadowMesh.mesh.vertexCount);
        Assert.Single(Camera.main.GetCommandBuffers(CameraEvent.BeforeImageEffects)[0].DrawRendererCalls);

        // Removing the near hero leaves one body, so 4 vertices.
        ShadowGenerator.RemoveRenderObject(near);
        EngineLoop.RunFrame(Dt);
        Assert.Equal(4, gen.shadowMesh.mesh.vertexCount);
    }

    [Fact]
    public void ShadowGeneratorStartsAgainWhenReEnabledAndLeavesWhatOthersOwn()
    {
        var gen = Generator(out var shadowCam, out var quad);
        // A buffer from elsewhere on the main camera must survive the generator's disable.
        var other = new UnityEngine.Rendering.CommandBuffer();
        Camera.main.AddCommandBuffer(CameraEvent.AfterEverything, other);
        var hero = Hero(new Vector3(2, 1, 3));
        ShadowGenerator.AddRenderObject(hero);
        EngineLoop.RunFrame(Dt);
        gen.enabled = false;
        Assert.Same(other, Camera.main.GetCommandBuffers(CameraEvent.AfterEverything).Single());
        // Objects registered with AddRenderObject stay registered while the generator is disabled.
        Assert.Contains(hero, ShadowGenerator.renderObject);

        gen.enabled = true;
        // After re-enabling, a new target texture is set up and shown on the quad, and each camera
        // again has one buffer with one draw.
        EngineLoop.RunFrame(Dt);
        Assert.True(shadowCam.targetTexture != null);
        Assert.Same(shadowCam.targetTexture, quad.material.GetTexture("_MainTex"));
        Assert.Same(quad, Camera.main.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single().DrawRendererCalls.Single().renderer);
        Assert.Single(shadowCam.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single().DrawRendererCalls);
    }

    static ShadowContainer Container()
    {
        // The shadow camera takes its field of view, 40, from the main camera, as checked in the
        // first container test.
        MainCamera().fieldOfView = 40;
        var shadowCam = Go("shadowCam", Vector3.zero).AddComponent<Camera>();
        // The layer mask 1 << 11, solid clear and white background are preset here and expected
        // unchanged after a frame.
        shadowCam.cullingMask = 1 << 11;
        shadowCam.clearFlags = CameraClearFlags.SolidColor;
        shadowCam.backgroundColor = Color.white;
        var ground = Go("ground", Vector3.zero).AddComponent<MeshRenderer>();
        ground.sharedMaterial = new Material(new Shader("Ground"));
        var c = Go("shadow", Vector3.zero).AddComponent<ShadowContainer>();
        c.shadowCamera = shadowCam;
        c.renderer = ground;
        c.mainLight = Go("light", Vector3.zero).AddComponent<Light>();
        // A light pitched 60 degrees down and turned 30 degrees gives the light direction, and the
        // target starts at (3, 1, 4).
        c.mainLight.transform.rotation = Quaternion.Euler(60, 30, 0);
        c.SetLookAt(Go("hero", new Vector3(3, 1, 4)).transform);
        return c;
    }

    [Fact]
    public void ShadowContainerRendersFromTheLightOverTheMovingTarget()
    {
        // A 2400 × 1080 screen gives a 1280 × 576 R8 texture, the same 20 : 9 aspect as the
        // screen.
        EngineLoop.SetScreenSize(2400, 1080);
        var c = Container();
        var (cam, mat, light, target) = (c.shadowCamera, c.renderer.sharedMaterial, c.mainLight, c.lookAt);
        EngineLoop.RunFrame(Dt);

        var tex = (RenderTexture)mat.mainTexture;
        Assert.Equal((1280, 576, RenderTextureFormat.R8), (tex.width, tex.height, tex.format));
        // The ground is scaled by 16, and the shadow camera is orthographic with size 6.
        Assert.Equal(Vector3.one * 16, c.renderer.transform.localScale);
        Assert.Equal((40f, 1 << 11, CameraClearFlags.SolidColor, Color.white, true, 6f),
            (cam.fieldOfView, cam.cullingMask, cam.clearFlags, cam.backgroundColor, cam.orthographic, cam.orthographicSize));
        Assert.Same(tex, cam.targetTexture);
        // The ground follows the target in x and z but stays at y -0.1, here and after the target
        // drops to y 0.
        Near(new Vector3(3, -0.1f, 4), c.renderer.transform.position);
        // The shadow camera sits 50 units from the target along the light's forward and looks back
        // against it.
        Near(target.position + light.transform.forward * 50, cam.transform.position);
        Near(-light.transform.forward, cam.transform.forward);
        // The ground material gets projection times world-to-camera as _ShadowMatrix, and the
        // light colour as _MainLightColor.
        Assert.Equal(cam.projectionMatrix * cam.worldToCameraMatrix, mat.GetMatrix("_ShadowMatrix"));
        Assert.Equal(Color.white, mat.GetColor("_MainLightColor"));

        // The change to red is picked up on a frame where the target also moved; changing only the
        // colour to yellow on the next frame leaves red in place.
        target.position = new Vector3(-2, 0, 1);
        light.color = Color.red;
        EngineLoop.RunFrame(Dt);
        Near(new Vector3(-2, -0.1f, 1), c.renderer.transform.position);
        Assert.Equal(Color.red, mat.GetColor("_MainLightColor"));
        light.color = Color.yellow;
        EngineLoop.RunFrame(Dt);
        Assert.Equal(Color.red, mat.GetColor("_MainLightColor"));

        // SwitchShadow(false) deactivates both the shadow camera's object and the ground's.
        c.SwitchShadow(false);
        Assert.False(cam.gameObject.activeSelf || c.renderer.gameObject.activeSelf);
    }

    [Fact]
    public void ShadowContainerClampsAFlatLightTo075Vertical()
    {
        var c = Container();
        var light = c.mainLight.transform;
        // Pitch 10 gives a forward with y about -0.17, flatter than 0.75, so y is replaced by
        // -0.75 before normalising and scaling to 50; pitching up by 10 gives +0.75, keeping the
        // sign.
        light.rotation = Quaternion.Euler(10, 0, 0);
        EngineLoop.RunFrame(Dt);
        var f = light.forward;
        Near(c.lookAt.position + new Vector3(f.x, -0.75f, f.z).normalized * 50, c.shadowCamera.transform.position);

        light.rotation = Quaternion.Euler(-10, 0, 0);
        c.lookAt.position += Vector3.right;
        EngineLoop.RunFrame(Dt);
        f = light.forward;
        Near(c.lookAt.position + new Vector3(f.x, 0.75f, f.z).normalized * 50, c.shadowCamera.transform.position);
    }

    [Fact]
    public void ShadowContainerFallsBackToFormatsTheDeviceHas()
    {
        // Each container is made after its format is removed: without R8 it takes ARGBHalf, and
        // without that too, ARGB32; the 1000 × 600 screen gives 750 × 450, again the screen's
        // aspect.
        EngineLoop.SetScreenSize(1000, 600);
        SystemInfo.SupportedRenderTextureFormats.Remove(RenderTextureFormat.R8);
        var half = Container();
        EngineLoop.RunFrame(Dt);
        SystemInfo.SupportedRenderTextureFormats.Remove(RenderTextureFormat.ARGBHalf);
        var argb = Container();
        EngineLoop.RunFrame(Dt);
        var t1 = half.textureOrginal;
        var t2 = argb.textureOrginal;
        Assert.Equal((750, 450, RenderTextureFormat.ARGBHalf), (t1.width, t1.height, t1.format));
        Assert.Equal(RenderTextureFormat.ARGB32, t2.format);
    }

    [Fact]
    public void ShadowContainerTakesAGoodTextureAgainWhenReEnabled()
    {
        var c = Container();
        EngineLoop.RunFrame(Dt);
        // Disabling and re-enabling with no frame between still leaves, after the next frame, a
        // live texture shared by the camera and the ground material.
        c.enabled = false;
        c.enabled = true;
        EngineLoop.RunFrame(Dt);
        var tex = c.shadowCamera.targetTexture;
        Assert.True(tex != null);
        Assert.Same(tex, c.renderer.sharedMaterial.mainTexture);
    }

    static WeaponTrail Trail(out Transform sword, Transform parent = null)
    {
        sword = Go("sword", Vector3.zero).transform;
        // The trail sits at z 5 with the sword at the origin and its tip one unit up, so mesh
        // vertices in trail space read (x, 0, -5) and (x, 1, -5) for sword x.
        var trail = Go("trail", new Vector3(0, 0, 5), parent).AddComponent<WeaponTrail>();
        trail.m_BeginTransform = sword;
        trail.m_EndTransform = Go("tip", Vector3.up, sword).transform;
        return trail;
    }

    /// <summary>
    /// Each value moves the sword to that x and then runs one frame.
    /// </summary>
    static void Swing(Transform sword, params float[] xs)
    {
        foreach (var x in xs)
        {
            sword.position = new Vector3(x, 0, 0);
            EngineLoop.RunFrame(Dt);
        }
    }

    [Fact]
    public void WeaponTrailBuildsARibbonFromTheSectionsRecorded()
    {
        var trail = Trail(out var sword);
        trail.m_IsEmit = true;
        var mesh = trail.GetComponent<MeshFilter>().mesh;
        // A single section gives no ribbon, since a quad needs two sections.
        Swing(sword, 0);
        Assert.Equal(0, mesh.vertexCount);
        Swing(sword, 1, 2, 2.05f); // the last move is within m_MinVertexDistance

        // Sections at x 0, 1 and 2 give 6 vertices, begin then tip per section, oldest first, with
        // two triangles between each pair of neighbours.
        Assert.Equal(6, mesh.vertexCount);
        Near(new Vector3(0, 0, -5), mesh.vertices[0]);
        Near(new Vector3(2, 1, -5), mesh.vertices[5]);
        Assert.Equal(new[] { 0, 1, 2, 2, 1, 3, 2, 3, 4, 4, 3, 5 }, mesh.triangles);
        // at t 0.25 the sections made at 0.0625 and 0.125 are 3/4 and half of their life old; the newest keeps the start colour
        Assert.Equal(Color.Lerp(trail.m_StartColor, trail.m_EndColor, 0.75f), mesh.colors[0]);
        Assert.Equal(Color.Lerp(trail.m_StartColor, trail.m_EndColor, 0.5f), mesh.colors[3]);
        Assert.Equal(trail.m_StartColor, mesh.colors[4]);
        // The newest section's tip has u 0 and v 1.
        Assert.Equal(new Vector2(0, 1), mesh.uv[5]);
    }

    [Fact]
    public void WeaponTrailSectionsLiveTheirLifeTime()
    {
        var trail = Trail(out var sword);
        trail.m_IsEmit = true;
        var mesh = trail.GetComponent<MeshFilter>().mesh;
        Swing(sword, 0, 1, 2); // made at 0.0625, 0.125, 0.1875
        trail.m_IsEmit = false;
        Swing(sword, 3, 4); // t 0.3125: none older than 0.25
        Assert.Equal(6, mesh.vertexCount);
        // At t 0.375 the section from 0.0625 is 0.3125 old and goes, leaving two sections; at t
        // 0.4375 the 0.125 section goes too, and the one left, exactly 0.25 old, cannot form a
        // quad alone.
        Swing(sword, 5);
        Assert.Equal(4, mesh.vertexCount);
        Swing(sword, 6);
        Assert.Equal(0, mesh.vertexCount);
    }

    [Fact]
    public void WeaponTrailSubdivisionSmoothsFiveSlotsPerLaterSection()
    {
        var trail = Trail(out var sword);
        trail.m_IsEmit = true;
        trail.m_MeshSubdivision = true;
        trail.m_LifeTime = 1;
        var mesh = trail.GetComponent<MeshFilter>().mesh;
        // With subdivision each later section adds five slots, each a begin and tip vertex: two
        // sections give (1 + 5) × 2 = 12 vertices and four give (1 + 3 × 5) × 2 = 32.
        Swing(sword, 0, 1);
        Assert.Equal(12, mesh.vertexCount);
        Swing(sword, 3, 4);
        Assert.Equal(32, mesh.vertexCount);
        // Vertex 10 is slot 5's begin vertex, exactly section 1 at x 1; vertex 14 is slot 7, 2/5
        // of the way on to x 3; vertex 31 is the last tip at x 4.
        Near(new Vector3(1, 0, -5), mesh.vertices[10]);
        Near(new Vector3(1.776f, 0, -5), mesh.vertices[14]); // Catmull-Rom at 0.4 from 1 to 3
        Near(new Vector3(4, 1, -5), mesh.vertices[31]);
    }

    [Fact]
    public void WeaponTrailBoundToClipsEmitsOnlyInsideTheListedFrameWindow()
    {
        var hero = Go("hero", Vector3.zero);
        var animator = hero.AddComponent<Animator>();
        // Each clip gets the same arguments 1 and 30, and the checks below treat frames as counted
        // out of 30, so windows 6 to 15 and 20 to 30 become 0.2 to 0.5 and about 0.67 to 1 of
        // normalized time.
        animator.runtimeAnimatorController = new RuntimeAnimatorController(
            new AnimationClip("idle", 1, 30), new AnimationClip("attack", 1, 30), new AnimationClip("skill", 1, 30));
        var trail = Trail(out _, hero.transform);
        trail.m_IsBindAnimationClip = true;
        trail.m_IsEmit = true;
        // The four lists are read in parallel, entry by entry; the first names a clip the
        // controller lacks, which logs an error naming it and turns emission off.
        trail.m_EmitClipNameL = new List<string> { "lost", "attack", "skill" };
        trail.m_EmitClipLayerL = new List<int> { 0, 1, 1 };
        trail.m_EmitStartFrameL = new List<int> { 0, 6, 20 };
        trail.m_EmitEndFrameL = new List<int> { 30, 15, 30 };
        // CrossFade here takes the state, a zero fade, layer 1 and a normalized start time.
        animator.CrossFade("idle", 0, 1, 0.3f);
        EngineLoop.RunFrame(Dt);
        Assert.False(trail.m_IsEmit);
        Assert.Contains(EngineLoop.Logs, l => l.Key == LogType.Error && l.Value.Contains("lost"));

        // Frame 6 of 30 is 0.2 and frame 15 is 0.5, so the window includes both ends, and 0.19 and
        // 0.51 fall outside.
        foreach (var (time, emits) in new[] { (0.19f, false), (0.2f, true), (0.5f, true), (0.51f, false) })
        {
            animator.CrossFade("attack", 0, 1, time);
            EngineLoop.RunFrame(Dt);
            Assert.Equal(emits, trail.m_IsEmit);
        }
        // A later entry on a layer already checked is tested too.
        animator.CrossFade("skill", 0, 1, 0.8f);
        EngineLoop.RunFrame(Dt);
        Assert.True(trail.m_IsEmit);
    }

    static EffectBind Effect(out ParticleSystem ps, out Animation anim)
    {
        var fx = Go("fx", Vector3.zero);
        ps = Go("sparks", Vector3.zero, fx.transform).AddComponent<ParticleSystem>();
        ps.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(new Shader("Particle"));
        anim = Go("flash", Vector3.zero, fx.transform).AddComponent<Animation>();
        // EffectBind sits on the root, with the particle system and the Animation as children
        // whose playback the tests check.
        return fx.AddComponent<EffectBind>();
    }

    [Fact]
    public void EffectPlayPlaysTheStateAndABindFollowingTheBoneForItsDuration()
    {
        var hero = Go("hero", Vector3.zero);
        var animator = hero.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("idle", 1), new AnimationClip("attack", 1));
        var hand = Go("Bip01 R Hand", new Vector3(1, 2, 0), Go("spine", Vector3.zero, hero.transform).transform).transform;
        var play = hero.AddComponent<EffectPlay>();
        // EffectPlay lists the controller's clips by name, in controller order.
        Assert.Equal(new[] { "idle", "attack" }, play.animationClips.Keys);
        var bind = Effect(out var ps, out var anim);
        bind.bindType = BindType.follow;
        // The lower-case bone name still finds Bip01 R Hand, so matching ignores case.
        bind.boneName = "bip01 r hand";
        bind.positionOffset = Vector3.up;
        // Playback starts after the 0.25 delay and lasts 0.5, so the effect runs from 0.25 to 0.75
        // of test time.
        bind.delay = 0.25f;
        bind.duration = 0.5f;
        play["attack"] = bind.transform;

        play.Play("attack");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("attack"));
        // At 0.125 nothing plays yet; at 0.25 both play, and the effect sits at the hand plus the
        // up offset, (1, 3, 0).
        EngineLoop.RunFrame(0.125f);
        Assert.False(ps.isPlaying || anim.isPlaying);
        EngineLoop.RunFrame(0.125f);
        Assert.True(ps.isPlaying && anim.isPlaying);
        Near(new Vector3(1, 3, 0), bind.transform.position);
        hand.position = new Vector3(4, 2, 0);
        // Following the hand, it reaches (4, 3, 0) by 0.625, still running; at 0.75 it ends.
        EngineLoop.RunFrames(3, 0.125f);
        Near(new Vector3(4, 3, 0), bind.transform.position);
        Assert.False(bind.isEnd);
        EngineLoop.RunFrame(0.125f);
        Assert.True(bind.isEnd);
        // After the end it no longer follows: moving the hand leaves it at (4, 3, 0).
        hand.position = Vector3.zero;
        EngineLoop.RunFrame(0.125f);
        Near(new Vector3(4, 3, 0), bind.transform.position);
        // Played again, it restarts after its delay and follows the bone where it is now.
        ps.Stop();
        play.Play("attack");
        EngineLoop.RunFrames(2, 0.125f);
        Assert.True(ps.isPlaying && !bind.isEnd);
        Near(Vector3.up, bind.transform.position);
    }

    [Fact]
    public void EffectBindWithoutBindTypeIsPlacedOnceStopsForGoodAndTakesColours()
    {
        var target = Go("target", new Vector3(1, 0, 2)).transform;
        target.eulerAngles = new Vector3(0, 90, 0);
        var bind = Effect(out var ps, out var anim);
        var trailRenderer = Go("trail", Vector3.zero, bind.transform).AddComponent<TrailRenderer>();
        // With no bind type set, Play places the effect once at target plus offset, (1, 1, 2), and
        // adds the 45 degree yaw to the target's 90.
        bind.positionOffset = Vector3.up;
        bind.rotateOffset = new Vector3(0, 45, 0);
        bind.duration = 1;
        bind.Play(target);
        Near(new Vector3(1, 1, 2), bind.transform.position);
        Near(new Vector3(0, 135, 0), bind.transform.eulerAngles);
        target.position = Vector3.zero;
        // Refesh after the target moved leaves the position alone while playback continues.
        bind.Refesh();
        Assert.True(ps.isPlaying && anim.isPlaying);
        Near(new Vector3(1, 1, 2), bind.transform.position);

        // After Stop, Refesh does not restart playback, and isEnd stays set.
        bind.Stop();
        bind.Refesh();
        Assert.False(ps.isPlaying || anim.isPlaying);
        Assert.True(bind.isEnd);

        // SetColor reaches the particle renderer's material, the particle start colour and both
        // ends of the trail renderer.
        bind.SetColor(Color.red);
        Assert.Equal(Color.red, ps.GetComponent<ParticleSystemRenderer>().material.color);
        Assert.Equal(Color.red, ps.main.startColor.color);
        Assert.Equal((Color.red, Color.red), (trailRenderer.startColor, trailRenderer.endColor));
    }

    [Fact]
    public void FiniteTimeCountsRealTimeAcrossPauseAndResume()
    {
        var t = new FiniteTime();
        // Two 0.25 steps into a 1 s timer give 0.5 passed, 0.5 left and progress 0.5.
        t.Start(1);
        EngineLoop.RunFrames(2, 0.25f);
        Assert.Equal((0.5f, 0.5f, 0.5f, false), (t.passTime, t.restTime, t.progress, t.isEnd));
        // While paused, the remaining time stays at 0.5 across two steps; after Resume, counting
        // goes on from there: 0.25 left, then 0 with progress 1 and isEnd.
        t.Pause();
        EngineLoop.RunFrames(2, 0.25f);
        Assert.Equal((0.5f, false), (t.restTime, t.isEnd));
        t.Resume();
        EngineLoop.RunFrame(0.25f);
        Assert.Equal(0.25f, t.restTime);
        EngineLoop.RunFrame(0.25f);
        Assert.Equal((1f, 0f, 1f, true), (t.passTime, t.restTime, t.progress, t.isEnd));

        // A negative duration never ends on its own: the remaining time stays at -1 after 2 s of
        // frames until Stop sets isEnd and clears isRunning.
        t.Start(-1);
        EngineLoop.RunFrames(8, 0.25f);
        Assert.Equal((-1f, false), (t.restTime, t.isEnd));
        t.Stop();
        Assert.True(t.isEnd && !t.isRunning);
    }
}
