// Stands in for 2D Toolkit's scrolling UI: tk2dUIScrollableArea and tk2dUIScrollbar.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	// Length of the scrolled content in world units (the visible length is the BoxCollider's).
	public float ContentLength;
}

public class tk2dUIScrollbar : MonoBehaviour
{
	// A change of Value sends SendMessageOnScrollMethodName to sendMessageTarget with this scrollbar.
	public GameObject sendMessageTarget;
	public string SendMessageOnScrollMethodName = "";

	float _value;

	// Position of the thumb from 0 to 1. Setting a different value (by code or by a finger)
	// tells the target, as the scrollbar does when it moves.
	public float Value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value)
				return;
			_value = v;
			if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
				sendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this);
		}
	}
}
