/*
 * Error dialog that keeps its LoginManager from Setup; OK asks it to create a new user and hides.
 */
using UnityEngine;

public partial class menu_AccountError3 : MonoBehaviour
{
    public void Setup(LoginManager parent)
    {
        m_Parent = parent;
        gameObject.SetActive(true);
    }

    public void ButtonOk()
    {
        m_Parent.CreateNewUser();
        gameObject.SetActive(false);
    }
}
