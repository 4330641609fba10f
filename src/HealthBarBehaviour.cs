/*
 * A health bar that follows a world object and animates its changes over several frames. Heal and
 * Damage clamp the amount, change the stored health, rewrite the text, flash the border and record
 * a pending fraction to animate. Update places and scales the bar at the target's screen position,
 * runs the border flash, then drains a pending gain or loss by mHealthChangeRate each frame. The
 * gain and loss offset each other, and -1 marks that nothing is pending.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HealthBarBehaviour : MonoBehaviour
{
    public void SetMaximumHealth(float amount)
    {
        // The current health keeps the same fraction of the maximum; for example, max 600 at 300
        // changed to 900 gives a ratio of 1.5 and current 450. The text and bar are not touched
        // here, and a previous maximum of zero makes the ratio infinite or NaN.
        float ratio = amount / mMaximumHealth;
        mMaximumHealth = amount;
        mCurrentHealth *= ratio;
    }

    public void SetCurrentHealth(float amount)
    {
        // Equal values do nothing; otherwise the difference goes through Heal or Damage, so it is
        // animated.
        if (mCurrentHealth < amount)
        {
            Heal(amount - mCurrentHealth);
        }
        else if (mCurrentHealth > amount)
        {
            Damage(mCurrentHealth - amount);
        }
    }

    // Heal the character a certain amount.  The value given should be relavtive to the total health pool.
    // For example: A value of 30 on a character with 600 total health will heal them by 5%.
    public void Heal(float amount)
    {
        Text healthText = mHealthText.GetComponent<Text>();

        // Healing is capped at the missing health; for example, max 600 at 590 healed by 30 heals
        // 10.
        amount = Mathf.Min(mMaximumHealth - mCurrentHealth, amount);

        // Taking the larger value handles the -1 sentinel: with -1 pending, the sum would fall
        // below the new fraction alone, so the new fraction is used.
        mPercentHealthGained = Mathf.Max(amount / mMaximumHealth, mPercentHealthGained + amount / mMaximumHealth);

        if (mPercentHealthLost > 0.0f)
        {
            // A pending loss cancels against the gain. For example, a loss of 0.1 and a gain of
            // 0.04 leave a loss of 0.06 and a negative gain; a larger gain leaves the difference
            // as gain and sets the loss to -1.
            mPercentHealthGained -= mPercentHealthLost;
            mPercentHealthLost = mPercentHealthGained < 0.0f ? -mPercentHealthGained : -1.0f;
        }

        mCurrentHealth += amount;
        // The "00" format pads to at least two digits, so 5 shows as "05".
        healthText.text = string.Format("{0:00} / {1:00}", mCurrentHealth, mMaximumHealth);

        FlashBorder(0.0f, 0.75f, 0.0f);
    }

    // Take a certain amount of damage from the health pool.
    // For example: A value of 30 on a character with 600 total health will damage them 5%.
    public void Damage(float amount)
    {
        Text healthText = mHealthText.GetComponent<Text>();

        // Damage is capped at the current health, so it never goes below zero, and the pending
        // loss then cancels against any pending gain, just as in Heal.
        amount = Mathf.Min(mCurrentHealth, amount);

        mPercentHealthLost = Mathf.Max(amount / mMaximumHealth, mPercentHealthLost + amount / mMaximumHealth);

        if (mPercentHealthGained > 0.0f)
        {
            mPercentHealthLost -= mPercentHealthGained;
            mPercentHealthGained = mPercentHealthLost < 0.0f ? -mPercentHealthLost : -1.0f;
        }

        mCurrentHealth -= amount;
        healthText.text = string.Format("{0:00} / {1:00}", mCurrentHealth, mMaximumHealth);

        FlashBorder(0.75f, 0.0f, 0.0f);
    }

    void Awake()
    {
        // The bar starts full at the serialized maximum.
        mCurrentHealth = mMaximumHealth;
    }

    void Update()
    {
        // The bar rect and image
        RectTransform barRect = this.GetComponent<RectTransform>();
        RectTransform healthRect = mHealthImage.GetComponent<RectTransform>();
        Image healthImage = mHealthImage.GetComponent<Image>();
        RectTransform missingRect = mMissingHealthImage.GetComponent<RectTransform>();
        Image borderImage = mBorderImage.GetComponent<Image>();

        // Without a target, the bar keeps its position and scale and only animates.
        if (mTargetTransform != null)
        {
            // Move the bar
            barRect.position = Camera.main.WorldToScreenPoint(mTargetTransform.position + mOffset);

            // Set the scale
            Vector3 p1Screen = Camera.main.WorldToScreenPoint(mTargetTransform.position);
            Vector3 p2Screen = Camera.main.WorldToScreenPoint(mTargetTransform.position + Camera.main.transform.right);
            Vector3 p1 = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward);
            Vector3 p2 = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward + Camera.main.transform.right);
            // The scale is the on-screen length of one world unit at the target, divided by that
            // length at mFullScaleDstance in front of the camera. A target at that distance gets
            // scale 1, and a farther target gets a smaller bar.
            float scale = Vector3.Distance(p1Screen, p2Screen) / Vector3.Distance(p1, p2);
            barRect.localScale = new Vector3(scale, scale, 1.0f);
        }

        // Update the health bar
        if (mBorderFlashTimer > 0.0f)
        {
            // While a flash runs, no health animation happens. When the first half ends, the
            // border fades back to white over the second half and the timer is set to -1.
            mBorderFlashTimer -= Time.deltaTime;

            if (mBorderFlashTimer < 0.0f)
            {
                borderImage.CrossFadeColor(new Color(1.0f, 1.0f, 1.0f), mBorderFlashTime / 2.0f, false, false);
                mBorderFlashTimer = -1.0f;
            }
        }
        else if (mPercentHealthGained > 0.0f)
        {
            // Each frame the pending fraction drops by a fixed step, or by the remainder on the
            // last step, which also sets -1. The step is per frame, not per second, and it moves
            // the right edge by that fraction of the missing-health width.
            float amount = mHealthChangeRate;
            if (mPercentHealthGained < amount)
            {
                amount = mPercentHealthGained;
                mPercentHealthGained = -1.0f;
            }
            else
            {
                mPercentHealthGained -= amount;
            }

            healthImage.color += new Color(-amount, amount, 0);
            healthRect.offsetMax += new Vector2(amount * missingRect.rect.width, 0.0f);
        }
        else if (mPercentHealthLost > 0.0f)
        {
            float amount = mHealthChangeRate;
            if (mPercentHealthLost < amount)
            {
                amount = mPercentHealthLost;
                mPercentHealthLost = -1.0f;
            }
            else
            {
                mPercentHealthLost -= amount;
            }

            healthImage.color += new Color(amount, -amount, 0);
            healthRect.offsetMax -= new Vector2(amount * missingRect.rect.width, 0.0f);
        }
    }

    /// <summary>
    /// Fades the border to the given color over half the flash time; Update fades it back once the
    /// timer runs out.
    /// </summary>
    private void FlashBorder(float r, float g, float b)
    {
        Image borderImage = mBorderImage.GetComponent<Image>();

        // Start the border flash
        mBorderFlashTimer = mBorderFlashTime / 2.0f;
        borderImage.CrossFadeColor(new Color(r, g, b), mBorderFlashTime / 2.0f, false, false);
    }
}
