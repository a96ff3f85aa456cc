/*
 * Applies a gray tint to a set of UI graphics. While the component is enabled, each Update gives
 * every target one shared instance of ColorChangeable and sets _IsGray to 1 and _GrayMulColor to
 * Color, where the material has those properties. OnDisable runs the same pass; with enabled
 * already false it sets _IsGray to 0 and leaves the color. OnDestroy destroys the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicColorSetter : MonoBehaviour {

	public UnityEngine.Material ColorChangeable;
	public Color Color = Color.white;

	public UnityEngine.UI.Graphic[] Targets;

	private bool bUpdateColor;
	private UnityEngine.Material mColorSetterMaterial;

	void Start()
	{
	}

	void UpdateGraphicColor(UnityEngine.UI.Graphic graphic)
	{
		// A graphic's material is stripped only before the first enabled pass, because
		// bUpdateColor is never set back to false.
		if (!bUpdateColor)
		{
			graphic.material = null;
			return;
		}

		if (graphic.material != mColorSetterMaterial)
		{
			graphic.material = mColorSetterMaterial;
		}

		if (null == graphic.material) return;

		if (graphic.material.HasProperty("_IsGray"))
		{
			graphic.material.SetInt("_IsGray", enabled ? 1: 0);
		}
		
		if (enabled && graphic.material.HasProperty("_GrayMulColor"))
		{
			graphic.material.SetColor("_GrayMulColor", Color);
		}
	}

	void UpdateColor()
	{
		if (null == Targets) return;

		if (enabled && !bUpdateColor)
		{
			bUpdateColor = true;
			if (null == mColorSetterMaterial)
			{
				mColorSetterMaterial = Material.Instantiate(ColorChangeable);
			}
		}

		foreach (var target in Targets)
		{
			UpdateGraphicColor(target);
		}
	}

	void OnDisable()
	{
		UpdateColor();
	}

	void OnDestroy()
	{
		if (null != mColorSetterMaterial)
		{
			Material.DestroyImmediate(mColorSetterMaterial);
		}
	}

	void Update () {
		UpdateColor();
	}
}
