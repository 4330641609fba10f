/*
 * Runs a boss introduction for a battle. SetupBoss finds or loads the intro controller for the
 * boss and fills the name plate panel. SetupIntro hands the boss to the controller, turns idle
 * breaks off and hides the battle HUD. StartIntro sets the flags that let Update run. Update
 * counts time, shows the name panel once the controller's delay has passed, and restores the HUD
 * and idle breaks when the controller reference reads as null. The instance is exposed through a
 * static set in Awake and cleared in OnDestroy.
 */
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class IntroManager : MonoBehaviour
{
    public static IntroManager Get()
    {
        return s_Singleton;
    }

    private void OnDestroy()
    {
        s_Singleton = null;
    }

    public static bool IsFinished()
    {
        // While a manager exists and m_IntroStarted is false, this returns false even if no
        // controller was ever loaded.
        return s_Singleton == null || (s_Singleton.m_IntroStarted && s_Singleton.m_IntroController == null);
    }

    public void SetupBoss(BattleCharacter boss)
    {
        m_Boss = boss.gameObject;

        // With a test prefab assigned, nothing is loaded here and SetupIntro creates the
        // controller. When no intro is configured for the boss id, the method returns before
        // m_IntroStarted and the panel are touched.
        if(m_IntroTestPrefab == null)
        {
            m_IntroController = LoadIntroController(boss.character.id);
            if (m_IntroController == null)
                return;
        }

        // Cleared so IsFinished reports false until StartIntro runs.
        m_IntroStarted = false;

        //Resource Portrait
        GSCharacter bossEntry = GSCharacter.ByClassID(boss.character.classID);

        if (m_BossIntroPanel == null)
        {
            Debug.LogError(gameObject.name + "." + GetType().Name + ".SetupBoss: Boss intro panel is null.");
            return;
        }
        m_BossIntroPortrait.SetSprite(bossEntry.image, false);
        // The boss name goes into the first Text component found under the panel.
        UnityEngine.UI.Text nameText = m_BossIntroPanel.GetComponentInChildren<UnityEngine.UI.Text>();
        if(nameText != null)
        {
            nameText.text = bossEntry.localizedDisplayName;
        }
    }

    public void SetupIntro()
    {
        // Returns early unless SetupBoss has stored a boss and a controller is held.
        if (m_Boss == null || m_IntroController == null)
            return;

        // Timer and flags are reset here, but Update does nothing with them until StartIntro sets
        // m_IntroActive.
        m_IntroTimer = 0.0f;
        m_IntroActive = false;
        m_NamePlate = false;

        if(m_IntroTestPrefab != null)
        {
            m_IntroController = Instantiate(m_IntroTestPrefab);
        }
        m_IntroController.Setup(m_Boss);
        // Idle breaks stay off until Update sees the controller gone.
        IdleBreak.s_IdleBreaksOff = true;
        if(m_BattleHUD != null)
        {
            m_BattleHUD.SetActive(false);
        }
    }

    public void StartIntro()
    {
        if (m_IntroController != null)
        {
            m_IntroController.StartIntro();
        }

        // m_IntroActive enables Update's per-frame work, and m_IntroStarted lets IsFinished report
        // true once the controller is gone.
        m_IntroActive = true;
        m_IntroStarted = true;
    }

    /// <summary>
    /// Looks up in two steps: the id selects a GSBossIntro entry, whose introController names a
    /// bundle asset that is then instantiated. An unknown id returns null without logging, while a
    /// missing entry or asset returns null with an error.
    /// </summary>
    private IntroController LoadIntroController(string id)
    {
        //Check entry exists
        if (!GSStaticData<GSBossIntro>.IDExists(id))
        {
            return null;
        }

        GSBossIntro bossIntro = GSStaticData<GSBossIntro>.ByID(id);
        if(bossIntro == null)
        {
            Debug.LogError("IntroManager.SetupBoss: Could not find an intro controller for the id \"" + id + "\" in GSBossIntro.");
            return null;
        }

        //Instantiate intro controller.
        GameObject introControllerObject = DMBundleUtil.LoadAsset<GameObject>(bossIntro.introController);
        if(introControllerObject == null)
        {
            Debug.LogError("IntroManager.SetupBoss: Could not find an asset with the name \"" + bossIntro.introController + "\".");
            return null;
        }

        return Instantiate(introControllerObject).GetComponent<IntroController>();
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    private void Update()
    {
        if (!m_IntroActive)
            return;

        m_IntroTimer += Time.deltaTime;

        //End Of Intro
        if (m_IntroController == null)
        {
            // A destroyed controller compares equal to null and marks the end of the intro.
            // Clearing m_IntroActive makes this restore step run only once.
            IdleBreak.s_IdleBreaksOff = false;
            if (m_BattleHUD != null)
            {
                m_BattleHUD.SetActive(true);
            }
            m_BossIntroPanel.SetActive(false);
            m_IntroActive = false;
            return;
        }

        //Name Plate
        if (!m_NamePlate && m_IntroTimer > m_IntroController.m_NamePlateDelay)
        {
            // The name plate is shown on the first frame the timer passes the controller's
            // m_NamePlateDelay, and m_NamePlate stops it being shown again.
            m_BossIntroPanel.SetActive(true);
            m_NamePlate = true;
        }

    }
}
