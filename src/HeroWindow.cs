/*
 * Shows one character's 3D model in a menu window. LoadHero starts an asynchronous load through
 * MenuModelLoader and tags it with an increasing key, so only the most recent request's model is
 * kept and stale arrivals are destroyed. While a load is pending (m_CurrentLoadKey at 0 or above),
 * Update zooms the loading spinner in, then out once the key is back to -1. Disabling the window
 * cancels pending loads and destroys and unloads the shown model.
 */
using UnityEngine;
using System;

public class HeroWindow : MonoBehaviour
{
    [SerializeField]
    Transform m_HeroModelAnchor;

    [SerializeField]
    Camera m_HeroWindowCamera;

    [SerializeField]
    GameObject m_LoadingSpinner;

    GameObject m_HeroObject;

    int m_CurrentLoadKey = -1;
    int m_NextLoadKey;
    int m_ClassID;

    public virtual void LoadHero(GSCharacter character)
    {
        Debug.Log("[HERO WINDOW TEST] loading character: " + character.id);

        // Two quick calls get keys 0 and 1. When model 0 arrives it no longer matches key 1, so it
        // is destroyed.
        m_CurrentLoadKey = m_NextLoadKey++;

        if(m_HeroObject != null)
        {
            Destroy(m_HeroObject);
        }

        int loadKey = m_CurrentLoadKey;
        Action<GameObject> callback = (GameObject heroObject) => {
            OnHeroInstantiated(heroObject, loadKey);
        };

        // Unloads the previously shown class before m_ClassID is overwritten.
        MenuModelLoader.Unload3DModel(m_ClassID);

        m_ClassID = character.classID;

        MenuModelLoader.Load3DModel(character.classID, m_HeroModelAnchor, Vector3.zero, Quaternion.Euler(0f, 150f, 0f), 2f, m_HeroWindowCamera, gameObject, callback);
    }

    private void OnHeroInstantiated(GameObject heroObject, int loadKey)
    {
        if(loadKey != m_CurrentLoadKey)
        {
            Debug.Log("[HERO WINDOW TEST] load canceled due to out of date load key.");
            Destroy(heroObject);
            return;
        }

        m_CurrentLoadKey = -1;
        m_HeroObject = heroObject;
        m_HeroObject.name = "unit3dmodel";

        BattleChar battleChar = m_HeroObject.GetComponentInChildren<BattleChar>(true);
        // The model is lowered by at least 5.5 units, or by its two fixed heights if their sum is
        // larger, and then raised by its menu offset.
        float groundOffset = Mathf.Max(5.5f, battleChar.fixedLowerHeight + battleChar.fixedUpperHeight);
        m_HeroObject.transform.localPosition = Vector3.up * (battleChar.verticalMenuOffset - groundOffset);
        m_HeroObject.transform.localRotation *= Quaternion.Euler(battleChar.menuRotationOffset);
    }

    void Update()
    {
        if(!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, true);
        }
        else if(m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, false);
        }
    }

    void OnDisable()
    {
        m_CurrentLoadKey = -1;
        if(m_HeroObject != null)
        {
            Debug.Log("[HERO WINDOW TEST] destroyed hero on close.");
            Destroy(m_HeroObject);
        }

        MenuModelLoader.Unload3DModel(m_ClassID);
    }
}
