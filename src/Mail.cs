using System;
using UnityEngine;

/// <summary>
/// A piece of mail. The assets are templates; Create makes the instances that Player receives, saves
/// as text under "Mail.{i}", and consumes to grant their reward.
/// </summary>
public class Mail : ScriptableObject
{
	const char Separator = '|';

	[SerializeField]
	MailContent content = new MailContent();

	public MailContent Content
	{
		get { return content; }
	}

	/// <summary>
	/// The new instance carries this template's content as it is now, so a character set on the
	/// template just before goes with it.
	/// </summary>
	public Mail Create()
	{
		Mail mail = ScriptableObject.CreateInstance<Mail>();
		mail.name = name;
		mail.content = new MailContent()
		{
			Reward = content.Reward,
			Title = content.Title,
			Body = content.Body,
			obralio = content.obralio,
		};
		return mail;
	}

	/// <summary>
	/// The reward, the character's id and the letter's terms, each field escaped, so LoadSerialized
	/// reads back the same content.
	/// </summary>
	public string GetSerialized()
	{
		return string.Join(Separator.ToString(), new string[]
		{
			content.Reward.Currency.ToString(),
			content.Reward.Count.ToString(),
			Uri.EscapeDataString(content.obralio != null ? content.obralio.CharacterId : string.Empty),
			Uri.EscapeDataString(content.Title ?? string.Empty),
			Uri.EscapeDataString(content.Body ?? string.Empty),
		});
	}

	/// <summary>
	/// Returns false, leaving the content as it was, for data that does not parse. A character id
	/// that the shopdex no longer holds loads as no character.
	/// </summary>
	public bool LoadSerialized(string data)
	{
		string[] fields = data.Split(Separator);
		Currencies currency;
		int count;
		if (fields.Length != 5 || !Enum.TryParse(fields[0], out currency) || !int.TryParse(fields[1], out count))
		{
			return false;
		}

		string characterId = Uri.UnescapeDataString(fields[2]);
		content = new MailContent()
		{
			Reward = new EconomyAmount(currency, count),
			obralio = characterId.Length > 0 ? Shopdex.Main.GetCharacter(characterId) : null,
			Title = Uri.UnescapeDataString(fields[3]),
			Body = Uri.UnescapeDataString(fields[4]),
		};
		return true;
	}

	public override string ToString()
	{
		return string.Format("{0} ({1})", content.Title, content.Reward);
	}
}
