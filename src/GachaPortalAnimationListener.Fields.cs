// The gacha portal menu whose prize items the portal's animation events update.
public partial class GachaPortalAnimationListener
{
	public menu_GachaPortal m_PortalMenu;
}
