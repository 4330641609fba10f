/*
 * Shows an account error panel; OK tells the LoginManager given in Setup to create a new user,
 * then hides the panel.
 */
using UnityEngine;

public partial class menu_AccountError3 : MonoBehaviour
{
	public void Setup(LoginManager parent) {
        m_Parent = parent;
        gameObject.SetActive(true);
    }

	public void ButtonOk()
	{
		m_Parent.CreateNewUser();
		gameObject.SetActive(false);
	}
}
