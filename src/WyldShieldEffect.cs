/*
 * Stores its amount, counts as an action-controller hit only while visible, and reports a shield
 * preview of 1.
 */
using UnityEngine;

public class WyldShieldEffect : Effect
{
    public override bool storesAmount{ get { return true; } }
    public override bool countsAsActionControllerHit { get { return isVisible; } }
    public virtual float shieldPreview { get { return 1; } }
}
