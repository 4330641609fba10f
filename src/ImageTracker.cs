/// <summary>
/// An Image (myImg) whose sprite is loaded by name and whose fill the owner drives (the loading
/// is SpriteSwapper's).
/// </summary>
public class ImageTracker : SpriteSwapper
{
}
