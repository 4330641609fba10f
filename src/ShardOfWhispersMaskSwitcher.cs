/*
 * A coroutine step that asks the character's mask handler to switch to m_MaskType and sets the
 * battle character's affinity strings to match. It then yields each frame until the handler
 * reports the switch has settled. A missing handler or BattleCharacter is logged and that part is
 * skipped. With no handler, the coroutine ends at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ShardOfWhispersMaskSwitcher : MonoBehaviour
{
    public IEnumerator PerformMaskSwitch(ActionController actionController)
    {
        ShardOfWhispersMaskHandler maskHandler = actionController.character.GetComponentInChildren<ShardOfWhispersMaskHandler>();
        if(maskHandler == null)
        {
            Debug.LogError("ShardOfWhispersMaskSwitcher.Awake: No mask handler script in character " + actionController.character.name + ".");
        }
        else
        {
            maskHandler.m_SetMaskType = m_MaskType;
        }

        BattleCharacter battleCharacter = actionController.character.GetComponent<BattleCharacter>();
        if (battleCharacter == null)
        {
            Debug.LogError("ShardOfWhispersMaskSwitcher.Awake: No battle character script on character " + actionController.character.name + ".");
        }
        else
        {
            battleCharacter.character.currentAffinity = m_MaskType.ToString();
            battleCharacter.character.localizedAffinity = LocUtil.LocalizeEnum(m_MaskType);
        }

        // IsSwitchingMasks is already true before the handler's Update picks up the new type, so
        // this loop does not exit on its first check.
        while(maskHandler != null && maskHandler.IsSwitchingMasks())
        {
            yield return null;
        }
    }
}
