/*
 * Declares, within the partial IntroTutorialManager MonoBehaviour, an enum of conditional tutorial
 * kinds and a parameterless callback type.
 */
using UnityEngine;

public partial class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Members take implicit ordinals from 0 in declaration order, so default(ConditionalTutType)
    /// is RANKUP, not NONE (which is 8).
    /// </summary>
    public enum ConditionalTutType
    {
        RANKUP,
        FIRST_DEFEAT,
        FIRST_PET,
        ARENA_START_FIRST_BATTLE,
        ARENA_POST_START,
        ARENA_END,
        SKILL_GEM,
        PRE_CAER_PROPERTY,
        NONE,
        HARDMODE,
        SLOT4UNLOCK,
        SUMMONER_REVIEW,
        ARENA_START_FIRST_WIN,
        SIDEQUEST_PART1START,
        SIDEQUEST_PART1SPEEDUP,
        SIDEQUEST_PART1COLLECT,
        SIDEQUEST_PART1END,
        SIDEQUEST_PART2START,
        SIDEQUEST_PART2END,
        SIDEQUEST_FIRSTLOSS,
        DRAFTDUNGEON_PART1START,
        LOOT_TOKEN,
        QUICK_LOOT,
        SPEED,
        AUTOPLAY,
        TOWER,
        FRIENDS,
        TALENTS_LOW_LEVEL,
        TALENTS,
        GEAR
    }
    /// <summary>
    /// Fits any method with no parameters returning void.
    /// </summary>
    public delegate void TutorialEnded();

}
