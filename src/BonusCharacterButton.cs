/*
 * Shows an event-point bonus rule as a clickable icon and opens a tooltip that explains it. Setup
 * or SetupAsBrawlTier must run before a click. They store the rule in m_Rule (plus the whole rule
 * list for brawl tiers), pick the icon sprite by rule type, and show the rarity badge only for
 * hero rules. OnButtonClick, registered in Awake, branches on the same rule type. Hero, affinity,
 * rarity and race rules open the generic tooltip built in Setup, while trophy and brawl-tier rules
 * build multi-line breakdowns through Core.Str and open EventPointRuleTooltip.
 */
using UnityEngine;
using System.Collections;

public partial class BonusCharacterButton : MonoBehaviour
{
    private void Awake()
    {
        m_Button.onClick.AddListener( OnButtonClick );
    }
    
    /// <summary>
    /// Only the hero, affinity, rarity and race click cases use the tooltip built here.
    /// EnemiesKilled and unlisted types only log a warning and leave the sprites unchanged.
    /// </summary>
    public void Setup( GSEventPointRules rule, string tooltipTitle, string tooltipText )
    {
        m_Rule = rule;
        m_Tooltip = new GSTooltip { localizedHeaderText = tooltipTitle, localizedInfoText = tooltipText };

        switch ( rule.Rule )
        {
            case GSEventPointRules.RuleType.HeroSurvives:
            case GSEventPointRules.RuleType.HasHero:
                SetupAsCharacter();
                break;

            case GSEventPointRules.RuleType.HasAffinity:
                SetupAsAffinity();
                break;

            case GSEventPointRules.RuleType.HasRarity:
                SetupAsRarity();
                break;

            case GSEventPointRules.RuleType.HasRace:
                SetupAsRace();
                break;

            case GSEventPointRules.RuleType.TrophyCountExponential:
                SetupAsTrophyCountExponential();
                break;
                
            case GSEventPointRules.RuleType.EnemiesKilled:
            default:
                Debug.LogWarningFormat( "Received invalid rule type for event bonus character: {0}", m_Rule.Rule );
                break;
        }
    }
    
    public void SetupAsBrawlTier( System.Collections.Generic.IEnumerable<GSEventPointRules> rules )
    {
        // The rules are copied into a new list, so the sort in GetBrawlDetailsString reorders this
        // copy and not the caller's collection.
        m_BrawlTierRules = new System.Collections.Generic.List<GSEventPointRules>( rules );
        
        // Use any rule for the button click
        if ( m_BrawlTierRules.Count > 0 )
        {
            // With an empty list, m_Rule keeps its earlier value; if that is null, a click only
            // logs a warning.
            m_Rule = m_BrawlTierRules[0];
        }
        
        m_MainImage.SetSprite( GSProperties.ByIdAsString( "event rule brawl tier sprite" ) );
        m_RarityImage.gameObject.SetActive( false );
    }

    private void SetupAsCharacter()
    {
        GSCharacter character = GSCharacter.ByClassID( m_Rule.IntVariable );
        
        m_MainImage.SetSprite( character.image );
        m_RarityImage.gameObject.SetActive( true );
        m_RarityImage.SetSprite( character.rarityIcon );
    }

    private void SetupAsAffinity()
    {
        m_MainImage.SetSprite( "Frame_" + m_Rule.StringVariable );
        m_RarityImage.gameObject.SetActive( false );
    }

    private void SetupAsRace()
    {
        string prefix = GSProperties.ByIdAsString( "event rule has race sprite prefix" );
        m_MainImage.SetSprite( prefix + m_Rule.StringVariable );
        m_RarityImage.gameObject.SetActive( false );
    }

    private void SetupAsRarity()
    {
        // The integer is zero-padded to two digits, so rarity 3 gives "Frame_Rarity03".
        m_MainImage.SetSprite( "Frame_Rarity" + m_Rule.IntVariable.ToString( "00" ) );
        m_RarityImage.gameObject.SetActive( false );
    }

    private void SetupAsTrophyCountExponential()
    {
        m_MainImage.SetSprite( GSProperties.ByIdAsString( "event rule trophy multiplier sprite" ) );
        m_RarityImage.gameObject.SetActive( false );
    }

    private void OnButtonClick()
    {
        // m_Rule is null when no setup method has assigned a rule, for example after
        // SetupAsBrawlTier with no rules.
        if ( m_Rule == null )
        {
            Debug.LogWarningFormat( "No rule found on BonusCharacterButton: {0}", gameObject.name );
            return;
        }

        switch ( m_Rule.Rule )
        {
            case GSEventPointRules.RuleType.HeroSurvives:
            case GSEventPointRules.RuleType.HasHero:
            case GSEventPointRules.RuleType.HasAffinity:
            case GSEventPointRules.RuleType.HasRarity:
            case GSEventPointRules.RuleType.HasRace:
                Tooltip.Get().OpenTooltip( m_Tooltip );
                break;
                
            case GSEventPointRules.RuleType.TrophyCountExponential:
                OpenTrophyTooltip();
                break;
                
            case GSEventPointRules.RuleType.BrawlTier:
                OpenBrawlTierTooltip();
                break;
                
            case GSEventPointRules.RuleType.Invalid:
            default:
                Debug.LogWarningFormat( "Unhandled RuleType when trying to display tooltip: {0}", m_Rule.Rule );
                break;
        }
    }

    private void OpenTrophyTooltip()
    {
        string title = LocUtil.Localize( "TXT_UI_TrophyMultiplier" );
        string your = LocUtil.Localize( "TXT_UI_Tournament_YourTrophies" ) + " " + BlitzHelper.currentUser.pvpTrophies;
        
        string format = LocUtil.Localize( "TXT_UI_CurrentTrophyBonusRuleFormat" );
        // Trophies are raised to the rule's Value, rounded to one decimal, then multiplied by 100
        // for the format. For example, 16 trophies with Value 0.25 gives 2.0, which is shown as
        // 200.
        float currentExponent = Mathf.Pow( BlitzHelper.currentUser.pvpTrophies, m_Rule.Value );
        double currentMultiplier = System.Math.Round( currentExponent, 1 ) * 100;
        string current = string.Format( format, currentMultiplier );

        string ruleBreakdown = GetTrophyDetailsString();

        const string sprite = "Ico_Trophy02";
        
        EventPointRuleTooltip.Get().Open( title, your, current, ruleBreakdown, sprite );
    }

    private string GetTrophyDetailsString()
    {
        string json = GSProperties.ByIdAsString( "trophy rule values" );
        // The property holds a JSON int array of trophy counts, and each count becomes one line
        // giving its multiplier, computed the same way as in OpenTrophyTooltip.
        int[] ruleValues = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>( json );

        var format = LocUtil.Localize( "TXT_UI_TrophyRuleFormatNew" );
        
        for ( int i = 0; i < ruleValues.Length; i++ )
        {
            float exponent = Mathf.Pow( ruleValues[i], m_Rule.Value );
            double power = System.Math.Round( exponent, 1 ) * 100;

            // The last entry uses Add rather than AddLine, so the text ends without a trailing
            // line break; Finish returns the text built up.
            if ( i < ruleValues.Length - 1 )
            {
                Core.Str.AddLine( string.Format( format, ruleValues[i], power ) );
            }
            else
            {
                Core.Str.Add( string.Format( format, ruleValues[i], power ) );
            }
        }
        
        return Core.Str.Finish();
    }

    private void OpenBrawlTierTooltip()
    {
        int numTrophies = BlitzHelper.currentUser.pvpTrophies;
        // The player's tier comes from their trophy count, and its badge becomes the tooltip icon;
        // the current-value slot is passed empty.
        DB.PvpDB.pvpTier tier = DB.PvpDB.GetPVPTierByTrophyCount( numTrophies );

        string title = LocUtil.Localize( "TXT_UI_BrawlMultiplier" );
        string your = LocUtil.Localize( "TXT_UI_YourBrawlLeague", tier.localizedNameToLower );
        string ruleBreakdown = GetBrawlDetailsString();
        string sprite = tier.badge;

        EventPointRuleTooltip.Get().Open( title, your, string.Empty, ruleBreakdown, sprite );
    }

    private string GetBrawlDetailsString()
    {
        // The stored copy is sorted in place by tier id on every click, so lines list tiers in
        // ascending id order.
        m_BrawlTierRules.Sort( (GSEventPointRules x, GSEventPointRules y) => x.IntVariable.CompareTo( y.IntVariable ) );
        var format = LocUtil.Localize( "TXT_UI_BrawlTierRuleFormatNew" );

        for ( int i = 0; i < m_BrawlTierRules.Count; i++ )
        {
            int brawlTierId = m_BrawlTierRules[i].IntVariable;
            DB.PvpDB.pvpTier tierInfo = DB.PvpDB.GetPVPTier( brawlTierId );
            if ( i < m_BrawlTierRules.Count - 1 )
            {
                // Every line uses the value of the rule of the tier being listed.
                Core.Str.AddLine( string.Format( format, tierInfo.localizedNameToLower, m_BrawlTierRules[i].Value * 100 ) );
            }
            else
            {
                // Value is multiplied by 100 for display, so a rule Value of 1.5 is shown as 150.
                Core.Str.Add( string.Format( format, tierInfo.localizedNameToLower, m_BrawlTierRules[i].Value * 100 ) );
            }
        }

        return Core.Str.Finish();
    }
    
    /// <summary>
    /// Orders rules by ascending IntVariable.
    /// </summary>
    private static int CompareByIntVariable( GSEventPointRules x, GSEventPointRules y ) { return x.IntVariable.CompareTo( y.IntVariable ); }
}
