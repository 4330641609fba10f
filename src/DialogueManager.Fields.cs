using System.Collections.Generic;
using UnityEngine;

// DialogueManager's fields (the methods are in DialogueManager.cs).
public partial class DialogueManager
{
    // A hero that may speak, with the lines it may say.
    private partial class Dialogue
    {
        public BattleCharacter m_BattleCharacter;
        public List<GSDialogue> m_DialogueOptions;
    }

    private static DialogueManager s_Singleton;

    // The comment's speech bubble and the reply's.
    [SerializeField]
    private DialoguePanel m_CommentDialoguePanel;
    [SerializeField]
    private DialoguePanel m_ResponseDialoguePanel;

    // The lines each hero (by unit id) said last, newest first, so they are not said again soon.
    private Dictionary<int, List<GSDialogue>> m_DialogueHistory = new Dictionary<int, List<GSDialogue>>();

    // While the player idles: a comment once m_IdleTimer passes m_IdleCommentTime.
    private bool m_IsIdle;
    private float m_IdleTimer;
    private float m_IdleCommentTime;
    // Between waves: a comment at m_TransitionCommentTime into the transition.
    private bool m_InTransition;
    private float m_TransitionTimer;
    private float m_TransitionCommentTime;
    // The acting character's action has ended.
    private bool m_ActionFinished;
}
