/*
 * Draws a projected shadow around a target. An orthographic shadow camera copies the main camera's
 * settings, renders into a temporary render texture, and that texture is put on a mesh renderer's
 * material. Each frame the camera follows the lookAt target along the main light's direction, but
 * only when the target has moved, and passes the shadow matrix and light color to the material.
 * The texture is taken in Start or OnEnable and given back in OnDisable or OnDestroy.
 */
using UnityEngine;
public class ShadowContainer: MonoBehaviour
{
	public readonly static string shadowGeneratorPath = "scenecommon/prefab/ShadowContainer";

	/// <summary>
	/// Minimum absolute y of the light direction. For example, a direction of (0.8,-0.6,0) becomes
	/// (0.8,-0.75,0) and renormalizes to about (0.73,-0.68,0).
	/// </summary>
	const float shadowThreshold = 0.75f;
	[HideInInspector]
	public Camera shadowCamera;
	[HideInInspector]
	public Transform lookAt;
	[HideInInspector]
	public RenderTexture textureOrginal;
	[HideInInspector]
	public MeshRenderer renderer;
	[HideInInspector]
	public Light mainLight;
	private Vector3 lastLookAtPosition;
	bool bOpenShadow = true;

	public void SwitchShadow(bool bOpen)
	{
		bOpenShadow = bOpen;
		if (shadowCamera != null)
			shadowCamera.gameObject.SetActive(bOpen);
		if (renderer != null)
			renderer.gameObject.SetActive(bOpen);
	}
	public void SetLookAt(Transform lookat)
	{
		if (lookat != null)
		{
			lookAt = lookat;
			// Offsetting the stored position guarantees that the next Update sees a change and
			// repositions the shadow.
			lastLookAtPosition = lookat.position + Vector3.one;

		}
	}
	/// <summary>
	/// OnEnable runs before Start, so this second CopyCamera reuses the texture and reapplies the
	/// camera and renderer setup.
	/// </summary>
	private void Start()
	{
		CopyCamera();
	}

	private void OnEnable()
	{
		// Clear gave the texture back on disable, so a re-enabled shadow takes one again.
		CopyCamera();
	}

	private void Update()
	{
		UpdateCamera();
	}

	private void CopyCamera()
	{
		if (textureOrginal == null)
		{
			// Three quarters of the screen, with width capped at 1280 and height scaled to match;
			// e.g. 1920x1080 gives 1440x810, which is capped to 1280x720.
			int w = Screen.width * 3 / 4;
			int h = Screen.height * 3 / 4;
			if (w > 1280)
			{
				w = 1280;
				h = 1280 * Screen.height / Screen.width;
			}
			// Falls back from R8 to ARGBHalf to ARGB32, depending on what the device supports.
			RenderTextureFormat fmt = RenderTextureFormat.R8;
			if (!SystemInfo.SupportsRenderTextureFormat(fmt))
			{
				fmt = RenderTextureFormat.ARGBHalf;
				if (!SystemInfo.SupportsRenderTextureFormat(fmt))
                {
					fmt = RenderTextureFormat.ARGB32;
                }
			}
			// A temporary texture with a 16-bit depth buffer, paired with ReleaseTemporary in
			// Clear.
			textureOrginal = RenderTexture.GetTemporary(w, h, 16, fmt);
			textureOrginal.name = "ShadowOriginal";
		}
		if (renderer != null)
		{
			// sharedMaterial is the shared material, so every renderer using it also receives this
			// texture and, later, the matrix and color.
			renderer.sharedMaterial.mainTexture = textureOrginal;
			renderer.gameObject.transform.localScale = Vector3.one * 16;
		}
		if (shadowCamera != null && Camera.main != null)
		{
			// CopyFrom overwrites the culling mask, clear flags and background, so the shadow
			// camera's own values are saved and restored around it.
			int mask = shadowCamera.cullingMask;
			var flags = shadowCamera.clearFlags;
			var color = shadowCamera.backgroundColor;
			shadowCamera.CopyFrom(Camera.main);
			shadowCamera.cullingMask = mask;
			shadowCamera.clearFlags = flags;
			shadowCamera.backgroundColor = color;

			shadowCamera.allowDynamicResolution = false;
			shadowCamera.allowHDR = false;
			shadowCamera.allowMSAA = false;
			shadowCamera.useOcclusionCulling = false;
			shadowCamera.depth = 10;
			shadowCamera.orthographicSize = 6;

			shadowCamera.targetTexture = textureOrginal;
			shadowCamera.nearClipPlane = -20;
			shadowCamera.farClipPlane = 100f;
			shadowCamera.orthographic = true;
		}
	}

	private void UpdateCamera()
	{
		// If any reference is missing or shadows are switched off, nothing moves and the material
		// keeps its last matrix.
		if (shadowCamera != null && bOpenShadow && lookAt != null && renderer != null && mainLight != null)
		{
			Vector3 pos = lookAt.position;
			if (pos != lastLookAtPosition)
			{
				lastLookAtPosition = pos;

				// The receiver mesh sits just below y=0, under the target's x and z.
				pos.y = -0.1f;
				renderer.gameObject.transform.position = pos;

				Vector3 lightDir = mainLight.transform.forward.normalized;
				if (Mathf.Abs(lightDir.y) < shadowThreshold)
				{
					float sign = Mathf.Sign(lightDir.y);
					lightDir.y = shadowThreshold * sign;
					lightDir = lightDir.normalized;
				}
				// The camera is placed 50 units from the target along the light's forward vector
				// and turned to face the target.
				shadowCamera.transform.position = lookAt.position + lightDir * 50;
				shadowCamera.transform.LookAt(lookAt);

				// Converts the combined view-projection matrix to the platform's GPU convention
				// for rendering into a texture, which the material uses as _ShadowMatrix.
				Matrix4x4 mat = GL.GetGPUProjectionMatrix(shadowCamera.projectionMatrix * shadowCamera.worldToCameraMatrix, true);
				renderer.sharedMaterial.SetMatrix("_ShadowMatrix", mat);
				renderer.sharedMaterial.SetColor("_MainLightColor", mainLight.color);
			}
		}
	}

	private void OnDisable()
	{
		Clear();
	}

	private void OnDestroy()
	{
		Clear();
	}

	/// <summary>
	/// The camera is detached from the texture before the texture is released. Clearing lookAt
	/// means SetLookAt must be called again after a re-enable before the shadow follows anything.
	/// </summary>
	void Clear()
	{
		if (shadowCamera != null)
			shadowCamera.targetTexture = null;
		if (textureOrginal != null)
		{
			RenderTexture.ReleaseTemporary(textureOrginal);
			textureOrginal = null;
		}
		lookAt = null;
	}
}
