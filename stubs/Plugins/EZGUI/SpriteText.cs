// Stand-in for the EZ GUI toolkit: SpriteText, a text label that keeps its text, colour and size and draws nothing.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A text label. Text is kept as given; "[#RRGGBB]"-style colour tags are part of it and left out of
/// PlainText. Sizes are measured as if each character were characterSize wide (there is no font).
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
	static readonly Regex s_colourTag = new Regex(@"\[#[0-9A-Fa-f]*\]");

	public string text = string.Empty;
	public Color color = Color.white;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public float maxHeight;
	public bool multiline = true;
	public Vector3 offset;

	bool m_hidden;

	public string Text
	{
		get { return text; }
		set { SetText(value); }
	}

	/// <summary>The text without its colour tags.</summary>
	public string PlainText { get { return s_colourTag.Replace(text ?? string.Empty, string.Empty); } }

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public float CharacterSpacing
	{
		get { return characterSpacing; }
		set { characterSpacing = value; }
	}

	public Vector3 TopLeft { get { return offset; } }

	public Vector3 BottomRight
	{
		get { return offset + new Vector3(GetWidth(LongestLine()), -GetDisplayLineCount() * characterSize * lineSpacing, 0f); }
	}

	public void SetText(string newText) { text = newText ?? string.Empty; }

	/// <summary>Sets the text; convert (the game's "{key}" texts) is the game's matter: the text is kept as given.</summary>
	public void SetText(string newText, bool convert) { SetText(newText); }

	public void SetText(string newText, Dictionary<string, string> tokens) { SetText(newText, tokens, true); }

	/// <summary>Sets the text with one token replaced by a value.</summary>
	public void SetText(string newText, string token, string value) { SetText(newText, token, value, true); }

	public void SetText(string newText, string token, string value, bool convert)
	{
		SetText(newText, new Dictionary<string, string> { { token, value } }, convert);
	}

	/// <summary>Sets the text with each token replaced by its value.</summary>
	public void SetText(string newText, Dictionary<string, string> tokens, bool convert)
	{
		string s = newText ?? string.Empty;
		if (tokens != null)
			foreach (KeyValuePair<string, string> t in tokens)
				if (!string.IsNullOrEmpty(t.Key))
					s = s.Replace(t.Key, t.Value ?? string.Empty);
		SetText(s);
	}

	public void ResetText() { SetText(text); }

	public void ResetText(string newText) { SetText(newText); }

	public void SetColor(Color c) { color = c; }

	public void SetCharacterSize(float size) { characterSize = size; }

	public void SetLineSpacing(float spacing) { lineSpacing = spacing; }

	public void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }

	public int GetLength() { return PlainText.Length; }

	public float GetWidth(string s) { return (s ?? string.Empty).Length * characterSize * characterSpacing; }

	public int GetDisplayLineCount() { return PlainText.Split('\n').Length; }

	/// <summary>Index in PlainText of a position in the text as shown (which is PlainText itself).</summary>
	public int DisplayIndexToPlainIndex(int index) { return Mathf.Clamp(index, 0, PlainText.Length); }

	/// <summary>The index in the text shown nearest to a world point: the line under it, then the column across it.</summary>
	public int GetNearestInsertionPoint(Vector3 point)
	{
		Vector3 local = point - (transform.position + offset);
		string[] lines = PlainText.Split('\n');
		int line = Mathf.Clamp(Mathf.RoundToInt(-local.y / (characterSize * lineSpacing)), 0, lines.Length - 1);
		int index = 0;
		for (int i = 0; i < line; i++)
			index += lines[i].Length + 1;
		return index + Mathf.Clamp(Mathf.RoundToInt(local.x / (characterSize * characterSpacing)), 0, lines[line].Length);
	}

	public Vector3 GetInsertionPointPos(int index)
	{
		string before = PlainText.Substring(0, Mathf.Clamp(index, 0, PlainText.Length));
		int line = before.Split('\n').Length - 1;
		int column = before.Length - before.LastIndexOf('\n') - 1;
		return transform.position + offset + new Vector3(column * characterSize * characterSpacing, -line * characterSize * lineSpacing, 0f);
	}

	string LongestLine()
	{
		string longest = string.Empty;
		foreach (string line in PlainText.Split('\n'))
			if (line.Length > longest.Length)
				longest = line;
		return longest;
	}
}
