/*
 * On enable, binds each status bar in turn to an available character of the current wave,
 * positions it on its canvas above that character, and clears the unused bars.
 */
using UnityEngine;
using Core;

public class BattleOverlayStatusManager : MonoBehaviour
{
    
    [SerializeField]
    private DMStatusBar[] m_StatusBars = new DMStatusBar[]{};

    private void OnEnable()
    {
        BattleManager mgr = BattleManager.Instance();

        int index = 0;

        // Bars are filled in array order, so there must be at least as many bars as characters.
        foreach (BattleCharacter bc in mgr.characterManager.getAvailableChars(mgr.currentWave))
        {
            m_StatusBars[index].SetBattleCharacter(bc);

            Vector3 overheadBattlePoint = bc.battleChar.GetFixedOverheadPoint(0f);
            Canvas parentCanvas = Core.Util.GetComponentInHighestParent<Canvas>(m_StatusBars[index].transform);
            m_StatusBars[index].transform.position = Util.ProjectOntoCanvas(overheadBattlePoint, parentCanvas, 0f);
            // This offset is applied after projection, so it is in canvas units.
            m_StatusBars[index].GetComponent<RectTransform>().anchoredPosition += Vector2.up * 33f;

            index += 1;
        }

        // Leftover bars are cleared so they show no character.
        for (int i = index; i < m_StatusBars.Length; i++)
        {
            m_StatusBars[i].ClearBattleCharacter();
        }
    }
}
