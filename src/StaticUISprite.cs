/// <summary>
/// A fixed UI picture whose sprite is loaded by name (the loading is SpriteSwapper's).
/// </summary>
public class StaticUISprite : SpriteSwapper
{
}
