// A pulse: a fade on one target that plays forth and back again, over and over.
public partial class Pulse
{
    public FadeBehaviour.FadeTarget m_FadeTarget;
    public FadeBehaviour.FadeDetails m_FadeDetails;

    private FadeBehaviour.FadeDetails m_ReverseFadeDetails;
    private bool m_Reverse;
}
