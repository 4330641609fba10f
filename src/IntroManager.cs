/*
 * Runs the boss intro sequence and tracks whether it has finished, through a single instance that
 * Awake registers and OnDestroy clears. Callers are expected to call SetupBoss, then SetupIntro,
 * then StartIntro: SetupBoss loads or keeps an IntroController and fills the name plate,
 * SetupIntro hides the HUD and disables idle breaks, and StartIntro arms Update. Update shows the
 * name plate after the controller's delay and, once the controller object is destroyed, restores
 * the HUD and idle breaks. IsFinished reads the same state.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroManager : MonoBehaviour
{
    private static IntroManager s_Singleton = null;
    public static IntroManager Get()
    {
        return s_Singleton;
    }
    private void OnDestroy()
    {
        s_Singleton = null;
    }

    /// <summary>
    /// True when no manager exists, or when the intro has started and the controller has since been
    /// destroyed; Unity's overloaded null check treats a destroyed controller as null.
    /// </summary>
    public static bool IsFinished()
    {
        return s_Singleton == null || (s_Singleton.m_IntroStarted && s_Singleton.m_IntroController == null);
    }

    public GameObject m_BossIntroPanel;
    public SpriteSwapper m_BossIntroPortrait;
    public GameObject m_BattleHUD;

    [System.NonSerialized]
    public IntroController m_IntroTestPrefab;
    [System.NonSerialized]
    public GameObject m_Boss;

    private IntroController m_IntroController;
    private float m_IntroTimer;
    private bool m_IntroStarted;

    private bool m_IntroActive;
    private bool m_NamePlate;

    public void SetupBoss(BattleCharacter boss)
    {
        m_Boss = boss.gameObject;

        // With a test prefab assigned, no controller is loaded here; SetupIntro instantiates one
        // from the prefab instead.
        if(m_IntroTestPrefab == null)
        {
            m_IntroController = LoadIntroController(boss.character.id);

            if(m_IntroController == null)
            {
                return;
            }
        }

        // reset the started flag
        m_IntroStarted = false;

        GSCharacter character = GSCharacter.ByClassID(boss.character.classID);

        if(m_BossIntroPanel == null)
        {
            Debug.LogError(gameObject.name + "." + GetType().Name + ".SetupBoss: Boss intro panel is null.");
            return;
        }

        m_BossIntroPortrait.SetSprite(character.image, false);

        Text nameText = m_BossIntroPanel.GetComponentInChildren<Text>();

        if(nameText != null)
        {
            nameText.text = character.localizedDisplayName;
        }
    }

    public void SetupIntro()
    {
        // Returns early, leaving the HUD and idle breaks untouched, unless both a boss and a
        // controller exist.
        if(m_Boss == null || m_IntroController == null)
        {
            return;
        }

        // reset our flags
        m_IntroTimer = 0;
        m_IntroActive = false;
        m_NamePlate = false;

        // this is for testing. prefab controller gets replaced by instantiated override controller. still need the original
        // instance for testing new combinations though
        if(m_IntroTestPrefab != null)
        {
            // A fresh copy each call, so the test prefab itself is kept for later runs.
            m_IntroController = GameObject.Instantiate(m_IntroTestPrefab);
        }

        m_IntroController.Setup(m_Boss);

        // turn off idle breaks during the intro
        IdleBreak.s_IdleBreaksOff = true;

        // hide the hud during the intro
        if(m_BattleHUD != null)
        {
            m_BattleHUD.SetActive(false);
        }
    }

    public void StartIntro()
    {
        if(m_IntroController != null)
        {
            m_IntroController.StartIntro();
        }
        
        m_IntroActive = true;
        m_IntroStarted = true;
    }

    /// <summary>
    /// Returns null quietly when the boss ID has no intro entry, and logs an error when the entry
    /// or its prefab asset cannot be found.
    /// </summary>
    private IntroController LoadIntroController(string id)
    {
        if(!GSBossIntro.IDExists(id))
        {
            return null;
        }

        GSBossIntro gsBossIntro = GSBossIntro.ByID(id);

        if(gsBossIntro == null)
        {
            Debug.LogError("IntroManager.SetupBoss: Could not find an intro controller for the id \"" + id + "\" in GSBossIntro.");
            return null;
        }

        GameObject introPrefab = DMBundleUtil.LoadAsset<GameObject>(gsBossIntro.introController);

        if(introPrefab == null)
        {
            Debug.LogError("IntroManager.SetupBoss: Could not find an asset with the name \"" + gsBossIntro.introController + "\".");
            return null;
        }

        GameObject controllerInstance = GameObject.Instantiate(introPrefab);

        return controllerInstance.GetComponent<IntroController>();
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    private void Update()
    {
        if(!m_IntroActive)
        {
            return;
        }

        m_IntroTimer += Time.deltaTime;

        // The controller becoming null marks the end of the intro; this branch undoes everything
        // SetupIntro changed, then stops Update from doing further work.
        if(m_IntroController == null)
        {
            IdleBreak.s_IdleBreaksOff = false;

            if(m_BattleHUD != null)
            {
                m_BattleHUD.SetActive(true);
            }

            m_BossIntroPanel.SetActive(false);
            m_IntroActive = false;

            return;
        }

        // For example, with a delay of 1.5, the panel is shown on the first frame whose
        // accumulated time exceeds 1.5 seconds, and only once per intro.
        if(!m_NamePlate && m_IntroTimer > m_IntroController.m_NamePlateDelay)
        {
            m_BossIntroPanel.SetActive(true);
            m_NamePlate = true;
        }
    }
}
