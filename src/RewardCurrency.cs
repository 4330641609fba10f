/*
 * Shows a currency balance and its pending reward, and moves the reward into the balance as an
 * external progress value rises. Init sets the base and pending amounts. Each UpdateCurrency call
 * works out how much has moved across and spawns tick and finish effects. Update redraws the two
 * labels every frame from those fields.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class RewardCurrency : MonoBehaviour
{
    private void Update()
    {
        m_BaseCurrency.text = (mCurrency + mDeltaCurrency).ToString();

        // The "+" label hides once less than 1 of the reward remains.
        if (mNewCurrency - mDeltaCurrency < 1L)
        {
            m_AddCurrency.gameObject.SetActive(false);
        }
        else
        {
            m_AddCurrency.gameObject.SetActive(true);
            m_AddCurrency.text = "+" + (mNewCurrency - mDeltaCurrency);
        }
    }

    public void UpdateCurrency(float delta)
    {
        // The 1.2 scale means the full amount moves across at about 0.83 progress. For example,
        // with a reward of 100, progress 0.5 gives 60, shown as the base plus 60 with "+40".
        delta *= 1.2f;
        long currency = Mathf.RoundToInt(Mathf.Clamp01(delta) * mNewCurrency);

        // The accumulator adds only the newly moved amount, so one tick effect is spawned for each
        // m_CurrencyPerEffect, and only under a canvas with a world camera.
        this.mAccum += currency - mDeltaCurrency;

        if (this.mAccum > this.m_CurrencyPerEffect)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas)
            {
                if (canvas.worldCamera)
                {
                    GameObject effect = Instantiate(m_TickEffectPrefab);
                    effect.transform.position = m_EffectsLocator.position;
                    mAccum = 0;
                }
            }
        }

        // The finish effect is spawned once, on the call where the full amount is first reached.
        if (currency == mNewCurrency && currency != mDeltaCurrency)
        {
            GameObject effect = Instantiate(m_FinishedEffectPrefab);
            effect.transform.position = m_EffectsLocator.position;
        }

        this.mDeltaCurrency = currency;
    }

    public void Init(long currency, long newCurrency)
    {
        // A negative starting balance is shown as 0.
        if (currency < 0)
        {
            mCurrency = 0;
        }
        else
        {
            mCurrency = currency;
        }

        m_BaseCurrency.text = mCurrency.ToString();

        mNewCurrency = newCurrency;

        if (mNewCurrency < 1)
        {
            m_AddCurrency.gameObject.SetActive(false);
        }
        else
        {
            m_AddCurrency.gameObject.SetActive(true);
            m_AddCurrency.text = "+" + mNewCurrency;
        }
    }
}
