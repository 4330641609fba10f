// The fields of menu_AccountError3: the login that asked, which makes the new user.
public partial class menu_AccountError3
{
	private LoginManager m_Parent;
}
