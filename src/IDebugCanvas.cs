// The on-screen debug panel.
public interface IDebugCanvas
{
}
