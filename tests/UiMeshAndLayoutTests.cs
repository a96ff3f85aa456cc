/*
 * Tests the UI mesh modifiers, the two layout components and GraphicColorSetter inside a scene
 * that advances only when EngineLoop.RunFrame is called. Each test builds RectTransform objects
 * under a per-instance canvas through Add and Children, runs one or more frames, then checks built
 * vertices, anchored positions, scales or materials. Some tests call ModifyMesh directly on a
 * hand-built VertexHelper, so the per-vertex arithmetic is checked without a frame. Private fields
 * and methods are reached by reflection where the tests need a setting the public surface does not
 * expose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Plugins.UGUIExpand;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UiMeshAndLayoutTests : SceneTest
    {
        /// <summary>
        /// Fixed time step passed to every RunFrame call in this class.
        /// </summary>
        const float Dt = 0.02f;
        /// <summary>
        /// Opaque white, used as the expected top gradient colour and as the vertex colour in the
        /// outline UV test.
        /// </summary>
        static readonly Color32 White = new Color32(255, 255, 255, 255);
        /// <summary>
        /// Parent for every object Add creates without an explicit parent; xUnit builds a new
        /// instance per test, so each test gets its own canvas.
        /// </summary>
        readonly Transform m_Canvas;

        public UiMeshAndLayoutTests() { m_Canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform; }

        /// <summary>
        /// Creates a GameObject that already has a RectTransform, parents it, then adds T, so sizes
        /// and positions below come from a default rect.
        /// </summary>
        T Add<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local position, rotation and scale instead of preserving the
            // world placement under the new parent.
            go.transform.SetParent(parent ?? m_Canvas, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Children are created in index order, so their sibling order matches the list order that
        /// the layout assertions index into.
        /// </summary>
        List<RectTransform> Children(Component parent, int count)
        {
            return Enumerable.Range(0, count).Select(i => Add<RectTransform>("c" + i, parent.transform)).ToList();
        }

        /// <summary>
        /// Compares by the length of the difference vector, so the tolerance bounds the combined
        /// error of both axes.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual, float tolerance = 1e-4f)
        {
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void NoDrawcallRectBuildsNoVerticesButStaysARaycastTarget()
        {
            // NoDrawcallRect is rebuilt once in the first frame but emits no geometry, yet it
            // still takes part in raycasts.
            var rect = Add<NoDrawcallRect>("hit area");
            EngineLoop.RunFrame(Dt);
            Assert.Equal(1, rect.RebuildCount);
            Assert.Empty(rect.BuiltVertices);
            Assert.Empty(rect.BuiltIndices);
            Assert.True(rect.raycastTarget);
        }

        [Fact]
        public void VerticalGradientColoursBottomAndTopAndAnInactiveOneLeavesTheColours()
        {
            var image = Add<Image>("bar");
            image.color = Color.red;
            var gradient = image.gameObject.AddComponent<VerticalGradient>();
            EngineLoop.RunFrame(Dt);
            // The default 100 by 100 rect gives a single quad whose vertices sit at y = -50 and y
            // = +50.
            Assert.Equal(4, image.BuiltVertices.Count);
            foreach (var v in image.BuiltVertices)
            {
                Assert.Equal(50f, Mathf.Abs(v.position.y));
                // The gradient overrides the red image colour: black at the bottom edge, white at
                // the top.
                Assert.Equal(v.position.y < 0 ? new Color32(0, 0, 0, 255) : White, v.color);
            }

            // Once the gradient is disabled, the next rebuild leaves the image colour on every
            // vertex.
            gradient.enabled = false;
            EngineLoop.RunFrame(Dt);
            Assert.All(image.BuiltVertices, v => Assert.Equal(new Color32(255, 0, 0, 255), v.color));
        }

        [Fact]
        public void VerticalGradientBlendsByHeightOnlyWhileActive()
        {
            var gradient = Add<Image>("bar").gameObject.AddComponent<VerticalGradient>();
            var vh = new VertexHelper();
            // The ys span -25 to 75, a height of 100, so the vertex at 0 lies a quarter of the way
            // up.
            foreach (var y in new[] { -25f, 0f, 75f }) vh.AddVert(new Vector3(0, y), Color.red, Vector2.zero);
            gradient.ModifyMesh(vh);
            var v = new UIVertex();
            vh.PopulateUIVertex(ref v, 1);
            // A quarter from black to white is 0.25 * 255 = 63.75, which the Color32 conversion
            // truncates to 63.
            Assert.Equal(new Color32(63, 63, 63, 255), v.color);
            vh = new VertexHelper();
            // A second mesh with its own height range, which shows the blend is relative to the
            // lowest and highest vertex of each mesh.
            foreach (var y in new[] { 10f, 20f, 30f }) vh.AddVert(new Vector3(0, y), Color.red, Vector2.zero);
            gradient.ModifyMesh(vh);
            vh.PopulateUIVertex(ref v, 0);
            // Vertex 0 is the lowest at y = 10, so it gets pure black even though it is above
            // zero.
            Assert.Equal(new Color32(0, 0, 0, 255), v.color);

            gradient.enabled = false;
            // Vertex 1 is replaced with a red vertex so the disabled pass can be seen to leave it
            // untouched.
            vh.SetUIVertex(new UIVertex { color = Color.red }, 1);
            gradient.ModifyMesh(vh);
            vh.PopulateUIVertex(ref v, 1);
            Assert.Equal(new Color32(255, 0, 0, 255), v.color);
        }

        [Fact]
        public void UITextOutlineGrowsTheQuadAndRebuildsWhenTheTransformChanges()
        {
            var image = Add<Image>("label");
            var outline = image.gameObject.AddComponent<UITextOutline>();
            EngineLoop.RunFrame(Dt);
            // The outlined image yields six vertices, one per corner of each of the two triangles,
            // rather than four shared ones.
            Assert.Equal(6, image.BuiltVertices.Count);
            foreach (var v in image.BuiltVertices)
            {
                float sx = Mathf.Sign(v.position.x), sy = Mathf.Sign(v.position.y);
                // Each corner moves 1.5 outward from ±50, growing the 100 by 100 quad to 103 by
                // 103.
                Near(new Vector2(51.5f * sx, 51.5f * sy), v.position);
                // UVs span 0 to 1 over 100 units, so the 1.5 growth shifts each UV by 1.5 / 100 =
                // 0.015 past the edge.
                Near(new Vector2(sx < 0 ? -0.015f : 1.015f, sy < 0 ? -0.015f : 1.015f), v.uv0);
                // The tangent carries the original UV rectangle, min (0, 0) and max (1, 1).
                Assert.True(new Vector4(0, 0, 1, 1) == v.tangent);
                // uv1 carries the per-axis UV shift, the same on every vertex.
                Near(new Vector2(0.015f, 0.015f), v.uv1);
            }

            // Clearing hasChanged lets the following frames show whether only a real transform
            // change triggers a rebuild.
            image.transform.hasChanged = false;
            int built = image.RebuildCount;
            EngineLoop.RunFrame(Dt);
            Assert.Equal(built, image.RebuildCount);
            image.transform.localPosition = new Vector3(5, 0, 0);
            EngineLoop.RunFrame(Dt);
            // Moving the transform sets hasChanged again, which causes exactly one extra rebuild.
            Assert.Equal(built + 1, image.RebuildCount);
            // It has no IsActive check, so a disabled outline still outlines.
            outline.enabled = false;
            EngineLoop.RunFrame(Dt);
            Assert.Equal(built + 2, image.RebuildCount);
            // The bounds stay at 51.5 after the rebuild triggered by disabling, so the quad is
            // still grown.
            Assert.Equal(51.5f, image.BuiltVertices.Max(v => v.position.x), 3);
        }

        [Fact]
        public void UITextOutlineShiftsUvByEachEdgesShareWhateverTheVertexOrder()
        {
            var outline = Add<Image>("label").gameObject.AddComponent<UITextOutline>();
            var vh = new VertexHelper();
            // A 20 wide, 40 high quad with uv = (x / 200, y / 400); both triangles start on a horizontal edge.
            foreach (var p in new[] { new Vector2(0, 0), new Vector2(20, 0), new Vector2(20, 40), new Vector2(0, 40) })
                vh.AddVert(p, White, new Vector2(p.x / 200, p.y / 400));
            // Both triangles start on a horizontal edge: 0 to 1 along the bottom and 2 to 3 along
            // the top.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
            var before = new List<UIVertex>();
            // The stream is a triangle list of six vertices, so before[i] and after[i] refer to
            // the same triangle corner.
            vh.GetUIVertexStream(before);
            outline.ModifyMesh(vh);
            var after = new List<UIVertex>();
            vh.GetUIVertexStream(after);

            Assert.Equal(6, after.Count);
            for (int i = 0; i < 6; i++)
            {
                // A vertex right of x = 10 moves right and one above y = 20 moves up; the others
                // move left or down.
                float sx = before[i].position.x > 10 ? 1 : -1, sy = before[i].position.y > 20 ? 1 : -1;
                Near((Vector2)before[i].position + new Vector2(1.5f * sx, 1.5f * sy), after[i].position);
                // UV per unit is 1/200 across and 1/400 up, so 1.5 units becomes 0.0075 and
                // 0.00375.
                Near(before[i].uv0 + new Vector2(0.0075f * sx, 0.00375f * sy), after[i].uv0);
                Near(new Vector2(0.0075f, 0.00375f), after[i].uv1);
                // The tangent holds the UV rectangle, min (0, 0) and max (20/200, 40/400) = (0.1,
                // 0.1).
                Assert.True(new Vector4(0, 0, 0.1f, 0.1f) == after[i].tangent);
            }
        }

        [Fact]
        public void SimpleLayoutPlacesChildrenAFrameAfterEnableAndAgainWhenAChildIsAdded()
        {
            var layout = Add<SimpleLayout>("row");
            layout.Space = new Vector2(10, 10);
            layout.CenterPoint = SimpleLayout.AnchorCenter.Horizontal;
            var kids = Children(layout, 3);
            // No layout has run yet, so children still sit at the origin until the first frame.
            Assert.Equal(Vector2.zero, kids[0].anchoredPosition);
            EngineLoop.RunFrame(Dt);
            // Children of width 100 with a spacing of 10 are 110 apart, centred about 0
            // horizontally; y = -50 puts each centre half a height below the top.
            Near(new Vector2(-110, -50), kids[0].anchoredPosition);
            Near(new Vector2(0, -50), kids[1].anchoredPosition);
            Near(new Vector2(110, -50), kids[2].anchoredPosition);

            kids.AddRange(Children(layout, 1));
            // Adding a child does not move anything until the next frame.
            Near(new Vector2(-110, -50), kids[0].anchoredPosition);
            EngineLoop.RunFrame(Dt);
            // With four children the centres are ±55 and ±165, so the first child moves from -110
            // to -165.
            Near(new Vector2(-165, -50), kids[0].anchoredPosition);
            Near(new Vector2(165, -50), kids[3].anchoredPosition);

            // The "test" context menu resizes the rect, which lays the children out again next frame.
            ((RectTransform)layout.transform).sizeDelta = new Vector2(300, 20);
            EngineLoop.RunFrame(Dt);
            // Zeroing the child shows that the position asserted next comes from a fresh layout
            // pass.
            kids[0].anchoredPosition = Vector2.zero;
            typeof(SimpleLayout).GetMethod("Test", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(layout, null);
            EngineLoop.RunFrame(Dt);
            Near(new Vector2(-165, -50), kids[0].anchoredPosition);
        }

        [Fact]
        public void SimpleLayoutRunsOnePassPerFrameThroughTheModifierAndAgainAfterReactivation()
        {
            var layout = Add<SimpleLayout>("row");
            var kids = Children(layout, 3);
            var calls = new List<(int, Vector2)>();
            // The modifier records each index and proposed position and returns a position lifted
            // by 1000, which is what gets applied.
            layout.OnLayoutPositionModify = (i, p) => { calls.Add((i, p)); return p + new Vector2(0, 1000); };
            EngineLoop.RunFrame(Dt);
            // Drops the calls from the pass that enabling scheduled, so only the passes below are
            // counted.
            calls.Clear();

            layout.SetDirty();
            layout.SetDirty();
            layout.SetDirty();
            EngineLoop.RunFrame(Dt);
            // Three SetDirty calls in one frame still produce a single pass of three calls, in
            // child order.
            Assert.Equal(new[] { 0, 1, 2 }, calls.Select(c => c.Item1));
            // With the default settings the first child is centred at x = 50, so the second is at
            // 150 with no gap; the modifier adds 1000 to y = -50, giving 950.
            Near(new Vector2(150, -50), calls[1].Item2);
            Near(new Vector2(150, 950), kids[1].anchoredPosition);

            // A direct recalculation in between leaves the pending pass nothing to do.
            calls.Clear();
            layout.SetDirty();
            layout.RecalculateLayout();
            EngineLoop.RunFrame(Dt);
            // Three calls in total means the direct recalculation ran once and the pending frame
            // pass added no further calls.
            Assert.Equal(3, calls.Count);

            // Deactivating drops the pending pass; enabling again schedules a new one.
            calls.Clear();
            layout.SetDirty();
            layout.gameObject.SetActive(false);
            EngineLoop.RunFrame(Dt);
            Assert.Empty(calls);
            layout.gameObject.SetActive(true);
            EngineLoop.RunFrame(Dt);
            Assert.Equal(3, calls.Count);
        }

        [Fact]
        public void SimpleLayoutWrapsAtFixedColumnAlongTheRankedAxis()
        {
            var layout = Add<SimpleLayout>("grid");
            layout.Space = new Vector2(10, 10);
            layout.CenterPoint = SimpleLayout.AnchorCenter.Cross;
            layout.Ranked = SimpleLayout.Axis.Left_Top;
            layout.fixedColumn = 3;
            var kids = Children(layout, 7);
            EngineLoop.RunFrame(Dt);
            // Three rows centred on the layout, filled right to left from the bottom.
            for (int i = 0; i < 7; i++)
                Near(new Vector2(110 - 110 * (i % 3), -110 + 110 * (i / 3)), kids[i].anchoredPosition);
        }

        /// <summary>
        /// A point on the radius 110 circle, with the angle measured counter-clockwise from +x.
        /// </summary>
        static Vector2 OnArc(float degrees)
        {
            return new Vector2(110 * Mathf.Cos(degrees * Mathf.Deg2Rad), 110 * Mathf.Sin(degrees * Mathf.Deg2Rad));
        }

        [Fact]
        public void QuarterCircleLayoutStepsClockwiseAndShrinksWhenCrowded()
        {
            var circle = Add<QuarterCircleLayout>("skills");
            var kids = Children(circle, 4);
            EngineLoop.RunFrame(Dt);
            circle.UpdateLayout();
            // 110 * cos 30° ≈ 95.26 and 110 * sin 30° = 55, so the first child sits at 30°.
            Near(new Vector2(95.26f, 55f), kids[0].anchoredPosition, 0.01f);
            for (int i = 0; i < 4; i++)
            {
                // Each step is 0.4685 rad, about 26.84° clockwise, with scale left at one.
                Near(OnArc(30 - i * 0.4685f * Mathf.Rad2Deg), kids[i].anchoredPosition, 0.02f);
                Assert.Equal(Vector3.one, kids[i].localScale);
            }

            kids.AddRange(Children(circle, 2));
            EngineLoop.RunFrame(Dt);
            circle.UpdateLayout();
            for (int i = 0; i < 6; i++)
            {
                // With six children the step narrows to exactly 20°, so the last child lands at 30
                // - 100 = -70°.
                Near(OnArc(30 - 20 * i), kids[i].anchoredPosition, 0.01f);
                // Crowding also shrinks every child uniformly, to 0.739 on x.
                Assert.Equal(0.739f, kids[i].localScale.x, 3);
            }
        }

        [Fact]
        public void QuarterCircleLayoutRestoresScaleWhenChildrenLeaveAndRunsCounterClockwiseOtherwise()
        {
            var circle = Add<QuarterCircleLayout>("skills");
            var kids = Children(circle, 6);
            circle.UpdateLayout();
            // DestroyImmediate removes the children at once, so the next UpdateLayout already sees
            // four.
            UnityEngine.Object.DestroyImmediate(kids[5].gameObject);
            UnityEngine.Object.DestroyImmediate(kids[4].gameObject);
            kids.RemoveRange(4, 2);
            circle.UpdateLayout();
            // Going back to four children restores scale one and the 0.4685 rad step.
            Assert.Equal(Vector3.one, kids[3].localScale);
            Near(OnArc(30 - 3 * 0.4685f * Mathf.Rad2Deg), kids[3].anchoredPosition, 0.02f);

            // Any direction but 1 spans end - start (240°) and steps counter-clockwise.
            typeof(QuarterCircleLayout).GetField("mLayoutReverseWiseDirection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(circle, -1f);
            kids.AddRange(Children(circle, 4));
            circle.UpdateLayout();
            Assert.Equal(Vector3.one, kids[7].localScale);
            // 7 * 0.4685 rad ≈ 187.9°, so with the reversed direction the eighth child lies near
            // 30 + 187.9 = 217.9°, still unscaled.
            Near(OnArc(30 + 7 * 0.4685f * Mathf.Rad2Deg), kids[7].anchoredPosition, 0.05f);
        }

        [Fact]
        public void QuarterCircleLayoutSpansNinetyDegreesFromNinetyDownToZero()
        {
            var circle = Add<QuarterCircleLayout>("skills");
            foreach (var f in new[] { ("mLayoutStartDegreeAngle", 90f), ("mLayoutEndDegreeAngle", 0f) })
                typeof(QuarterCircleLayout).GetField(f.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(circle, f.Item2);
            var kids = Children(circle, 4);
            circle.UpdateLayout();
            // A 90° span over four children gives 22.5° steps: 90, 67.5, 45 and 22.5.
            for (int i = 0; i < 4; i++) Near(OnArc(90 - 22.5f * i), kids[i].anchoredPosition, 0.01f);
        }

        [Fact]
        public void GraphicColorSetterSharesOneGreyCopyUntilDisabledAndDestroysIt()
        {
            // The shader declares both properties the setter writes, so both can be checked on the
            // copy.
            var asset = new Material(new Shader("UI/ColorChangeable", "_IsGray", "_GrayMulColor"));
            var a = Add<Image>("a");
            var b = Add<Image>("b");
            var setter = Add<GraphicColorSetter>("setter");
            setter.ColorChangeable = asset;
            setter.Color = Color.red;
            setter.Targets = new Graphic[] { a, b };
            EngineLoop.RunFrame(Dt);
            var copy = a.material;
            Assert.NotSame(asset, copy);
            // Both targets receive one shared copy of the asset material rather than a copy each.
            Assert.Same(copy, b.material);
            Assert.Equal(1, copy.GetInt("_IsGray"));
            Assert.True(Color.red == copy.GetColor("_GrayMulColor"));

            setter.enabled = false;
            // Disabling clears the grey flag on the copy at once, without waiting for a frame.
            Assert.Equal(0, copy.GetInt("_IsGray"));
            UnityEngine.Object.Destroy(setter);
            EngineLoop.RunFrame(Dt);
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // copy was destroyed once the setter was.
            Assert.True(copy == null);
            Assert.True(asset != null);
            // The asset itself was never written: its colour and grey flag keep their defaults.
            Assert.True(Color.clear == asset.GetColor("_GrayMulColor"));
            Assert.Equal(0f, asset.GetFloat("_IsGray"));
        }

        [Fact]
        public void GraphicColorSetterResetsTargetsBeforeItsFirstUpdateAndSetsOnlyDeclaredProperties()
        {
            var image = Add<Image>("a");
            image.material = new Material(new Shader("Own"));
            var setter = Add<GraphicColorSetter>("setter");
            setter.ColorChangeable = new Material(new Shader("UI/GrayOnly", "_IsGray"));
            setter.Targets = new Graphic[] { image };
            setter.enabled = false;
            // Disabling before any update already puts the target's own material back to the
            // default graphic material.
            Assert.Same(Graphic.defaultGraphicMaterial, image.material);

            setter.enabled = true;
            // A setter with no targets runs in the same frame, and that frame is still expected to
            // complete.
            Add<GraphicColorSetter>("no targets");
            EngineLoop.RunFrame(Dt);
            Assert.Equal(1, image.material.GetInt("_IsGray"));
            // This shader declares only _IsGray, so no colour property is set on the copy.
            Assert.False(image.material.HasProperty("_GrayMulColor"));
        }
    }
}
