/// <summary>
/// The hero portrait on the feature shop purchase confirmation (a SimpleCharacterPortrait).
/// </summary>
public class CharacterPortraitDisplay : SimpleCharacterPortrait
{
}
