using UnityEngine.UI;
using UnityEngine;

public partial class ProgressBarBehaviour : MonoBehaviour
{
    public float CurrentFillTarget
    {
        get { return currentFillTarget; }
    }

    /// <summary>
    /// Target 0.7 from a fill of 0.5 calls Fill(0.2); an equal value does nothing.
    /// </summary>
    public void SetCurrentFill(float amount)          // set to 0-1
    {
        currentFillTarget = amount;

        if (mCurrentFill < amount)
        {
            Fill(amount - mCurrentFill); 
        }
        else
        {
            if (mCurrentFill > amount)
            {
                Drain(mCurrentFill - amount); 
            }
        }
    }

    public void Fill(float amount)          // set to 0-1, amount that has increased NOT required total
    {
        // Clamped so the fill never exceeds mMaximumFill.
        amount = Mathf.Min(mMaximumFill - mCurrentFill, amount);
        // Pending fill as a fraction of the maximum; -1 means idle.
        mPercentFilled = Mathf.Max(amount / mMaximumFill, mPercentFilled + amount / mMaximumFill);

        // A pending drain is netted against the new fill; whichever is left stays pending, the
        // other becomes -1.
        if (mPercentDrained > 0)
        {
            mPercentFilled -= mPercentDrained;
            mPercentDrained = (mPercentFilled >= 0) ? -1 : -mPercentFilled;
        }

        mCurrentFill += amount;
        if (mProgressText != null)
        {
            Text text = mProgressText.GetComponent<Text>();
            // E.g. 0.25 of a 1.0 maximum shows "25%".
            text.text = string.Format("{0:00}%", (mCurrentFill / mMaximumFill) * 100);
        }
    }

    public void Drain(float amount)
    {
        // Clamped so the fill never goes below zero.
        amount = Mathf.Min(mCurrentFill, amount);
        mPercentDrained = Mathf.Max(amount / mMaximumFill, mPercentDrained + amount / mMaximumFill);

        if (mPercentFilled > 0)
        {
            mPercentDrained -= mPercentFilled;
            mPercentFilled = (mPercentDrained >= 0) ? -1 : -mPercentDrained;
        }

        mCurrentFill -= amount;
        if (mProgressText != null)
        {
            Text text = mProgressText.GetComponent<Text>();
            text.text = string.Format("{0:00}%", (mCurrentFill / mMaximumFill) * 100);
        }
    }

    private void Start()
    {
        if (mSetAsFirstSibling)
        {
            RectTransform rTransform = gameObject.GetComponent<RectTransform>();

            if (rTransform != null)
            {
                rTransform.SetAsFirstSibling();
            }
        }
    }

    private void Awake()
    {
        mCurrentFill = 0;

        //store the transforms now to save processing later
        fillTransform = mFullImage.GetComponent<RectTransform>();
        emptyTransform = mEmptyImage.GetComponent<RectTransform>();

        // Starts the fill bar fully collapsed to match mCurrentFill of 0.
        Vector2 offMax = fillTransform.offsetMax; offMax.x = (-emptyTransform.offsetMin.x) - emptyTransform.rect.width;       // should set it to all the way over!
        fillTransform.offsetMax = offMax;
    }

    private void Update()
    {
        //used for lazy inspector object assignment
        if (barTransform == null)
            barTransform = GetComponent<RectTransform>();

        if (fillTransform == null)
            fillTransform = mFullImage.GetComponent<RectTransform>();

        if (fillImage == null)
            fillImage = mFullImage.GetComponent<Image>();

        if (emptyTransform == null)
            emptyTransform = mEmptyImage.GetComponent<RectTransform>();

        // Each frame moves at most mChangeRate of the bar width; fill takes priority over drain.
        if (mPercentFilled > 0)
        {

            float amount = mChangeRate;
            //check if the amount the image would change is larger than the amount we need to change it by
            //in that case we should just set it to the max now
            //cut off the leftover amount we would have changed by
            if (mPercentFilled < amount)
            {
                amount = mPercentFilled;
                //set it to done
                mPercentFilled = -1;
            }
            else
            {
                //still have work to do
                mPercentFilled -= amount;
            }

            //NOTE - can be negative because of how we set offset max to x*-1(its weird i know)
            fillTransform.offsetMax += new Vector2(amount * emptyTransform.rect.width, 0);         //fill offset max is begin by default becsause we apply to the fill transform only

            //need to make sure we didnt overshoot
            Vector2 offMax = fillTransform.offsetMax;

            // Clamp so rounding cannot push the fill past the empty bar's right edge.
            if ((offMax.x) > (emptyTransform.offsetMax.x))
            {
                //set back to full
                fillTransform.offsetMax = new Vector2(emptyTransform.offsetMax.x, fillTransform.offsetMax.y);
            }

        }
        else
        {
            if (mPercentDrained > 0)
            {
                float amount = mChangeRate;
                //check if the amount the image would change is larger than the amount we need to change it by
                //in that case we should just set it to the max now
                //cut off the leftover amount we would have changed by
                if (mPercentDrained < amount)
                {
                    amount = mPercentDrained;
                    //set it to done
                    mPercentDrained = -1;
                }
                else
                {
                    //still have work to do
                    mPercentDrained -= amount;
                }

                // Colour runs from red at empty to green at full, and only updates while draining.
                if (m_AllowColorChange) fillImage.color = Color.Lerp(Color.red, Color.green, mCurrentFill / mMaximumFill);

                //NOTE - can be negative because of how we set offset max to x*-1(its weird i know)
                fillTransform.offsetMax -= new Vector2(amount * emptyTransform.rect.width, 0);         //fill offset max is begin by default becsause we apply to the fill transform only
            }
        }

    }
}
