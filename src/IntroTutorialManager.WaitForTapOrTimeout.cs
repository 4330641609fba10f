/*
 * Coroutine that waits in unscaled real time for a new primary-button press or the timeout,
 * ignoring input during an initial unskippable delay.
 */
using System.Collections;
using UnityEngine;

public partial class IntroTutorialManager : MonoBehaviour {
    IEnumerator WaitForTapOrTimeout(float durationSeconds, float nonSkipableDuration) {
        float startTime = Time.realtimeSinceStartup;

        if (nonSkipableDuration > 0f) {
            yield return new WaitForSecondsRealtime(nonSkipableDuration);
        }

        // Wait out any press already held, so a held button doesn't count as a tap.
        while (Input.GetMouseButton(0) && Time.realtimeSinceStartup - startTime < durationSeconds) {
            yield return null;
        }

        // The timeout counts from startTime, so the unskippable delay uses part of it: duration 5
        // with delay 2 leaves 3 seconds to tap.
        while (!Input.GetMouseButtonDown(0) && Time.realtimeSinceStartup - startTime < durationSeconds) {
            yield return null;
        }
    }
}
