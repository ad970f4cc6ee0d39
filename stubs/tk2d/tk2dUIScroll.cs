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

	// A drag moves the content with the finger while this area's tk2dUIItem has isMove set (the
	// game sets it once it knows the drag is vertical); letting go ends the drag.
	void Update()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if (Input.GetMouseButtonDown(0))
		{
			pressMouse = Input.mousePosition;
			pressY = contentContainer != null ? contentContainer.transform.localPosition.y : 0f;
		}
		if (item == null || !item.isMove)
			return;
		if (Input.GetMouseButtonUp(0))
		{
			item.isMove = false;
			return;
		}
		if (contentContainer == null || !Input.GetMouseButton(0))
			return;
		BoxCollider box = GetComponent<BoxCollider>();
		float visible = box != null ? box.size.y : 0f;
		Camera cam = Camera.main;
		float moved = cam != null ? cam.ScreenToWorldPoint(Input.mousePosition).y - cam.ScreenToWorldPoint(pressMouse).y : 0f;
		float y = pressY + moved;
		y = Mathf.Clamp(y, 0f, Mathf.Max(0f, ContentLength - visible));
		Vector3 p = contentContainer.transform.localPosition;
		contentContainer.transform.localPosition = new Vector3(p.x, y, p.z);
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
