// Stand-in for the Facebook Unity SDK (FBResult, FacebookDelegate, InitDelegate, HideUnityDelegate):
// the answer handed to every SDK callback, and the callback types.
using UnityEngine;

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	private readonly string m_text;
	private readonly string m_error;

	public FBResult(string text, string error = null)
	{
		m_text = text;
		m_error = error;
	}

	public string Text
	{
		get { return m_text; }
	}

	public string Error
	{
		get { return m_error; }
	}

	/// <summary>
	/// Only a picture download fills this; no download is made here, so it is always null.
	/// </summary>
	public Texture2D Texture
	{
		get { return null; }
	}
}
