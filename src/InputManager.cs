using UnityEngine;

// Hands the mouse (or first touch, as the engine maps it) to listeners: onMouseDown on the frame the
// button goes down, onMouseDrag on the following frames while it is held.
public class InputManager : MonoBehaviour
{
	public delegate void MouseEvent(Vector3 mousePosition);

	public static event MouseEvent onMouseDown;
	public static event MouseEvent onMouseDrag;

	void Awake()
	{
		// A new start object means a new world: listeners of the old one are gone.
		onMouseDown = null;
		onMouseDrag = null;
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (onMouseDown != null)
				onMouseDown(Input.mousePosition);
		}
		else if (Input.GetMouseButton(0))
		{
			if (onMouseDrag != null)
				onMouseDrag(Input.mousePosition);
		}
	}
}
