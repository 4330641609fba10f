using System.Collections.Generic;
using UnityEngine;

// The battle banter: the comment and response panels, the lines each unit said last, the idle and
// wave transition comment timers, and whether a battle action has finished.
public partial class DialogueManager
{
    private partial class Dialogue
    {
        public BattleCharacter m_BattleCharacter;
        public List<GSDialogue> m_DialogueOptions;
    }

    private static DialogueManager s_Singleton;

    [SerializeField]
    private DialoguePanel m_CommentDialoguePanel;
    [SerializeField]
    private DialoguePanel m_ResponseDialoguePanel;

    private Dictionary<int, List<GSDialogue>> m_DialogueHistory = new Dictionary<int, List<GSDialogue>>();
    private bool m_ActionFinished;
    private bool m_InTransition;
    private float m_TransitionTimer;
    private float m_TransitionCommentTime;
    private bool m_IsIdle;
    private float m_IdleTimer;
    private float m_IdleCommentTime;
}
