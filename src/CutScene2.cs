using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Example of usage:
///
/// when the attack hits the target, the battle system should invoke a cutscene via:
///
///     targetCharacter.GetComponent<CutScene2>().startCutScene();
///
/// this allows for sophisticated cutscene to be enabled/implemented
/// i.e. multiple camera moves vs single camera move.
/// </summary>
public partial class CutScene2 : MonoBehaviour {

    [Serializable]
    public class CutSceneData {
        public AnimationClip clip;
        public float fov;
        public float blendInDuration;
        public float delay;
        public float negativeDelay;
        public AttachType attachTo;
        public bool attachAsChild;
    }

    private void SetupFades() {
        List<FadeBehaviour.FadeTarget> fadeTargetsTmp = new List<FadeBehaviour.FadeTarget>();
        GameObject[] chars = FindObjectsOfType<BattleChar>().Select(x => x.gameObject).ToArray();
        foreach( GameObject character in chars)
        {
            
            List<Renderer> charRenderersTmp = new List<Renderer>();
            // Only objects tagged "Character" are faded; uninvolved characters are matched by
            // instance ID.
            if (character.tag != "Character")
            {
                continue;
            }
            // skip if this character is involved in the cutscene
            if (involvedCharacters.Exists(x => x.GetInstanceID() == character.GetInstanceID()))
            {
                continue;
            }
            charRenderersTmp.AddRange(character.GetComponentsInChildren<Renderer>());
            // retrieve all 'renderer' that make up the body of the character
            Renderer[] charRenderers = charRenderersTmp.ToArray();

            // find all fadeable objects
            foreach( Renderer charRenderer in charRenderers)
            {
                // this is to remove particle systems that are children to a paticular object
                // particle systesn cannot receive alpha information in a similar manner to
                // materials. As such there is nothing we can do with them, so ignore
                if (charRenderer.GetType() == typeof(ParticleSystemRenderer)) { continue; }
                // Each access to Renderer.materials returns instanced copies, so every read here
                // creates new materials.
                for (int i = 0; i < charRenderer.materials.Length; ++i) {
                    Material mat = charRenderer.materials[i];
                    if (!mat.HasProperty("_Color")) { continue; }
                    // Materials that are already fully transparent are left out, so fading back in
                    // cannot make them visible.
                    if (Core.Util.Approximately(mat.color.a, 0.0f)) { continue; }
                    fadeTargetsTmp.Add(new FadeBehaviour.FadeTarget(charRenderer, i, FadeBehaviour.DEFAULT_FADE_SHADER));
                }
            }            
        }
        fades = fadeTargetsTmp.ToArray();
    }

    /// <summary>
    /// start programming the cutscene
    /// </summary>
    public void startCutScene() {
        StartCoroutine(doCutScene());
    }

    private bool IsDead(FadeBehaviour.FadeTarget fadeTarget) {
        if (fadeTarget == null) { return false; }
        FadeBehaviour fadeBehaviour = fadeTarget.GetFadeBehaviour();
        if (fadeBehaviour == null) { return false; }
        BattleChar battleChar = fadeBehaviour.GetComponent<BattleChar>();
        if(battleChar == null)
        {
            Debug.LogError(string.Format("{0}.CutScene.IsDead: FadeBehaviour does not have a battleChar script on it.", fadeBehaviour.name));
            return false;
        }
        return battleChar.IsAnimatorDead();       
    }
    
    /// <summary>
    /// makes characters fade out
    /// </summary>
    private void FadeCharactersOut() {
        if( cutSceneData.Length <= 0) { return; }
        // Example: a blend-in of 0.9 s gives fade arguments of 0.0, 0.3 and 0.6, taken from the
        // first section's blend-in duration only.
        details = new FadeBehaviour.FadeDetails(details, 0.0f, cutSceneData[0].blendInDuration / 3.0f, cutSceneData[0].blendInDuration * 2.0f / 3.0f);

        foreach (FadeBehaviour.FadeTarget fadeTarget in fades)
        {
            if(fadeTarget == null) { continue; }
            // Dead characters are not faded, in either direction.
            if (IsDead(fadeTarget)) { continue; }
            fadeTarget.StartFade(details);
        }

        if (BattleUIManager.Instance() != null)
        {            
            BattleUIManager.Instance().hideAllOverheadPanels();
        }
    }
    
    /// <summary>
    /// make characters fade in
    /// </summary>
    private void FadeCharactersIn() {
        // Uses the same one-third and two-thirds split as the fade-out, but based on
        // blendOutDuration.
        details = new FadeBehaviour.FadeDetails(details, 0.0f, blendOutDuration / 3.0f, blendOutDuration * 2.0f / 3.0f);

        foreach (FadeBehaviour.FadeTarget fadeTarget in fades)
        {
            if (fadeTarget == null) { continue; }
            if (IsDead(fadeTarget)) { continue; }
            fadeTarget.StartFade(fadeTarget.InstantiateReverseFade(details));
        }

        if (BattleUIManager.Instance() != null)
        {            
            BattleUIManager.Instance().showAllOverheadPanels();
        }
    }

    /// <summary>
    /// all cutscene logic goes here
    /// </summary>
    IEnumerator doCutScene() {
        // fetch all materials from the other characters and setup fade behaviour to make
        // said characters fade in and out.
        if ( fadeCharactersOut) {
            SetupFades();
        }

        // delay if set
        if (delay > Core.Util.SUPER_LOW_PRECISION_EPSILON) {
            WaitForSeconds waitForSeconds = new WaitForSeconds( delay );
            yield return waitForSeconds;
        }

        // make surrounding characters fade out
        FadeCharactersOut();

        // make shift 3d camera usable
        cutsceneCameraLocator  = new GameObject("CutScene_Camera_Locator").transform;
        cutsceneCameraLocator.parent = transform;
        cutsceneCameraLocator.localEulerAngles = Vector3.zero;
        cutsceneCameraLocator.localPosition = Vector3.zero;

        // add an animation component to the locator
        Animation animation = cutsceneCameraLocator.gameObject.AddComponent<Animation>();
        animation.playAutomatically = false;

        // get camera instance
        CameraMovementController cam = CameraMovementController.Instance();
        cam.SetupAnimation( this );

        // for each cutscene section
        for( int i = 0; i < cutSceneData.Length; i++) {

            // fetch attach object
            Transform target = GetAttachedTransform(cutSceneData[i]);

            // assign as child or attach to where the camera should start
            if (cutSceneData[i].attachAsChild)
            {
                // The cutscene object itself is moved under the target, so later sections parent
                // relative to the new attachment.
                transform.SetParent(target, true);
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                transform.rotation = fixedRotation;
            }
            transform.position = target.position;

            // work out if character is mirrored
            isMirrored = IsMirrored(target);

            // add clip to animation component
            animation.AddClip(cutSceneData[i].clip, "camClip");
            // Every section reuses the clip name "camClip", so each AddClip replaces the previous
            // clip under that name.
            animation.Play("camClip");

            // wait until the end of the frame
            yield return new WaitForEndOfFrame();

            // blend in to fov desired
            cam.BlendFOV(cutSceneData[i].fov, cutSceneData[i].blendInDuration, true );

            // blend in to animation
            cam.BlendInToAnimation( new Core.SimpleTransform( cam.transform ), cutSceneData[i].blendInDuration );

            // wait until animation clip has finished
            Coroutine coroutine = StartCoroutine(WaitForAnimation(animation));
            yield return coroutine;
        }

        // automatically revert back to normal state
        FadeCharactersIn();
        cam.BlendFOV( cam.GetBaseFOV(), blendOutDuration, true );
        // isDone stops OnDestroy from restoring the fades and FOV a second time.
        isDone = true;
    }

    private bool IsMirrored(Transform target) {
        BattleChar bc = target.GetComponent<BattleChar>();
        if (bc != null) {
            return bc.GetAnimator().transform.localScale.z < 0.0f;
        }

        Animator an = target.GetComponent<Animator>();
        if (an != null) {
            return an.transform.localScale.z < 0.0f;
        }

        Debug.LogError(string.Format("{0}.CutScene2.IsMirrored: Target {1} does not have an animator or battleChar.", gameObject.name, target.name));
        return false;
    }

    private Transform GetAttachedTransform(CutSceneData csd) {
        if (csd.attachTo == AttachType.Character) {
            return charTransform;
        } else if (csd.attachTo == AttachType.Target) {
            return targetTransform;
        }
        return null;
    }

    /// <summary>
    /// waits while the animation is playing
    /// </summary>
    IEnumerator WaitForAnimation(Animation animation) {
        // Waits at least one frame before testing isPlaying, even if the clip has already stopped.
        do {
            yield return null;
        } while (animation.isPlaying == true);
    }

    void OnDestroy() {
        // Restores faded characters and camera FOV if the object is destroyed in the middle of a
        // cutscene.
        if (!isDone) {
            FadeCharactersIn();
            CameraMovementController cam = CameraMovementController.Get();
            cam.BlendFOV(cam.GetBaseFOV(), blendOutDuration, true);
        }
    }


}
