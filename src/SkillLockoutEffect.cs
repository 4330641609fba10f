/*
 * Locks one randomly picked active skill of the affected character, never the first one, so that
 * LocksSkill reports that skill as locked. Apply records the chosen skill's id and icon before it
 * calls the base Apply. PlayTextWhenApplied then shows that icon in the status text. With one
 * skill or none, nothing is locked and an immune message is shown instead. Both text paths start
 * the text at once for a negative hitNumber and otherwise queue it under that hit's queue id.
 */
using UnityEngine;
using I2.Loc;

public class SkillLockoutEffect : Effect
{
    /// <summary>
    /// Id of the skill chosen in Apply, compared with each skill's id in LocksSkill.
    /// </summary>
    public string lockedSkillID;
    public string lockedSkillIcon;
    
    public override bool LocksSkill( Skill skill )
    {
        return lockedSkillID == skill.id;
    }
    
    public override void Apply( int hitNumber )
    {
        int numSkills = target.activeSkills.Count;
        if( numSkills > 1 )
        {
            // Random.Range with int arguments excludes the upper bound, so index 0 is never
            // chosen; with 3 skills the index is 1 or 2.
            int skillIndex = Random.Range( 1, numSkills );
            lockedSkillID = applyTo.activeSkills[skillIndex].id;
                
            lockedSkillIcon = applyTo.activeSkills[skillIndex].img;
            
            base.Apply( hitNumber );
        }
        else if( hitNumber < 0 )
        {
            BattleTextManager.StartWorldText
            (
                applyTo.battleChar.GetFixedMidPoint( 0 ),
                "status",
                effectType.localizedDisplayName + " " + ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune,
                applyTo.GetBattleTextQueueID( hitNumber ),
                hitNumber
            );
        }
        else
        {
            BattleTextManager.QueueWorldText
            (
                applyTo.battleChar.GetFixedMidPoint( 0 ),
                "status",
                effectType.localizedDisplayName + " " + ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune,
                applyTo.GetBattleTextQueueID( hitNumber ),
                hitNumber
            );
        }
    }
    
	protected override void PlayTextWhenApplied( string text, int hitNumber = -1 )
    {
        string displayName = text;
        // A null text falls back to the effect type's localized display name.
        if( displayName == null )
        {
            displayName = effectType.localizedDisplayName;
        }
        
        // Same start-or-queue split as in Apply, but this overload also passes lockedSkillIcon.
        if( hitNumber < 0 )
        {
	        BattleTextManager.StartWorldText
	        (
	            applyTo.battleChar.GetFixedMidPoint( 0 ),
		        "status",
		        displayName,
                lockedSkillIcon,
                applyTo.GetBattleTextQueueID( hitNumber ),
                hitNumber
	        );
	    }
	    else
	    {
	        BattleTextManager.QueueWorldText
	        (
	            applyTo.battleChar.GetFixedMidPoint( 0 ),
		        "status",
		        displayName,
                lockedSkillIcon,
                applyTo.GetBattleTextQueueID( hitNumber ),
                hitNumber
	        );
	    }
	}
}
