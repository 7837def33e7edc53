using UnityEngine;

/// <summary>
/// A letter that comes with mail, such as a quest's completion letter: the I2 terms of its title
/// and body.
/// </summary>
public class Letter : ScriptableObject
{
	[SerializeField]
	string title;

	[SerializeField]
	string body;

	public string Title
	{
		get { return title; }
	}

	public string Body
	{
		get { return body; }
	}
}
