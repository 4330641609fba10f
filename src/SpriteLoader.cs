/// <summary>
/// An Image whose sprite is loaded by name (the loading is SpriteSwapper's).
/// </summary>
public class SpriteLoader : SpriteSwapper
{
}
