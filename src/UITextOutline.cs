/*
 * Grows every triangle of a UI graphic's mesh outward by m_size on each axis and stretches its
 * texture coordinates to match. Each vertex also stores the triangle's original UV bounds in
 * tangent and the absolute size of its UV shift in uv1. Update marks the vertices dirty whenever
 * the transform has changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITextOutline : BaseMeshEffect
{
	[Range(0, 3)]
	public float m_size = 1.5f;

	static readonly List<UIVertex> s_tempVertices = new List<UIVertex>();

	private void Update()
	{
		if (transform.hasChanged)
		{
			graphic.SetVerticesDirty();
		}
	}

	public override void ModifyMesh(VertexHelper _vh)
	{
		_vh.GetUIVertexStream(s_tempVertices);

		// Works through consecutive triples of the vertex stream, one triangle each. A trailing
		// partial triple is left unchanged.
		for (int i = 0; i <= s_tempVertices.Count - 3; i += 3)
		{
			UIVertex v1 = s_tempVertices[i];
			UIVertex v2 = s_tempVertices[i + 1];
			UIVertex v3 = s_tempVertices[i + 2];

			Vector2 p0 = new Vector2(v1.position.x, v1.position.y);
			Vector2 p1 = new Vector2(v2.position.x, v2.position.y);
			Vector2 p2 = new Vector2(v3.position.x, v3.position.y);

			Vector2 v01 = (p1 - p0).normalized;
			Vector2 v12 = (p2 - p1).normalized;

			Vector2 uv01;
			Vector2 uv12;
			Vector2 edge01;
			Vector2 edge12;

			// Picks the edge that runs more horizontally. edge01 and uv01 then describe the x
			// direction and edge12 and uv12 the y direction, so the UV change per position unit
			// can be found for each axis.
			if (Mathf.Abs(Vector2.Dot(v01, Vector2.right)) > Mathf.Abs(Vector2.Dot(v12, Vector2.right)))
			{
				edge01 = (p1 - p0);
				edge12 = (p2 - p1);
				uv01 = (v2.uv0 - v1.uv0);
				uv12 = (v3.uv0 - v2.uv0);
			}
			else
			{
				edge01 = (p2 - p1);
				edge12 = (p1 - p0);
				uv01 = (v3.uv0 - v2.uv0);
				uv12 = (v2.uv0 - v1.uv0);
			}

			Vector2 uvMin = Min(v1.uv0, v2.uv0, v3.uv0);
			Vector2 uvMax = Max(v1.uv0, v2.uv0, v3.uv0);

			float pMinX = Min(v1.position.x, v2.position.x, v3.position.x);
			float pMinY = Min(v1.position.y, v2.position.y, v3.position.y);

			float pMaxX = Max(v1.position.x, v2.position.x, v3.position.x);
			float pMaxY = Max(v1.position.y, v2.position.y, v3.position.y);

			Vector2 pMin = new Vector2(pMinX, pMinY);
			Vector2 pMax = new Vector2(pMaxX, pMaxY);

			Vector4 tangent = new Vector4(uvMin.x, uvMin.y, uvMax.x, uvMax.y);

			Vector2 center = (pMin + pMax) * 0.5f;

			float A = edge01.magnitude;
			float B = edge12.magnitude;

			for (int j = 0; j < 3; j++)
			{
				UIVertex v = s_tempVertices[i + j];

				Vector2 pos = new Vector2(v.position.x, v.position.y);
				Vector2 original = pos;

				// Each vertex moves m_size away from the triangle's bounding-box center on x and
				// on y. Example: with m_size 1.5, the lower-left vertex shifts by (-1.5, -1.5).
				float a = v.position.x > center.x ? m_size : -m_size;
				float b = v.position.y > center.y ? m_size : -m_size;

				float a0 = Vector2.Dot(edge01, Vector2.right) > 0 ? 1 : -1;
				float b0 = Vector2.Dot(edge12, Vector2.up) > 0 ? 1 : -1;

				pos.x += a;
				pos.y += b;
				v.position = new Vector3(pos.x, pos.y, 0f);

				Vector2 origUV = v.uv0;

				// The UV moves by each edge's UV-per-unit ratio times the position shift. a0 and
				// b0 flip the sign when that edge runs left or down, so the UV moves in the same
				// direction as the vertex.
				v.uv0 += (uv01 / A) * a * a0;
				v.uv0 += (uv12 / B) * b * b0;
				v.tangent = tangent;
				v.uv1 = v.uv0 - origUV;
				v.uv1.x = Mathf.Abs(v.uv1.x);
				v.uv1.y = Mathf.Abs(v.uv1.y);

				s_tempVertices[i + j] = v;
			}
		}

		_vh.Clear();
		_vh.AddUIVertexTriangleStream(s_tempVertices);
	}

	static float Min(float _a, float _b, float _c)
	{
		return Mathf.Min(_a, Mathf.Min(_b, _c));
	}

	static float Max(float _a, float _b, float _c)
	{
		return Mathf.Max(_a, Mathf.Max(_b, _c));
	}

	static Vector2 Min(Vector2 _a, Vector2 _b, Vector2 _c)
	{
		return new Vector2(Min(_a.x, _b.x, _c.x), Min(_a.y, _b.y, _c.y));
	}

	static Vector2 Max(Vector2 _a, Vector2 _b, Vector2 _c)
	{
		return new Vector2(Max(_a.x, _b.x, _c.x), Max(_a.y, _b.y, _c.y));
	}
}
