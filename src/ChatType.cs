/// <summary>
/// Enum values count up from zero, so reordering the members renumbers them.
/// </summary>
public enum ChatType
{
	messageOther = 0,
	messageOwn,
	joinRequested,
	userRankChanged,
	guildGift,
	userDonated,
	userKicked,
	heroSummoned,
	raidBoostPotion,
	titanLevelUp,
	titanChanged,
	devMessage,
	towerTeamShare,
}
