/// <summary>
/// An Image whose sprite is set by name (the loading is SpriteSwapper's).
/// </summary>
public class AutoSpriteControllerBase : SpriteSwapper
{
}
