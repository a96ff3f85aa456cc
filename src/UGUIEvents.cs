/*
 * Returns the pointer or drag forwarder on a GameObject, adding one only if it is missing, so
 * delegates assigned earlier are kept. Extra is overwritten on every call, and a call without it
 * sets it to null.
 */
using UnityEngine;

public static class UGUIEvents
{
    public static UGUIEventPointer GetPointer(GameObject go, object extra = null)
    {
        UGUIEventPointer pointer = go.GetComponent<UGUIEventPointer>();
        if (null == pointer)
        {
            pointer = go.AddComponent<UGUIEventPointer>();
        }
        pointer.Extra = extra;
        return pointer;
    }
    public static UGUIEventDrag GetDrag(GameObject go, object extra = null)
    {
        UGUIEventDrag drag = go.GetComponent<UGUIEventDrag>();
        if (null == drag)
        {
            drag = go.AddComponent<UGUIEventDrag>();
        }
        drag.Extra = extra;
        return drag;
    }
}
