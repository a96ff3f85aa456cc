using UnityEngine;
using UnityEngine.EventSystems;

public class DragableObject : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {
	
	public void OnDrag (PointerEventData eventData)
	{
		// Only y follows the pointer: Input.mousePosition taken into the parent's space (on an
		// overlay canvas a screen point is a world point); x and z keep their local values.
		Vector3 localPosition = transform.localPosition;
		localPosition.y = transform.parent.InverseTransformPoint(Input.mousePosition).y;
		transform.localPosition = localPosition;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Shrinks to 95% while pressed; release restores full scale.
		transform.localScale = new Vector3(0.95f,0.95f, 0.95f);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		transform.localScale = Vector3.one;
	}
}
