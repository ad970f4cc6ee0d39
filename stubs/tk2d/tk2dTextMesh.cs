// Stands in for 2D Toolkit's tk2dTextMesh: keeps the text to show; nothing is drawn.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	string _text = "";

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}
}
