using UnityEngine;

/// <summary>Extensions to make working with the Icon Manager more convenient.</summary>
public static class IconManagerExtension {

	/// <summary>A shortcut for IconManager.SetIcon</summary>
	public static void SetIcon ( this GameObject gObj, IconManager.LabelIcon icon ) {
		// None removes the icon through RemoveIcon instead of being passed on to
		// IconManager.SetIcon.
		if (icon == IconManager.LabelIcon.None) IconManager.RemoveIcon(gObj);
		else IconManager.SetIcon(gObj, icon);
	}

	/// <summary>A shortcut for IconManager.SetIcon</summary>
	public static void SetIcon ( this GameObject gObj, IconManager.Icon icon ) {
		// Same rule as the LabelIcon overload: None removes any icon.
		if (icon == IconManager.Icon.None) IconManager.RemoveIcon(gObj);
		else IconManager.SetIcon(gObj, icon);
	}

	/// <summary>A shortcut for IconManager.SetIcon</summary>
	public static void SetIcon ( this GameObject gObj, Texture2D texture ) {
		IconManager.SetIcon(gObj, texture);
	}

	/// <summary>A shortcut for IconManager.RemoveIcon</summary>
	public static void RemoveIcon ( this GameObject gObj ) {
		IconManager.RemoveIcon(gObj);
	}

}
