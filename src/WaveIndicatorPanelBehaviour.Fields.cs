using UnityEngine;
using UnityEngine.UI;

// The banner shown as a wave or round begins: its texts, the event icon and the animation that
// plays it.
public partial class WaveIndicatorPanelBehaviour
{
    public UIAnimationSequence sequence;
    // The area and wave labels' rects, each sized to its text before the two are placed to meet at
    // the anchor.
    public UISizeFromText area;
    public UISizeFromText wave;
    public Text waveText;
    public Text areaText;
    public Text eventText;
    public SpriteSwapper waveIcon;
    public GameObject waveIconContainer;
}
