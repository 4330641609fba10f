public partial class SkillInfoPopup
{
	/// <summary>
	/// The callback shape: an int level count and the Character it concerns.
	/// </summary>
	public delegate void heroSkillLeveled(int levels, Character character);
}
