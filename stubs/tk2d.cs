// Stand-in for 2D Toolkit's sprite classes: a sprite keeps its colour and the name of the sprite
// that it shows (empty: nothing shown). Nothing is drawn.
using UnityEngine;

public class tk2dSprite : Component
{
	public Color color = Color.white;

	public string spriteName { get; private set; } = string.Empty;

	public void SetSprite(string name)
	{
		spriteName = name;
	}
}

public class tk2dSpriteCollectionData : Component
{
}
