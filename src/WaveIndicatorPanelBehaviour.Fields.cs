using UnityEngine;
using UnityEngine.UI;

// The banner shown as a wave or round begins: its texts, the event icon and the animation that
// plays it.
public partial class WaveIndicatorPanelBehaviour
{
    public UIAnimationSequence sequence;
    public Text waveText;
    public Text areaText;
    public Text eventText;
    public SpriteSwapper waveIcon;
    public GameObject waveIconContainer;
}
