using UnityEngine;

// A health bar that follows a target on screen: its images and text, how it scales with distance,
// how fast it moves to a new value, the flash of its border, and the health it shows. Until the
// first SetMaximumHealth the bar is full at 1 of 1.
public partial class HealthBarBehaviour
{
    public GameObject mHealthImage;
    public GameObject mMissingHealthImage;
    public GameObject mBorderImage;
    public GameObject mHealthText;
    public Transform mTargetTransform;
    public Vector3 mOffset;
    public float mFullScaleDstance;
    public float mHealthChangeRate;
    public float mBorderFlashTime;

    private float mMaximumHealth = 1f;
    private float mCurrentHealth = 1f;
    private float mPercentHealthGained;
    private float mPercentHealthLost;
    private float mBorderFlashTimer = -1f;
}
