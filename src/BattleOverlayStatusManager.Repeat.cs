/*
 * When enabled, each character available in the current wave is given a status bar in order. The
 * bar is placed over that character's head by projecting a world point onto the bar's top canvas.
 * Any bars left over are cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class BattleOverlayStatusManager : MonoBehaviour
{
    private void OnEnable()
    {
        BattleManager manager = BattleManager.Instance();
        int numChars = 0;
        foreach (BattleCharacter character in manager.characterManager.getAvailableChars(manager.currentWave))
        {
            m_StatusBars[numChars].SetBattleCharacter(character);
            // Adjust anchored position so it is above the BattleCharacter.
            Canvas parentCanvas = Core.Util.GetComponentInHighestParent<Canvas>(m_StatusBars[numChars].transform);
            // The overhead point is in world space. ProjectOntoCanvas turns it into a canvas
            // position, so the bar lines up with the character as the camera sees it at enable
            // time.
            Vector3 overheadPoint = character.battleChar.GetFixedOverheadPoint();
            m_StatusBars[numChars].transform.position = Core.Util.ProjectOntoCanvas(overheadPoint, parentCanvas);
            // The 33-unit nudge is added to anchoredPosition after the position is set, so it is
            // in the canvas's own units rather than world units.
            m_StatusBars[numChars].GetComponent<RectTransform>().anchoredPosition += Vector2.up * 33.0f; // Manually translate up a bit to cleanly appear over the head.
            numChars++;
        }
        // numChars now equals the number of bars that were assigned. Every bar from that index on
        // is cleared, so no bar keeps a character from an earlier enable.
        for(int i = numChars; i<m_StatusBars.Length;i++)
        {
            m_StatusBars[i].ClearBattleCharacter();
        }
    }
}
