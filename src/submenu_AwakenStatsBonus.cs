/*
 * Displays four character stats with their awaken bonuses, either at once or by counting up in
 * Update. SetStats records starting values and, when animating, target values. Update then raises
 * each stat below its target by one per frame, spawning a flash on rising stats about every 0.2
 * seconds. Once all targets are reached, it flashes and fills the bonus labels a single time.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_AwakenStatsBonus : MonoBehaviour
{

    private bool m_Animating = false;
    private bool m_StatsPopped = false;
    private float m_EffectSpawnTime = 0.0f;
    private const float m_EffectSpawnTimeMax = 0.2f;

    /// <summary>
    /// Kept so Update can compute the HP bonus text when the count-up ends.
    /// </summary>
    private Character c = null;

    public Text[] m_CharAttributes = new Text[0];
    public Text[] m_AwakenAttributes = new Text[0];
    private int[] m_CharAttributesTarget = new int[0];
    private int[] m_CharAttributesCurrent = new int[0];


    public void SetStats(Character c, bool animate)
    {
        this.c = c;

        // Both arrays match the label count; the fixed indexes 0 to 3 below need at least four
        // labels.
        m_CharAttributesTarget = new int[m_CharAttributes.Length];
        m_CharAttributesCurrent = new int[m_CharAttributes.Length];

        m_CharAttributesCurrent[0] = Mathf.RoundToInt(c.maxHPLevelOnly);
        m_CharAttributesCurrent[2] = Mathf.RoundToInt(c.Defense* 100.0f);
        m_CharAttributesCurrent[3] = Mathf.RoundToInt(c.Speed);

        if (!animate)
        {
            m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
            m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
            m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
            m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

            m_AwakenAttributes[0].text = ("+" + (c.maxHP - c.maxHPLevelOnly).ToString());
            m_AwakenAttributes[2].text = ("+" + 0);
            m_AwakenAttributes[3].text = ("+" + 0);
        }
        else
        {
            // Only HP differs: it starts at maxHPLevelOnly and targets maxHP, so with 500 and 520
            // it climbs for 20 frames. Defense and speed start at their targets and stay put.
            m_CharAttributesTarget = new int[m_CharAttributes.Length];
            m_CharAttributesTarget[0] = Mathf.RoundToInt(c.maxHP);
            m_CharAttributesTarget[2] = Mathf.RoundToInt(c.Defense * 100.0f);
            m_CharAttributesTarget[3] = Mathf.RoundToInt(c.Speed);
            // Bonus labels stay blank until the count-up finishes and Update fills them.
            m_AwakenAttributes[0].text =  string.Empty;
            m_AwakenAttributes[1].text =  string.Empty;
            m_AwakenAttributes[2].text =  string.Empty;
            m_AwakenAttributes[3].text =  string.Empty;
        }

        // Resetting the flag lets each animated SetStats pop the bonuses once; with animate false,
        // Update does nothing.
        m_StatsPopped = false;
        m_Animating = animate;
    }

    void Update()
    {
        if (m_Animating)
        {
            // Cleared first and set again only if some stat still rose, so the animation stops on
            // the first frame with nothing left to raise.
            m_Animating = false;
            m_EffectSpawnTime += Time.deltaTime;

            for (int i = 0; i < m_CharAttributes.Length; i++)
            {
                if (m_CharAttributesCurrent[i] < m_CharAttributesTarget[i])
                {
                    m_Animating = true;
                    m_CharAttributesCurrent[i]++;

                    if (m_EffectSpawnTime > m_EffectSpawnTimeMax)
                    {
                        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashSmall, m_CharAttributes[i].rectTransform, Vector3.zero, 5);
                    }
                }
            }
            // Reset after the loop so every stat rising in this frame gets its flash before the
            // timer starts over.
            if (m_EffectSpawnTime > m_EffectSpawnTimeMax)
            {
                m_EffectSpawnTime = 0.0f;
            }

            m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
            m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
            m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
            m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

            if (!m_Animating && !m_StatsPopped)
            {
                m_StatsPopped = true;
                for (int i = 0; i < m_AwakenAttributes.Length; ++i)
                {
                    VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashDouble, m_AwakenAttributes[i].rectTransform, new Vector3(0, 0.45f, 0), 5);
                }
                m_AwakenAttributes[0].text = ("+" + (c.maxHP - c.maxHPLevelOnly).ToString());
                m_AwakenAttributes[2].text = ("+" + 0);
                m_AwakenAttributes[3].text = ("+" + 0);
            }
        }
    }

}
