using UnityEngine;
using UnityEngine.UI;

// MailCheckImage's fields (the methods are in MailCheckImage.cs).
public partial class MailCheckImage
{
	// The badge shown while there is mail.
	[SerializeField]
	private Image imgNotification;
}
