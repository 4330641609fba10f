using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

// The player's mailbox: the letters of mail.getMail and of mail.getMailEx (in the player's language),
// kept until the next check. onMailUpdated hands the unread letters to whoever shows a badge for them.
public static class MailManager
{
	public static event Action<List<Mail>> onMailUpdated;

	private static List<Mail> s_Mail;

	/// <summary>
	/// Asks the server for the mailbox again (both kinds of letter) and replaces what is kept.
	/// onComplete runs once both replies are in, whether or not they carried mail.
	/// </summary>
	public static void CheckForMail(Action onComplete)
	{
		// A saved I2 language choice wins over the device language, as for the news.
		string language = PlayerPrefs.GetString("I2 Language", string.Empty);
		if (string.IsNullOrEmpty(language))
		{
			language = Application.systemLanguage.ToString();
		}

		ServerManager.Instance.SendMSG_GetMail((ServerObj_Response resp) =>
		{
			List<Mail> mail = new List<Mail>();
			AddMail(mail, resp, false);

			ServerManager.Instance.SendMSG_getMailEx(language, (ServerObj_Response respEx) =>
			{
				AddMail(mail, respEx, true);
				s_Mail = mail;
				MailUpdated();

				if (onComplete != null)
					onComplete();
			});
		});
	}

	private static void AddMail(List<Mail> mail, ServerObj_Response resp, bool isMailEx)
	{
		if (resp == null || resp.mail == null)
			return;

		for (int i = 0; i < resp.mail.Length; i++)
		{
			if (resp.mail[i] == null)
				continue;
			resp.mail[i].isMailEx = isMailEx;
			mail.Add(resp.mail[i]);
		}
	}

	/// <summary>
	/// The letters kept from the last check; null until a check has come back.
	/// </summary>
	public static List<Mail> GetMail()
	{
		return s_Mail;
	}

	public static bool IsNewMailFound()
	{
		return GetUnreadMail().Count > 0;
	}

	/// <summary>
	/// Records locally that the letter was read at readTS (the server is told by the caller).
	/// </summary>
	public static void MarkMailRead(int userMailID, long readTS)
	{
		if (s_Mail == null)
			return;

		for (int i = 0; i < s_Mail.Count; i++)
		{
			if (s_Mail[i].userMailID == userMailID)
			{
				s_Mail[i].readTS = readTS;
				break;
			}
		}
		MailUpdated();
	}

	private static List<Mail> GetUnreadMail()
	{
		List<Mail> unread = new List<Mail>();
		if (s_Mail != null)
		{
			for (int i = 0; i < s_Mail.Count; i++)
			{
				if (s_Mail[i].readTS <= 0)
					unread.Add(s_Mail[i]);
			}
		}
		return unread;
	}

	private static void MailUpdated()
	{
		if (onMailUpdated != null)
			onMailUpdated(GetUnreadMail());
	}
}
