/*
 * Holds references to the icon mask, cooldown text, button and cooldown image of one skill bar
 * button.
 */
using UnityEngine;

// in Player skill bar
public partial class SkillButtonBehavior : MonoBehaviour {
    public Transform mIconMask;
    public RectTransform mRectTransform;
    public UnityEngine.UI.Text mCoolDownText;
    public UnityEngine.UI.Button mButton;
    public UnityEngine.UI.Image mCoolDownImage;

}
