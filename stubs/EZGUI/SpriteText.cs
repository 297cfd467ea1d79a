// Stands in for EZ GUI's SpriteText: a text drawn with a bitmap font. Nothing is drawn here; it
// keeps its text, colour, character spacing, character size and font for the start (host/) to show.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string Text { get; set; } = "";
	public Color Color { get; set; } = Color.white;
	public float CharacterSpacing { get; set; } = 1f;
	public float CharacterSize { get; private set; } = 1f;
	public TextAsset Font { get; private set; }
	public Material FontMaterial { get; private set; }

	public void SetColor(Color c)
	{
		Color = c;
	}

	public void SetFont(TextAsset newFont, Material fontMaterial)
	{
		Font = newFont;
		FontMaterial = fontMaterial;
	}

	public void SetCharacterSize(float size)
	{
		CharacterSize = size;
	}
}
