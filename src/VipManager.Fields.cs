// The VIP data of the signed-in player, as last sent by the server.
public partial class VipManager
{
	public VipData VipData { get; private set; }
}
