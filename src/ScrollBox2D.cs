/// <summary>
/// A ScrollBox2 set up in the scene for two-way scrolling (grid layout).
/// </summary>
public class ScrollBox2D : ScrollBox2
{
}
