using UnityEngine.UI;

/// <summary>
/// The game's button component placed on its list item prefabs.
/// </summary>
public class UIButton : Button
{
}
