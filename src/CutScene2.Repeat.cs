/*
 * Runs a camera cutscene as a coroutine. It can collect the fadeable materials of uninvolved
 * characters, then waits an optional delay, fades those characters out and hides overhead panels.
 * It plays each CutSceneData clip in turn on an Animation attached to a new child locator, while
 * the camera controller blends its field of view and position into the animation. Afterwards the
 * characters fade back in, the field of view returns to its base value and isDone is set.
 * OnDestroy performs the same restoration when the cutscene is cut short.
 */
using UnityEngine;
using System.Collections;
using Core;

public partial class CutScene2 : MonoBehaviour
{
    [System.Serializable]
    public partial class CutSceneData
    {
        public CutSceneData()
        {
        }
    }

    /// <summary>
    /// Builds one fade target per material slot of each object tagged "Character" that carries
    /// BattleChar and is not in involvedCharacters. Particle renderers and materials without a
    /// _Color property are skipped, and the result replaces fades.
    /// </summary>
    void SetupFades()
    {
        var fadeTargets = new System.Collections.Generic.List<FadeBehaviour.FadeTarget>();

        BattleChar[] battleChars = FindObjectsOfType<BattleChar>();
        foreach( BattleChar battleChar in battleChars )
        {
            GameObject character = battleChar.gameObject;
            if (character.tag != "Character")
            {
                continue;
            }

            if (involvedCharacters.Exists(x => x.GetInstanceID() == character.GetInstanceID()))
            {
                continue;
            }

            Renderer[] renderers = character.GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renderers)
            {
                if (r.GetType() == typeof(ParticleSystemRenderer))
                {
                    continue;
                }

                for (int j = 0; j < r.materials.Length; j++)
                {
                    if (!r.materials[j].HasProperty("_Color"))
                    {
                        continue;
                    }

                    if (Util.Approximately(r.materials[j].color.a, 0.0f)) //if it's already transparent we don't need to bother.
                    {
                        continue;
                    }

                    fadeTargets.Add(new FadeBehaviour.FadeTarget(r, j, FadeBehaviour.DEFAULT_FADE_SHADER));
                }
            }
        }

        fades = fadeTargets.ToArray();
    }

    public void startCutScene()
    {
        StartCoroutine(doCutScene());
    }

    /// <summary>
    /// A null target, a missing FadeBehaviour, or a FadeBehaviour without BattleChar (which is
    /// logged) all count as alive, so those targets still fade.
    /// </summary>
    bool IsDead(FadeBehaviour.FadeTarget fadeTarget)
    {
        if( fadeTarget == null )
        {
            return false;
        }

        FadeBehaviour fade = fadeTarget.GetFadeBehaviour();
        if( fade == null)
        {
            return false;
        }

        BattleChar battleChar = fade.GetComponent<BattleChar>();
        if( battleChar == null )
        {
            Debug.LogError( string.Format( "{0}.CutScene.IsDead: FadeBehaviour does not have a battleChar script on it.", fade.name ) );
            return false;
        }

        return battleChar.IsAnimatorDead();
    }

    void FadeCharactersOut()
    {
        // With no sections the method returns before fading anything or hiding panels.
        if (cutSceneData.Length <= 0)
        {
            return;
        }

        // Fade timing is taken from the first section only, in thirds of its blendInDuration; e.g.
        // 0.9 gives 0.3 and 0.6.
        details = new FadeBehaviour.FadeDetails(details, 0.0f,
                                                cutSceneData[0].blendInDuration / 3,
                                                cutSceneData[0].blendInDuration * 2 / 3);

        for (int i = 0; i < fades.Length; i++)
        {
            if (fades[i] == null)
            {
                continue;
            }

            // Dead characters are neither faded out here nor faded back in later.
            if( IsDead(fades[i]) )
            {
                continue;
            }

            fades[i].StartFade(details);
        }

        if (BattleUIManager.Instance() != null)
        {
            BattleUIManager.Instance().hideAllOverheadPanels();
        }
    }

    void FadeCharactersIn()
    {
        // Fade-in uses thirds of blendOutDuration and plays a reversed fade built from the shared
        // details.
        details = new FadeBehaviour.FadeDetails(details, 0.0f, blendOutDuration / 3, blendOutDuration * 2 / 3);

        for (int i = 0; i < fades.Length; i++)
        {
            if (fades[i] == null)
            {
                continue;
            }

            if (IsDead(fades[i]))
                continue;

            fades[i].StartFade(fades[i].InstantiateReverseFade(details));
        }

        if (BattleUIManager.Instance() != null)
        {
            BattleUIManager.Instance().showAllOverheadPanels();
        }
    }

    IEnumerator doCutScene()
    {
        // When fadeCharactersOut is false, fades keeps whatever it already held, and both fade
        // passes work on that.
        if (fadeCharactersOut)
        {
            SetupFades();
        }

        if (delay > Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delay);
        }

        FadeCharactersOut();

        // The clips animate this locator, which sits at this object's origin, so clip motion is
        // relative to where the object is placed for each section.
        cutsceneCameraLocator = new GameObject("CutScene_Camera_Locator").transform;
        cutsceneCameraLocator.parent = transform;
        cutsceneCameraLocator.localEulerAngles = Vector3.zero;
        cutsceneCameraLocator.localPosition = Vector3.zero;

        Animation animation = cutsceneCameraLocator.gameObject.AddComponent<Animation>();
        animation.playAutomatically = false;

        CameraMovementController cameraController = CameraMovementController.Instance();
        cameraController.SetupAnimation(this);

        for (int i = 0; i < cutSceneData.Length; i++)
        {
            Transform targetTransform = GetAttachedTransform(cutSceneData[i]);

            // Parenting to the target and zeroing local rotation makes the section follow the
            // target's orientation; otherwise the object takes fixedRotation. In both cases it is
            // then moved to the target's position.
            if (cutSceneData[i].attachAsChild)
            {
                transform.parent = targetTransform;
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                transform.rotation = fixedRotation;
            }

            transform.position = targetTransform.position;

            isMirrored = IsMirrored(targetTransform);

            // Every section adds its clip under the same name, so Play always starts the current
            // section's clip.
            animation.AddClip(cutSceneData[i].clip, "camClip");

            animation.Play("camClip");

            yield return new WaitForEndOfFrame();

            cameraController.BlendFOV( cutSceneData[i].fov, cutSceneData[i].blendInDuration, true );

            cameraController.BlendInToAnimation(new SimpleTransform(cameraController.transform),
                                                cutSceneData[i].blendInDuration);

            // Sections run strictly one after another: the next one starts only once this clip
            // stops playing.
            yield return StartCoroutine(WaitForAnimation(animation));
        }

        FadeCharactersIn();

        cameraController.BlendFOV( cameraController.GetBaseFOV(), blendOutDuration, true );
    
        isDone = true;
    }

    /// <summary>
    /// A BattleChar's animator is checked first, then an Animator on the target itself. A negative
    /// z scale means mirrored, and a target with neither logs an error and counts as not mirrored.
    /// </summary>
    private bool IsMirrored( Transform target )
    {
        BattleChar character = target.GetComponent<BattleChar>();
        if( character != null )
        {
            return character.GetAnimator().transform.localScale.z < 0.0f;
        }

        Animator animator = target.GetComponent<Animator>();
        if( animator != null )
        {
            return animator.transform.localScale.z < 0.0f;
        }

        Debug.LogError( string.Format( "{0}.CutScene2.IsMirrored: Target {1} does not have an animator or battleChar.", this.gameObject.name, target.name ) );
        return false;
    }


    /// <summary>
    /// Attacker maps to charTransform and Target to targetTransform; any other value returns null.
    /// </summary>
    private Transform GetAttachedTransform( CutSceneData csd )
    {
        if (csd.attachTo == AttachType.Attacker)
        {
            return charTransform;
        }
        else if( csd.attachTo == AttachType.Target)
        {
            return targetTransform;
        }

        return null;
    }

    /// <summary>
    /// The do-while yields at least one frame before reading isPlaying.
    /// </summary>
    IEnumerator WaitForAnimation(Animation animation)
    {
        do
        {
            yield return null;
        } while (animation.isPlaying);
    }

    /// <summary>
    /// Restores the characters and field of view when the object is destroyed before doCutScene
    /// finished.
    /// </summary>
    void OnDestroy()
    {
        if (!isDone)
        {
            FadeCharactersIn();

            CameraMovementController.Get().BlendFOV( CameraMovementController.Get().GetBaseFOV(), blendOutDuration, true );
        }
    }
}
