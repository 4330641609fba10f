/// <summary>
/// A menu whose Setup only hides the small loading indicator.
/// </summary>
public class menu_Challenge : GameMenu
{
    public void Setup()
    {
        Singleton<LoadingManager>.Instance.HideSmallLoad();
    }
}
