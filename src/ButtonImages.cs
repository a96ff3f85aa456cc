/*
 * Only stores inspector-assigned textures for enabled, disabled and halo button states.
 */
using UnityEngine;

public class ButtonImages : MonoBehaviour
{
    public Texture2D[] EnableSources;
	public Texture2D[] DisableSources;
	public Texture2D[] HaloSources;
}
