using System;

/// <summary>
/// What a mail holds: the reward the player gets for it, the letter's title and body terms, and the
/// character it is about, if any.
/// </summary>
[Serializable]
public class MailContent
{
	public EconomyAmount Reward;
	public string Title;
	public string Body;
	// The character a character cap mail is about; null for other mail.
	public Character obralio;

	/// <summary>
	/// A null letter gives empty title and body terms.
	/// </summary>
	public static MailContent Create(EconomyAmount reward, Letter letter)
	{
		return new MailContent()
		{
			Reward = reward,
			Title = letter != null ? letter.Title : string.Empty,
			Body = letter != null ? letter.Body : string.Empty,
		};
	}
}
