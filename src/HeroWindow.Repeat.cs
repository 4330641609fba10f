/*
 * Shows a hero's 3D model in a menu window, where model loading is asynchronous and newer requests
 * replace older ones. LoadHero issues a fresh load key, destroys the current model, unloads the
 * previous class model and requests the new one. OnHeroInstantiated keeps a result only if its key
 * is still current, then resets the key to -1 and positions the model. Update shows the loading
 * spinner while a key is pending, and OnDisable cancels any pending load and releases the model.
 */
using System;
using UnityEngine;

public partial class HeroWindow : MonoBehaviour
{
    public virtual void LoadHero(GSCharacter character)
    {
        Debug.Log("[HERO WINDOW TEST] loading character: " + character.id);

        // Each call takes a new key. Example: loads for A and then B get keys 3 and 4, so A's
        // callback arrives with 3, fails the check and is destroyed.
        m_CurrentLoadKey = m_NextLoadKey++;
        if (m_HeroObject != null)
        {
            GameObject.Destroy(m_HeroObject);
        }

        // The key is copied into a local so the lambda captures this call's value, not the field,
        // which later calls overwrite.
        int loadKey = m_CurrentLoadKey;
        Action<GameObject> loadCallback = (heroObject) =>
        {
            OnHeroInstantiated(heroObject, loadKey);
        };

        MenuModelLoader.Unload3DModel(m_ClassID);
        m_ClassID = character.classID;
        MenuModelLoader.Load3DModel(character.classID, m_HeroModelAnchor,
                Vector3.zero, Quaternion.Euler(0, 150f, 0),
                2f, m_HeroWindowCamera, this.gameObject, loadCallback);
    }

    private void OnHeroInstantiated(GameObject heroObject, int loadKey)
    {
        if (loadKey != m_CurrentLoadKey)
        {
            Debug.Log("[HERO WINDOW TEST] load canceled due to out of date load key.");

            GameObject.Destroy(heroObject);

            // Early out load key is out of date.
            return;
        }

        // -1 means no load is pending, which makes Update hide the spinner.
        m_CurrentLoadKey = -1;
        m_HeroObject = heroObject;
        m_HeroObject.name = "unit3dmodel";
        BattleChar battleChar = m_HeroObject.GetComponentInChildren<BattleChar>(true);
        // The height is at least 5.5. Example: lower 2 + upper 2.5 = 4.5 is raised to 5.5, so with
        // verticalMenuOffset 1 the model sits at y = -4.5.
        float centeringHeight = Mathf.Max(5.5f, battleChar.fixedLowerHeight + battleChar.fixedUpperHeight);
        m_HeroObject.transform.localPosition = Vector3.up * (battleChar.verticalMenuOffset - centeringHeight);
        m_HeroObject.transform.localRotation *= Quaternion.Euler(battleChar.menuRotationOffset);
    }

    private void Update()
    {
        if (!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, true);
        }
        else if (m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, false);
        }
    }

    private void OnDisable()
    {
        // Resetting the key makes any callback still in flight fail the key check and destroy its
        // object.
        m_CurrentLoadKey = -1;
        if (m_HeroObject != null)
        {
            Debug.Log("[HERO WINDOW TEST] destroyed hero on close.");
            GameObject.Destroy(m_HeroObject);
        }

        MenuModelLoader.Unload3DModel(m_ClassID);
    }
}
