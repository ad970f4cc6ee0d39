// Stands in for 2D Toolkit's tk2dUIItem (a button), with the game's local `isMove` flag.
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	// On a click, SendMessageOnClickMethodName is sent to sendMessageTarget with this item as its argument.
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	// Set by the store scene to tell its scrollable area or pager that the drag is theirs (the
	// game's own addition to the library); they clear it when the finger lets go.
	public bool isMove;

	// A press and release on the button: hands the click on to the target.
	public void Click()
	{
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
	}
}
