// Stands in for 2D Toolkit's scrolling UI: tk2dUIScrollableArea and tk2dUIScrollbar.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	// Length of the scrolled content in world units (the visible length is the BoxCollider's).
	public float ContentLength;
	// The object that scrolls: a drag moves it up or down within the content length.
	public GameObject contentContainer;

	Vector3 pressMouse;
	float pressY;
	bool dragging;

	// A drag moves the content with the finger. With a tk2dUIItem on this area (the store's) it does so
	// while the item has isMove set (the game sets it once it knows the drag is vertical); without one,
	// when the press falls in the visible part: the BoxCollider's size, from this area's origin down.
	// Letting go ends the drag.
	void Update()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		BoxCollider box = GetComponent<BoxCollider>();
		Camera cam = Camera.main;
		if (Input.GetMouseButtonDown(0))
		{
			pressMouse = Input.mousePosition;
			pressY = contentContainer != null ? contentContainer.transform.localPosition.y : 0f;
			Vector3 p = transform.InverseTransformPoint(cam.ScreenToWorldPoint(pressMouse));
			dragging = item == null && Mathf.Abs(p.x) <= box.size.x / 2f && p.y <= 0f && p.y >= -box.size.y;
		}
		if (item != null ? !item.isMove : !dragging)
			return;
		if (Input.GetMouseButtonUp(0))
		{
			if (item != null) item.isMove = false;
			dragging = false;
			return;
		}
		if (contentContainer == null || !Input.GetMouseButton(0))
			return;
		float moved = cam.ScreenToWorldPoint(Input.mousePosition).y - cam.ScreenToWorldPoint(pressMouse).y;
		float y = Mathf.Clamp(pressY + moved, 0f, Mathf.Max(0f, ContentLength - box.size.y));
		Vector3 pos = contentContainer.transform.localPosition;
		contentContainer.transform.localPosition = new Vector3(pos.x, y, pos.z);
	}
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
