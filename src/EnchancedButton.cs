/*
 * Extends the UI Button with plain C# events for press and release. In an optional toggle mode,
 * each release flips a checked flag and reports the new value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnchancedButton : Button
{
    public event System.Action OnButtonDown;
    public event System.Action OnButtonUp;

	private bool mToggle;
	private bool mToggleChecked;
	public event System.Action<bool> OnToggleButtonStateChanged;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (null == OnButtonDown) return;
        OnButtonDown();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (null != OnButtonUp)
            OnButtonUp();

		// The flip comes after OnButtonUp, so up handlers still see the previous checked state.
		if (mToggle)
		{
			mToggleChecked = !mToggleChecked;
			if (null == OnToggleButtonStateChanged) return;
			OnToggleButtonStateChanged(mToggleChecked);
		}
    }

	public EnchancedButton ToggleButton(bool isToggle)
	{
		mToggle = isToggle;
		return this;
	}

	public void SetToggleButtonChecked(bool isChecked)
	{
		// Ignored unless toggle mode is on. When it is on, the event fires even if the value is
		// unchanged.
		if (mToggle)
		{
			mToggleChecked = isChecked;
			if (null == OnToggleButtonStateChanged) return;
			OnToggleButtonStateChanged(mToggleChecked);
		}
	}

    public void RemoveAllListener()
    {
        OnButtonDown = null;
        OnButtonUp = null;
		OnToggleButtonStateChanged = null;
    }

}
