// Stands in for EZ GUI's SpriteText: a text drawn with a bitmap font. Nothing is drawn here; it
// keeps its text, which the start (host/) shows, its colour, which the game reads back, and its
// character spacing. A new size or font is taken and changes nothing.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string Text { get; set; } = "";
	public Color Color { get; set; } = Color.white;
	public float CharacterSpacing { get; set; } = 1f;

	public void SetColor(Color c)
	{
		Color = c;
	}

	public void SetFont(TextAsset newFont, Material fontMaterial)
	{
	}

	public void SetCharacterSize(float size)
	{
	}
}
