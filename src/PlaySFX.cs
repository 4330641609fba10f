/*
 * Plays the configured audio event once on start, unless it is empty.
 */
using UnityEngine;

public partial class PlaySFX : MonoBehaviour
{
    private void Start()
    {
        if(audioEvent != string.Empty)
            Singleton<AudioManager>.Instance.PlaySoundAndForget(audioEvent);
    }
}
