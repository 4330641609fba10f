using UnityEngine.UI;

// The unread-mail badge's image.
public partial class MailCheckImage
{
	public Image imgNotification;
}
