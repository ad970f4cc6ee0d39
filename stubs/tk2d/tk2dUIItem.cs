// Stands in for 2D Toolkit's tk2dUIItem (a button), with the game's local `isMove` flag.
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	// Set by the store scene to tell its scrollable area or pager that the drag is theirs (the
	// game's own addition to the library); they clear it when the finger lets go.
	public bool isMove;
}
