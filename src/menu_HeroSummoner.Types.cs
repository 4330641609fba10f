// The summoner's states, and its event when heroes have been summoned.
public partial class menu_HeroSummoner
{
	public enum MenuState
	{
		default_NoKeySelected,
		default_KeySelected,
		outOfKeysOpen,
		summon_Waiting
	}

	public delegate void heroesSummoned(Character unit, string summonKeyID);
}
