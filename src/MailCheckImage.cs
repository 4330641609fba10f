/*
 * Shows the notification image only while the latest mail update is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MailCheckImage : MonoBehaviour
{
	private void OnEnable()
	{
		// Unsubscribing in OnDisable keeps disabled objects from receiving updates.
		MailManager.onMailUpdated += this.MailUpdated;
	}

	private void OnDisable()
	{
		MailManager.onMailUpdated -= this.MailUpdated;
	}

	private void MailUpdated(List<Mail> updatedMail)
	{
		this.imgNotification.gameObject.SetActive(updatedMail.Count > 0);
	}
}
