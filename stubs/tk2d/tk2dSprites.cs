// Stands in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dClippedSprite, tk2dTiledSprite):
// they keep the chosen sprite name, scale and clip rectangle; nothing is drawn.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	Vector3 _scale = Vector3.one;

	// The name of the sprite last set (null until one is set); the host's screen listing reads it.
	public string CurrentSpriteName { get; private set; }

	public void SetSprite(string spriteName)
	{
		CurrentSpriteName = spriteName;
	}

	// Size multiplier of the sprite; Vector3.zero makes it invisible.
	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	// The visible part's top-right corner as a fraction of the sprite, (1, 1) showing all of it.
	public Vector2 clipTopRight = new Vector2(1f, 1f);
}

public class tk2dTiledSprite : tk2dBaseSprite
{
}
