using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// The player's mailbox: fetched from the server, kept, and marked read.
public static class MailManager
{
	public delegate void mailUpdated(List<Mail> updatedMail);
	public static event mailUpdated onMailUpdated;

	private static List<Mail> s_Mail;

	// Fetches the mailbox, then calls onDone (also when the fetch failed).
	public static void CheckForMail(Action onDone)
	{
		ServerManager.Instance.SendMSG_GetMail(response =>
		{
			if (response != null && response.success)
			{
				s_Mail = new List<Mail>();
				JToken mail = string.IsNullOrEmpty(response.rawJson) ? null : JObject.Parse(response.rawJson)["mail"];
				if (mail != null && mail.Type == JTokenType.Array)
				{
					s_Mail = mail.ToObject<List<Mail>>();
				}
				if (onMailUpdated != null)
				{
					onMailUpdated(s_Mail);
				}
			}
			if (onDone != null)
			{
				onDone();
			}
		});
	}

	// The mailbox as last fetched; null before the first fetch.
	public static List<Mail> GetMail()
	{
		return s_Mail;
	}

	public static bool IsNewMailFound()
	{
		return s_Mail != null && s_Mail.Exists(m => m.readTS == 0);
	}

	public static void MarkMailRead(int userMailID, long readTimestamp)
	{
		Mail mail = s_Mail == null ? null : s_Mail.Find(m => m.userMailID == userMailID);
		if (mail == null || mail.readTS != 0)
		{
			return;
		}
		mail.readTS = readTimestamp;
		ServerManager.Instance.SendMSG_setMailRead(userMailID, mail.mailID);
		if (onMailUpdated != null)
		{
			onMailUpdated(s_Mail);
		}
	}
}
