// A camera shake played once, after its delay, with its strength and duration.
public partial class CameraShake
{
    public float strength;
    public float duration;
    public float delay;

    private float timer;
}
