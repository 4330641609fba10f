using UnityEngine;
using UnityEngine.UI;

// The balance and the amount added, the tick and finish effects and where they spawn, how much is
// counted between two ticks, and the count so far.
public partial class RewardCurrency
{
    public Text m_BaseCurrency;
    public Text m_AddCurrency;
    public GameObject m_TickEffectPrefab;
    public GameObject m_FinishedEffectPrefab;
    public Transform m_EffectsLocator;
    public long m_CurrencyPerEffect;

    private long mCurrency;
    private long mNewCurrency;
    private long mDeltaCurrency;
    private long mAccum;
}
