/*
 * Drives battle chatter. Battle events (battle start, an action finishing, a wound) and two timers
 * run in Update (idle and transition) each pick a speaker, and sometimes a responder, through
 * IsAvailableForDialogue, FindComment and FindResponse. RollDialogue then makes one random roll
 * against configured chances to decide whether the comment plays, alone or with a reply.
 * StartDialogue picks a weighted line that avoids each unit's recent history and shows it on the
 * comment or response panel. TurnStarting arms the idle timer, ActionStarting stops it, and
 * TransitionStarting arms the one-shot transition comment.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public partial class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Chance property ids are built by appending this suffix to a lowercased type name, so Insult
    /// reads "insult dialogue chance" and the overall gate reads "global dialogue chance".
    /// </summary>
    private static readonly string CHANCE_ID_SUFFIX = " dialogue chance";
    private static readonly string GLOBAL_ID_PREFIX = "global";
    /// <summary>
    /// Number of recent lines kept per unit; SelectDialogueOption trims each history list to this
    /// length.
    /// </summary>
    private static readonly int MAX_HISTORY_COUNT = 6;
    /// <summary>
    /// Idle comments after the first are spaced a random 5 to 20 seconds apart.
    /// </summary>
    private static readonly float MIN_IDLE_COMMENT_TIME = 5.0f;
    private static readonly float MAX_IDLE_COMMENT_TIME = 20.0f;
    /// <summary>
    /// A response appears RESPONSE_DELAY seconds after its comment and stays RESPONSE_DURATION
    /// seconds; the comment itself shows with no delay.
    /// </summary>
    private static readonly float COMMENT_DURATION = 2.5f;
    private static readonly float RESPONSE_DELAY = 2.0f;
    private static readonly float RESPONSE_DURATION = 2.5f;
    /// <summary>
    /// When false, StartDialogue returns before choosing a line, so no history is recorded either.
    /// </summary>
    public static bool s_Enabled = true;

    /// <summary>
    /// Returns the instance stored in Awake; it is null before Awake runs and after OnDestroy.
    /// </summary>
    public static DialogueManager Get()
    {
        return s_Singleton;
    }

    private void OnDestroy()
    {
        s_Singleton = null;
    }

    public void Hide()
    {
        m_CommentDialoguePanel.gameObject.SetActive(false);
        m_ResponseDialoguePanel.gameObject.SetActive(false);
    }

    public void UnHide()
    {
        m_CommentDialoguePanel.gameObject.SetActive(true);
        m_ResponseDialoguePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears any pending transition comment, then lets any available character shout a battle cry
    /// with no target, optionally answered by a comeback.
    /// </summary>
    public void BattleStarting()
    {
        m_InTransition = false;
        Dialogue battlerComment = FindComment(null, GSDialogue.DialogueType.BattleCry);
        if (battlerComment == null)
        {
            return;
        }

        List<GSDialogue.DialogueType> commentOptions = new List<GSDialogue.DialogueType>();

        Dialogue battlerResponse = FindResponse(battlerComment, GSDialogue.DialogueType.BattleCryComeback);
        if (battlerResponse != null)
        {
            commentOptions.Add(GSDialogue.DialogueType.BattleCryComeback);
        }

        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.BattleCry, commentOptions);
        if (result == GSDialogue.DialogueType.BattleCryComeback)
        {
            StartDialogue(battlerComment, battlerResponse);
        }
        else if (result == GSDialogue.DialogueType.BattleCry)
        {
            StartDialogue(battlerComment, false);
        }
    }

    /// <summary>
    /// The first idle comment can come only after 20 seconds of idling; the timer restarts each
    /// turn.
    /// </summary>
    public void TurnStarting()
    {
        m_ActionFinished = false;
        m_IsIdle = true;
        m_IdleCommentTime = MAX_IDLE_COMMENT_TIME;
        m_IdleTimer = 0.0f;
    }

    public void ActionStarting()
    {
        m_IsIdle = false;
    }

    /// <summary>
    /// The giver helped the recipient, so the recipient may thank the giver and the giver may
    /// answer.
    /// </summary>
    public void DefensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
    {
        // Set first so the active character, usually the giver, is no longer blocked by
        // IsAvailableForDialogue when checked as a welcomer.
        m_ActionFinished = true;

        Dialogue potentialThanker = new Dialogue(recipient, null);
        // A character who targeted itself is not thanked.
        if (recipient.character.unitID == giver.character.unitID || !IsAvailableForDialogue(potentialThanker.m_BattleCharacter, giver, GSDialogue.DialogueType.ThankYou, out potentialThanker.m_DialogueOptions))
        {
            return;//no one to thank
        }

        List<GSDialogue.DialogueType> responseOptions = new List<GSDialogue.DialogueType>();

        //get your welcomer
        Dialogue potentialWelcomer = new Dialogue(giver, null);
        if (IsAvailableForDialogue(potentialWelcomer.m_BattleCharacter, potentialThanker.m_BattleCharacter, GSDialogue.DialogueType.YoureWelcome, out potentialWelcomer.m_DialogueOptions))
        {
            responseOptions.Add(GSDialogue.DialogueType.YoureWelcome);
        }

        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.ThankYou, responseOptions);
        if (result == GSDialogue.DialogueType.YoureWelcome)
        {
            StartDialogue(potentialThanker, potentialWelcomer);
        }
        else if (result == GSDialogue.DialogueType.ThankYou)
        {
            StartDialogue(potentialThanker, false);
        }
    }

    /// <summary>
    /// The giver attacked the recipient. The giver may insult, and then an ally may join in or the
    /// recipient may retort.
    /// </summary>
    public void OffensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
    {
        // This returns before m_ActionFinished is set, so a kill leaves the acting character still
        // blocked from speaking.
        if (recipient.character.isDead)
        {
            return; //no one to insult
        }

        m_ActionFinished = true;

        Dialogue potentialInsulter = new Dialogue(giver, null);
        if (!IsAvailableForDialogue(potentialInsulter.m_BattleCharacter, recipient, GSDialogue.DialogueType.Insult, out potentialInsulter.m_DialogueOptions))
        {
            return;
        }

        List<GSDialogue.DialogueType> responseOptions = new List<GSDialogue.DialogueType>();

        //get your joinInsulter
        Dialogue potentialJoinInsulter = FindResponse(potentialInsulter, GSDialogue.DialogueType.JoinInsult);
        if (potentialJoinInsulter != null)
        {
            responseOptions.Add(GSDialogue.DialogueType.JoinInsult);
        }

        //get your comebacker
        Dialogue potentialSnarker = new Dialogue(recipient, null);
        if (IsAvailableForDialogue(potentialSnarker.m_BattleCharacter, potentialInsulter.m_BattleCharacter, GSDialogue.DialogueType.Comeback, out potentialSnarker.m_DialogueOptions))
        {
            responseOptions.Add(GSDialogue.DialogueType.Comeback);
        }

        // The list order is JoinInsult then Comeback, which sets how RollDialogue stacks their
        // chance bands.
        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.Insult, responseOptions);
        if (result == GSDialogue.DialogueType.Comeback)
        {
            StartDialogue(potentialInsulter, potentialSnarker);
        }
        else if (result == GSDialogue.DialogueType.JoinInsult)
        {
            StartDialogue(potentialInsulter, potentialJoinInsulter);
        }
        else if (result == GSDialogue.DialogueType.Insult)
        {
            StartDialogue(potentialInsulter, false);
        }
    }

    public void CharacterWounded(BattleCharacter battleCharacter)
    {
        Dialogue potential = new Dialogue(battleCharacter, null);
        if (!IsAvailableForDialogue(battleCharacter, null, GSDialogue.DialogueType.Wounded, out potential.m_DialogueOptions))
        {
            return;
        }

        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.Wounded);
        if (result == GSDialogue.DialogueType.Wounded)
        {
            StartDialogue(potential, false);
        }
    }

    /// <summary>
    /// Only the part of the window that leaves room for the comment and the response timings is
    /// used. For example, a window of 10 gives 10 - 2.5 + 2 - 2.5 = 7, so the comment fires at a
    /// random time in [0, 7).
    /// </summary>
    public void TransitionStarting(float commentWindow)
    {
        float lastPossibleCommentTime = commentWindow - COMMENT_DURATION + RESPONSE_DELAY - RESPONSE_DURATION;
        if (lastPossibleCommentTime <= Util.SUPER_LOW_PRECISION_EPSILON)
        {
            return;//too little time for a chitchat
        }

        m_InTransition = true;
        m_TransitionCommentTime = Random.Range(0.0f, lastPossibleCommentTime);
        m_TransitionTimer = 0.0f;
    }

    /// <summary>
    /// Called from Update. The active character is passed as the associated character, so idle
    /// lines can be about whoever is taking the turn.
    /// </summary>
    private void IdleDialogueAvailable()
    {
        Dialogue potentialCommenter = FindComment(BattleManager.Instance().characterTurnManager.activeCharacter, GSDialogue.DialogueType.Idle);
        if (potentialCommenter == null)
        {
            return;
        }

        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.Idle);
        if (result == GSDialogue.DialogueType.Idle)
        {
            StartDialogue(potentialCommenter, false);
        }
    }

    private void TransitionDialogueAvailable()
    {
        Dialogue potentialCommenter = FindComment(null, GSDialogue.DialogueType.TransitionComment);
        if (potentialCommenter == null)
        {
            return;
        }

        List<GSDialogue.DialogueType> commentOptions = new List<GSDialogue.DialogueType>();

        //get your responder
        Dialogue potentialTransitionResponder = FindResponse(potentialCommenter, GSDialogue.DialogueType.TransitionResponse);
        if (potentialTransitionResponder != null)
        {
            commentOptions.Add(GSDialogue.DialogueType.TransitionResponse);
        }

        GSDialogue.DialogueType result = RollDialogue(GSDialogue.DialogueType.TransitionComment, commentOptions);
        if (result == GSDialogue.DialogueType.TransitionResponse)
        {
            StartDialogue(potentialCommenter, potentialTransitionResponder);
        }
        else if (result == GSDialogue.DialogueType.TransitionComment)
        {
            StartDialogue(potentialCommenter, false);
        }
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    /// <summary>
    /// m_IdleCommentTime grows by a random 5 to 20 each time it is passed while the timer keeps
    /// running, so idle comments repeat at those intervals whether or not one is actually shown.
    /// </summary>
    private void Update()
    {
        if (m_IsIdle)
        {
            m_IdleTimer += Time.deltaTime;

            if (m_IdleTimer > m_IdleCommentTime)
            {
                m_IdleCommentTime += Random.Range(MIN_IDLE_COMMENT_TIME, MAX_IDLE_COMMENT_TIME);
                IdleDialogueAvailable();
            }
        }

        if (m_InTransition)
        {
            // The timer stops advancing once it passes the chosen time, so
            // TransitionDialogueAvailable fires exactly once per TransitionStarting.
            if (m_TransitionTimer <= m_TransitionCommentTime)
            {
                m_TransitionTimer += Time.deltaTime;
                if (m_TransitionTimer > m_TransitionCommentTime)
                {
                    TransitionDialogueAvailable();
                }
            }
        }
    }

    private partial class Dialogue
    {
        public Dialogue(BattleCharacter battleCharacter, List<GSDialogue> dialogueOptions)
        {
            this.m_BattleCharacter = battleCharacter;
            this.m_DialogueOptions = dialogueOptions;
        }
    }

    /// <summary>
    /// A linear scan; NEGATIVE_RESPONSES decides whether FindResponse searches enemies instead of
    /// allies.
    /// </summary>
    private bool IsNegativeResponse(GSDialogue.DialogueType responseType)
    {
        for (int i = 0, count = GSDialogue.NEGATIVE_RESPONSES.Length; i < count; i++)
        {
            if (responseType == GSDialogue.NEGATIVE_RESPONSES[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gatekeeper for every speaker. It returns false and leaves dialogueOptions null when a raid
    /// event is running, when either panel is active (so only one exchange plays at a time), or
    /// when the speaker is dead. Otherwise it fills dialogueOptions from GSDialogue and returns
    /// true only if at least one option exists.
    /// </summary>
    private bool IsAvailableForDialogue(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, GSDialogue.DialogueType dialogueType, out List<GSDialogue> dialogueOptions)
    {
        dialogueOptions = null;

        if (BattleInitData.isRaidEvent || this.m_CommentDialoguePanel.IsActive() || this.m_ResponseDialoguePanel.IsActive() ||
            speakingCharacter.character.isDead)
        {
            return false;
        }

        // During a transition only hero-team characters may speak. Otherwise the active character
        // is silent until its action finishes, and the next character in turn order is always
        // silent.
        if (this.m_InTransition)
        {
            if (!speakingCharacter.isHeroTeam)
            {
                return false;
            }
        }
        else
        {
            if (BattleManager.Instance().characterTurnManager.activeCharacter != null &&
                BattleManager.Instance().characterTurnManager.activeCharacter.character.unitID == speakingCharacter.character.unitID &&
                !this.m_ActionFinished)
            {
                return false;
            }
            else if (BattleManager.Instance().characterTurnManager.nextCharacter != null &&
                     BattleManager.Instance().characterTurnManager.nextCharacter.character.unitID == speakingCharacter.character.unitID)
            {
                return false;  //I don't like the idea of stealing their spotlight as the transition comment happens.
            }
        }



        dialogueOptions = GSDialogue.GetCharacterDialogueOptions(speakingCharacter, associatedCharacter, dialogueType);
        return dialogueOptions.Count > 0;
    }

    /// <summary>
    /// Collects every available character in the current wave that has at least one line of this
    /// type, then picks one uniformly. It returns null when none qualifies.
    /// </summary>
    private Dialogue FindComment(BattleCharacter associatedCharacter, GSDialogue.DialogueType commentType)
    {
        List<BattleCharacter> availableChars = BattleManager.Instance().characterManager.getAvailableChars(BattleManager.Instance().currentWave);
        List<Dialogue> potentialCommenters = new List<Dialogue>();
        foreach (BattleCharacter charComment in availableChars)
        {
            List<GSDialogue> dialogueOptions;
            if (IsAvailableForDialogue(charComment, associatedCharacter, commentType, out dialogueOptions))
            {
                potentialCommenters.Add(new Dialogue(charComment, dialogueOptions));
            }
        }

        if (potentialCommenters.Count > 0)
        {
            Dialogue commenter = potentialCommenters[Random.Range(0, potentialCommenters.Count)];
            return commenter;
        }

        return null;
    }

    /// <summary>
    /// Responders come from the commenter's allies, or from its enemies for negative response
    /// types. A candidate is skipped unless at least one of the commenter's lines is available
    /// toward it, and the commenter never answers itself.
    /// </summary>
    private Dialogue FindResponse(Dialogue comment, GSDialogue.DialogueType responseType)
    {
        Dictionary<int, BattleCharacter> filterGroup = BattleManager.Instance().characterManager.getAllies(comment.m_BattleCharacter, BattleManager.Instance().currentWave);
        if (IsNegativeResponse(responseType))
        {
            filterGroup = BattleManager.Instance().characterManager.getEnemies(comment.m_BattleCharacter, BattleManager.Instance().currentWave);
        }

        List<Dialogue> potentialResponders = new List<Dialogue>();
        foreach (BattleCharacter charComment in filterGroup.Values)
        {
            bool relevantCommentOptionsExist = false;
            for (int i = 0; i < comment.m_DialogueOptions.Count; i++)
            {
                if (GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[i], comment.m_BattleCharacter, charComment))
                {
                    relevantCommentOptionsExist = true;
                    break;
                }
            }

            if (!relevantCommentOptionsExist)
            {
                continue;
            }

            if (charComment.character.unitID == comment.m_BattleCharacter.character.unitID)
            {
                continue; //don't respond yourself. too awkward.
            }

            List<GSDialogue> dialogueOptions;
            if (IsAvailableForDialogue(charComment, comment.m_BattleCharacter, responseType, out dialogueOptions))
            {
                potentialResponders.Add(new Dialogue(charComment, dialogueOptions));
            }
        }

        // After a responder is picked uniformly, the commenter's options are pruned in place to
        // the lines valid toward that responder, so the spoken comment fits the reply. At least
        // one survives, because the responder passed the same check above. The j-- keeps the index
        // correct after each RemoveAt.
        if (potentialResponders.Count > 0)
        {
            Dialogue responder = potentialResponders[Random.Range(0, potentialResponders.Count)];
            for(int j = 0; j < comment.m_DialogueOptions.Count; j++)
            {
                if(!GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[j], comment.m_BattleCharacter, responder.m_BattleCharacter))
                {
                    comment.m_DialogueOptions.RemoveAt(j);
                    j--;
                }
            }
            return responder;
        }

        return null;
    }

    /// <summary>
    /// A single roll in [0,1] is reused for every stage, so the chances are nested bands. The roll
    /// must be at most the global chance, then at most the type's chance times the global chance,
    /// and then the option bands are tested in list order. None means nothing should be said.
    /// </summary>
    private GSDialogue.DialogueType RollDialogue(GSDialogue.DialogueType requiredType, List<GSDialogue.DialogueType> dialogueTypeOptions = null)
    {
        float overallRoll = Random.Range(0.0f, 1.0f);
        string overallId = GLOBAL_ID_PREFIX + CHANCE_ID_SUFFIX;
        float overallChance = GSProperties.ByIdAsFloat(overallId);
        if (overallRoll > overallChance)
        {
            return GSDialogue.DialogueType.None; //overall failure
        }

        string requiredId = requiredType.ToString().ToLower() + CHANCE_ID_SUFFIX;
        float requiredChance = 1.0f;
        // For None only the global gate applies.
        if (requiredType != GSDialogue.DialogueType.None)
        {
            requiredChance = GSProperties.ByIdAsFloat(requiredId) * overallChance;
        }

        if (overallRoll > requiredChance)
        {
            return GSDialogue.DialogueType.None; //failed required chance
        }

        // Option chances are scaled down so their total never exceeds requiredChance. For example,
        // with required 0.4 and options 0.3 and 0.2 (sum 0.5), the factor is 0.8, the bands end at
        // 0.24 and 0.40, and a roll of 0.3 picks the second option. If the options sum to less
        // than required, rolls above their total fall through to requiredType.
        if (dialogueTypeOptions != null)
        {
            float optionPortion = 0.0f;
            foreach (GSDialogue.DialogueType optionType in dialogueTypeOptions)
            {
                string optionId = optionType.ToString().ToLower() + CHANCE_ID_SUFFIX;
                float optionChance = GSProperties.ByIdAsFloat(optionId);
                optionPortion += optionChance;
            }

            float usableOptionPortion = 0.0f;
            foreach (GSDialogue.DialogueType optionType in dialogueTypeOptions)
            {
                string optionId = optionType.ToString().ToLower() + CHANCE_ID_SUFFIX;
                float optionChance = GSProperties.ByIdAsFloat(optionId);
                // When optionPortion is zero, the division gives infinity for any positive
                // requiredChance, so Min clamps the factor to 1.
                float adjustedChance = optionChance * Mathf.Min(requiredChance / optionPortion, 1.0f);
                usableOptionPortion += adjustedChance;

                if (overallRoll <= usableOptionPortion + Core.Util.EPSILON)
                {
                    return optionType;
                }
            }
        }

        return requiredType;
    }

    /// <summary>
    /// History is newest first. The loop finds the largest window of recent entries that still
    /// leaves at least one option unused, then removes every option found in that window. For
    /// example, with history [A,B,C] and options {A,B}, windows 3 and 2 cover both options, window
    /// 1 leaves B, so A is removed. If no window works, the index stays 0 and nothing is removed,
    /// so a non-empty list is never emptied.
    /// </summary>
    private void FilterOutRecentlyUsedDialogueOptions(List<GSDialogue> dialogueOptions, int unitID)
    {
        int newestAvailableIndex = 0;
        for (int i = this.m_DialogueHistory[unitID].Count; i > 0; i--)
        {
            bool removedAll = true;
            for (int j = 0; j < dialogueOptions.Count; j++)
            {
                bool recentlyUsed = false;
                for (int k = 0; k < i; k++)
                {
                    if (dialogueOptions[j].m_IDHash == this.m_DialogueHistory[unitID][k].m_IDHash)
                    {
                        recentlyUsed = true;
                    }
                }

                if (!recentlyUsed)
                {
                    removedAll = false;
                }
            }

            if (!removedAll)
            {
                newestAvailableIndex = i;
                break;
            }
        }

        for (int j = 0; j < dialogueOptions.Count; j++)
        {
            for (int k = 0; k < newestAvailableIndex; k++)
            {
                if (dialogueOptions[j].m_IDHash == this.m_DialogueHistory[unitID][k].m_IDHash)
                {
                    dialogueOptions.RemoveAt(j);
                    j--;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The list must be non-empty; every caller's list comes from a successful
    /// IsAvailableForDialogue, and FindResponse pruning keeps at least one entry. A unit seen for
    /// the first time gets an empty history and skips filtering.
    /// </summary>
    private GSDialogue SelectDialogueOption(List<GSDialogue> dialogueOptions, int unitID)
    {
        if (this.m_DialogueHistory.ContainsKey(unitID))
        {
            FilterOutRecentlyUsedDialogueOptions(dialogueOptions, unitID);
        }
        else
        {
            this.m_DialogueHistory.Add(unitID, new List<GSDialogue>());
        }

        //totalWeight is the sum of all weights
        float totalWeight = 0;
        foreach (GSDialogue p in dialogueOptions)
        {
            totalWeight += p.m_Weight;
        }

        //step is a random number in the range of the sum of all weights
        float step = Random.Range(0f, totalWeight);

        //try finding step within the weights...
        float currentWeight = 0;
        // Fallback if the loop never breaks, for example when all weights are zero. With weights 1
        // and 3 the total is 4, and a step of 2.5 passes the first sum of 1 and stops at 4,
        // picking the second option.
        GSDialogue result = dialogueOptions[0];
        foreach (GSDialogue p in dialogueOptions)
        {
            currentWeight += p.m_Weight;
            //...if the weight is greater, select that option
            if (step < currentWeight)
            {
                result = p; //note that this equation never resolves to true when step = 0 and when weight = 0
                break; //we don't want to reevaluate the loop after we have found the proper element
            }
        }

        //update history
        this.m_DialogueHistory[unitID].Insert(0, result);
        int cullIndex = m_DialogueHistory[unitID].Count - MAX_HISTORY_COUNT;
        if (cullIndex > 0)
        {
            m_DialogueHistory[unitID].RemoveRange(MAX_HISTORY_COUNT, cullIndex);
        }

        return result;
    }

    private void StartDialogue(Dialogue dialogue, bool isResponse = false)
    {
        if (!s_Enabled)
        {
            return;
        }

        // History is updated inside the selection, so a chosen line with empty text still counts
        // as recently used even though nothing is shown.
        GSDialogue selectedOption = SelectDialogueOption(dialogue.m_DialogueOptions, dialogue.m_BattleCharacter.character.unitID);
        if (selectedOption == null || Str.IsEmpty(selectedOption.m_LocalizedText))
        {
            return;
        }

        // Availability is not rechecked here. A responder is therefore chosen before the comment
        // is displayed, and the pair overload shows both back to back.
        if (isResponse)
        {
            m_ResponseDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, selectedOption.m_LocalizedText, RESPONSE_DURATION, RESPONSE_DELAY);
        }
        else
        {
            m_CommentDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, selectedOption.m_LocalizedText, COMMENT_DURATION, 0.0f);
        }
    }

    /// <summary>
    /// The comment shows immediately and the response shows after RESPONSE_DELAY on its own panel.
    /// </summary>
    private void StartDialogue(Dialogue comment, Dialogue response)
    {
        StartDialogue(comment, false);
        StartDialogue(response, true);
    }
}
