// Stand-in for NGUI's UILabel: a label with its text. Nothing is drawn.
using UnityEngine;

public class UILabel : Component
{
	public string text = string.Empty;
}
