/*
 * Forwards EventSystem drag messages to assignable delegates, skipping any that are null. Each
 * call passes this component along, so one shared handler can tell sources apart and read Extra.
 * OnDrop fires on the object under the pointer where a drag ends, not on the object being dragged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
public class UGUIEventDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IDropHandler, IEndDragHandler
{
    public object Extra;
    public Action<PointerEventData, UGUIEventDrag> onBeginDrag;
    public Action<PointerEventData, UGUIEventDrag> onDrag;
    public Action<PointerEventData, UGUIEventDrag> onEndDrag;
    public Action<PointerEventData, UGUIEventDrag> onDrop;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (null == onBeginDrag)
            return;
        onBeginDrag(eventData, this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (null == onDrag)
            return;
        onDrag(eventData, this);
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (null == onDrop)
            return;
        onDrop(eventData, this);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (null == onEndDrag)
            return;
        onEndDrag(eventData, this);
    }
}
