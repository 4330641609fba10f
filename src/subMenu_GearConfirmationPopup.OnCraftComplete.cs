public partial class subMenu_GearConfirmationPopup
{
	/// <summary>
	/// Called with the gear upgrade before and after a completed craft.
	/// </summary>
	public delegate void OnCraftComplete(GSGearUpgrade previousUpgrade, GSGearUpgrade currentUpgrade);
}
