using UnityEngine;
using UnityEngine.UI;
using System;

public partial class HeroWindow : MonoBehaviour
{
    public virtual void LoadHero(GSCharacter character)
    {
        Debug.Log("[HERO WINDOW TEST] loading character: " + character.id);

        // start new load key
        m_CurrentLoadKey = m_NextLoadKey++;

        // destroy current hero
        if (m_HeroObject != null)
        {
            Destroy(m_HeroObject);
        }

        // define callback after load completes
        int loadKey = m_CurrentLoadKey;
        Action<GameObject> onHeroInstantiated = (heroObject) => { 
            OnHeroInstantiated(heroObject, loadKey);
        };

        // load hero model
        MenuModelLoader.Unload3DModel(m_ClassID);
        m_ClassID = character.classID;
        MenuModelLoader.Load3DModel(character.classID, m_HeroModelAnchor, Vector3.zero, Quaternion.Euler(0, 150, 0), 2f,
                                    m_HeroWindowCamera, gameObject, onHeroInstantiated);
    }

    private void OnHeroInstantiated(GameObject heroObject, int loadKey)
    {
        // load cancelled (out of date key)
        if (loadKey != m_CurrentLoadKey)
        {
            Debug.Log("[HERO WINDOW TEST] load canceled due to out of date load key.");

            Destroy(heroObject);
        }
        // load completed
        else
        {
            // clear load key
            m_CurrentLoadKey = -1;

            // cache hero object
            m_HeroObject = heroObject;

            // clean up name
            m_HeroObject.name = "unit3dmodel";

            // get battle character used to modify positioning
            BattleChar battlechar = m_HeroObject.GetComponentInChildren<BattleChar>(true);

            // height based on local position knowing transform.position x and z are 0, as well as unity BattleChar offsets
            // minimum height is used to override older assets with incorrect height (from bad BattleChar data in prefab)
            float height = Mathf.Max(5.5f, battlechar.fixedLowerHeight + battlechar.fixedUpperHeight);
            m_HeroObject.transform.localPosition = Vector3.up * (battlechar.verticalMenuOffset - height);

            // rotation offset
            m_HeroObject.transform.localRotation *= Quaternion.Euler(battlechar.menuRotationOffset);
        }
    }

    void Update()
    {
        // play spinner when no object or we're loading
        if (!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, true);
        }
        // deactivate spinner when we're not loading
        else if (m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, false);
        }
    }

    void OnDisable()
    {
        // clear load key used to cancel instantiation of old heroes
        m_CurrentLoadKey = -1;

        // delete object to prevent unique guid from it's child being a button elsewhere
        if (m_HeroObject != null)
        {
            Debug.Log("[HERO WINDOW TEST] destroyed hero on close.");

            Destroy(m_HeroObject);
        }

        // unload hero model
        MenuModelLoader.Unload3DModel(m_ClassID);
    }
}
