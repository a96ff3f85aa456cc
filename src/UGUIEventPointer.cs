/*
 * Forwards EventSystem click, down and up messages to delegates, passing this component. A single
 * onPress delegate serves both down (true) and up (false), and nothing is called while a delegate
 * is null.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
public class UGUIEventPointer : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public object Extra;
    public Action<PointerEventData, UGUIEventPointer> onClick;
    public Action<PointerEventData, UGUIEventPointer, bool> onPress;
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (null == onClick)
            return;
        onClick(eventData, this);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (null == onPress)
            return;
        onPress(eventData, this, true);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (null == onPress)
            return;
        onPress(eventData, this, false);
    }
}
