/// <summary>
/// Names the list item assets as compile-time constants, which callers can reference instead of
/// repeating the literal strings.
/// </summary>
public class ListItemAssetNames
{
    public const string GENERIC_ITEM = "listItem_GenericItem";

    public const string HERO_PIECE = "listItem_HeroPiece";

    public const string HORIZONTAL_REWARD = "listItem_HorizontalReward";

    public const string NOTE_ITEM = "listItem_NoteItem";

    public const string SPECIAL_OFFER_ITEM = "listitem_SpecialOfferItem";

    public const string PLAYER_AVATAR = "PlayerAvatar";
}
