// Stand-in for IconManager, the editor helper that sets the scene-view icon of a GameObject. There is
// no editor here: it keeps each object's icon for the host to read back and logs each change.
using System.Collections.Generic;
using UnityEngine;

public static class IconManager
{
    public enum LabelIcon { None, Gray, Blue, Teal, Green, Yellow, Orange, Red, Purple }

    public enum Icon
    {
        None,
        CircleGray, CircleBlue, CircleTeal, CircleGreen, CircleYellow, CircleOrange, CircleRed, CirclePurple,
        DiamondGray, DiamondBlue, DiamondTeal, DiamondGreen, DiamondYellow, DiamondOrange, DiamondRed, DiamondPurple
    }

    static readonly Dictionary<GameObject, object> s_Icons = new Dictionary<GameObject, object>();

    static IconManager() { EngineLoop.Resetting += () => s_Icons.Clear(); }

    public static void SetIcon(GameObject gObj, LabelIcon icon) { Set(gObj, icon); }
    public static void SetIcon(GameObject gObj, Icon icon) { Set(gObj, icon); }
    public static void SetIcon(GameObject gObj, Texture2D texture) { Set(gObj, texture); }

    public static void RemoveIcon(GameObject gObj)
    {
        s_Icons.Remove(gObj);
        Debug.Log("IconManager: removed the icon of " + gObj.name);
    }

    /// <summary>Host side: the LabelIcon, Icon or Texture2D last set on the object, null when it has none.</summary>
    public static object GetIcon(GameObject gObj)
    {
        object icon;
        return s_Icons.TryGetValue(gObj, out icon) ? icon : null;
    }

    static void Set(GameObject gObj, object icon)
    {
        s_Icons[gObj] = icon;
        Debug.Log("IconManager: " + gObj.name + " icon set to " + icon);
    }
}
