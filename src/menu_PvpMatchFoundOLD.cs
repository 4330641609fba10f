/*
 * Shows a PvP opponent's team of up to three units and lets the player place three of their own
 * units into slots, each shown as a 3D model. UnitSelected moves a unit into the first free slot
 * or out of its slot. Update enables the fight button only while all three slots are filled and no
 * match has started. ButtonStartFight sends the start request, and ServerAllowBattleStart builds
 * the team from the slot unit IDs and starts the battle. OnEnable resets the slots and rebuilds
 * the unit list, while OnDisable destroys the models and unloads each loaded class's asset bundle.
 */
using System.Collections.Generic;
using UnityEngine;
using Maestro;
using ServerObjects;
using I2.Loc;
using Core.UI;
using SWS;
using UnityEngine.UI;
using UnityEngine.Events;
using Vexe.Runtime.Types;

public class menu_PvpMatchFoundOLD : GameMenu {

    // --DefenseSlot----------------------------------------------
    public class DefenseSlot
    {
        /// <summary>
        /// Key into the user's unit dictionary, used when the battle starts.
        /// </summary>
        public int m_UnitID;
        /// <summary>
        /// Null while the model is still loading.
        /// </summary>
        public GameObject m_Model;

        public DefenseSlot( int uID, GameObject model)
        {
            m_UnitID = uID;
            m_Model = model;

        }
    }

    pvpOppData m_CurrentOppData;
    /// <summary>
    /// Filled by DisplayMatchFound and passed as the enemy team when the battle starts.
    /// </summary>
    List<Character> m_CurrentEnemyUnits;
    public Text m_TxtOppName;
    public Text m_TxtHead;

    public Image m_ImgButtonGlow;
    /// <summary>
    /// Set on the first fight press and cleared only in OnEnable, so the button stays off after a
    /// start.
    /// </summary>
    bool m_MatchStarted = false;
    public Button m_ButtFight;

    [SerializeField] private ScrollBox m_HeroScrollBox;
    [SerializeField] private ScrollBox m_EnemyScrollBox;

    /// <summary>
    /// One entry per team slot, where null means empty. The slot index also picks the model's
    /// position in m_HeroPositions.
    /// </summary>
    private DefenseSlot[] m_HeroObjects = new DefenseSlot[3];
    public float m_CharacterScale = 1.0f;
    public float m_MaxCharacterHeight = 4f;
    public readonly Vector3[] m_HeroPositions = new Vector3[] { new Vector3(-4.78f, -0.8f, 9.88f),
        new Vector3(-1.84f, -0.8f, 9.88f),
        new Vector3(0.41f, -0.8f, 9.88f) };
    /// <summary>
    /// Stores class IDs in a set, so each bundle is unloaded once even when several units share a
    /// class.
    /// </summary>
    private HashSet<int> m_LoadedUnits = new HashSet<int>(); // Keeps track of loaded units so we can unload their bundles

    /// <summary>
    /// Builds an enemy list of at most three units. The opponent's listed defenders come first, in
    /// order, using each unit's stored exp. If fewer than three result, other units from the
    /// opponent's dictionary fill the rest, with experience computed by GSLevelExperience.total
    /// from level and rarity. Defender IDs missing from the dictionary are skipped.
    /// </summary>
    public void DisplayMatchFound( pvpOppData oppDataa)
    {
        var oppData = oppDataa;
        m_CurrentOppData = oppData;

        m_TxtOppName.text = ScriptLocalization.TXT_SCRIPTS_Options_User.ToLower() + " " +  oppData.userID;

        m_EnemyScrollBox.Clear();

        gameObject.SetActive( true );

        //make a list of all the options in order of importance
        //will also make a list of the units in this list

        m_CurrentEnemyUnits = new List<Character>();

        List<int> ourEnemies = new List<int>(); // Keep track of the enemy units that are in the list of defenders

        if ( m_CurrentOppData.pvpDefenders != null && m_CurrentOppData.pvpDefenders.Length > 0 )
        {            
            foreach ( int ourEnemy in m_CurrentOppData.pvpDefenders )
            {
                pvpUnitObj enemyUnit;
                if ( m_CurrentOppData.units.TryGetValue( ourEnemy, out enemyUnit ) ) // There is only one instance of each unit
                {
                    GSCharacter character = GSCharacter.ByClassID( enemyUnit.classID );
                    int experience = enemyUnit.exp;

                    Character u = Character.FromCharacter( character, experience, enemyUnit.unitID );
                    m_CurrentEnemyUnits.Add( u );
                    listItem_Unit i = listItem_Unit.Instantiate( u );
                    m_EnemyScrollBox.AddItem( i.GetComponent<RectTransform>() );

                    ourEnemies.Add( ourEnemy ); // Track that this enemy was already added
                    // Stops after three defenders.
                    if ( m_CurrentEnemyUnits.Count >= 3 ) break;
                }
            }
        }

        // Fill up the list with the remaining units
        foreach ( int unitID in m_CurrentOppData.units.Keys )
        {
            if ( ourEnemies.Contains( unitID ) ) continue; // Don't add extra copies
            if ( m_CurrentEnemyUnits.Count >= 3 ) break;

            pvpUnitObj enemyUnit = m_CurrentOppData.units[unitID];

            GSCharacter character = GSCharacter.ByClassID( enemyUnit.classID );
            int experience = GSLevelExperience.total( enemyUnit.level, character.rarity );

            Character u = Character.FromCharacter( character, experience, 0, enemyUnit.unitID );

            m_CurrentEnemyUnits.Add( u );
            listItem_Unit unitItem = listItem_Unit.Instantiate( u );
            m_EnemyScrollBox.AddItem( unitItem.GetComponent<RectTransform>() );
        }
        m_EnemyScrollBox.SetContentBoxScale(new Vector3(0.4f, 0.4f, 0.4f));
    }

    /// <summary>
    /// Ignored when there is no opponent data or a match has already started.
    /// </summary>
    public void ButtonStartFight()
    {
        if ( m_CurrentOppData == null || m_MatchStarted)
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_MatchStarted = true;
        m_ImgButtonGlow.gameObject.SetActive(false);
        m_ButtFight.interactable = false;

        int[] ourTeam = new int[m_HeroObjects.Length];
        for ( int i = 0; i < m_HeroObjects.Length; i++ ) ourTeam[i] = m_HeroObjects[i].m_UnitID;

        // Only the opponent's user ID is sent. The team is read from the slots later, in
        // ServerAllowBattleStart.
        ServerManager.Instance.SendMSG_pvpStartMatch( m_CurrentOppData.userID);
    }

    /// <summary>
    /// A selected unit leaves its slot, and an unselected one goes into the first free slot.
    /// </summary>
    public void UnitSelected( listItem_Unit selectedUnit)
    {
        if ( selectedUnit.IsSeleced() )
        {
            selectedUnit.SetSelected( false );
            RemoveModelFromSlot( selectedUnit.GetUnitInfo().unitID );
        }
        else
        {
            AddToModelSlot( selectedUnit );
        }
    }

    /// <summary>
    /// When all three slots are taken, nothing happens and the unit stays unselected.
    /// </summary>
    private void AddToModelSlot(listItem_Unit aUnit)
    {
        // Goes through all three indexes and will add any model it can
        for(int i = 0; i < m_HeroObjects.Length; i++){
            // The slot is taken and the unit marked at the tap, so a quick second tap while the
            // model still loads picks the next slot, or on the same unit empties this one again.
            if ( m_HeroObjects[i] == null)
            {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                int classID = aUnit.GetUnitInfo().classID;
                // The class ID is recorded so OnDisable can unload its bundle.
                m_LoadedUnits.Add( classID );
                DefenseSlot slot = new DefenseSlot( aUnit.GetUnitInfo().unitID, null );
                m_HeroObjects[i] = slot;
                aUnit.SetSelected( true );
                Singleton<LoadingManager>.Instance.ShowSmallLoad( 1f );
                // The model is placed at the slot's position, turned 150 degrees about the
                // vertical axis. The small loader stays up until the callback hides it.
                MenuModelLoader.Load3DModel( classID, VillageManager.Instance.m_CharacterCamera, m_HeroPositions[i], Quaternion.Euler( 0f, 150f, 0f ), 0.525f, this.GetComponentInParent<Canvas>().worldCamera, this.gameObject, (GameObject go) =>
                {
                    // i is the loop variable declared by the for statement. The break right after
                    // this ensures it still holds the chosen slot when the callback runs. A slot
                    // emptied while its model loaded does not keep the model.
                    if ( m_HeroObjects[i] == slot ) slot.m_Model = go;
                    else Destroy( go );
                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                } );                
                break;
            }
        }
    }

    /// <summary>
    /// Finds the first slot holding this unit ID, destroys its model and empties the slot.
    /// </summary>
    private void RemoveModelFromSlot( int unitID )
    {
        for ( int i = 0; i < m_HeroObjects.Length; i++ )
        {
            if (m_HeroObjects[i] != null && m_HeroObjects[i].m_UnitID == unitID)
            {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
                Destroy( m_HeroObjects[i].m_Model );
                m_HeroObjects[i] = null;
                break;
            }
        }
    }

    /// <summary>
    /// Empties every slot. A model still loading for one of them is destroyed when its callback
    /// finds the slot changed.
    /// </summary>
    private void ClearHeroModels()
    {
        for ( int i = 0; i < m_HeroObjects.Length; i++ )
        {
            if ( m_HeroObjects[ i ] != null )
            {
                Destroy( m_HeroObjects[ i ].m_Model );
                m_HeroObjects[ i ] = null;
            }
        }
    }

    private void Update()
    {
        //see if the user is ready to start the match
        bool allFilled = true;
        // A slot whose model is still loading already counts as filled.
        for (int i = 0; i < m_HeroObjects.Length; i++)
        {
            if ( m_HeroObjects[i] == null ) allFilled = false;
        }

        // The button is flipped only when its state differs from the slots, so the glow and the
        // interactable flag change together.
        if ( m_ButtFight.interactable && !allFilled)
        {
            m_ImgButtonGlow.gameObject.SetActive(false);
            m_ButtFight.interactable = false;
        }
        else if (!m_ButtFight.interactable && allFilled && !m_MatchStarted )
        {
            // m_MatchStarted keeps the button off after a start request, even while all slots are
            // filled.
            m_ImgButtonGlow.gameObject.SetActive(true);
            m_ButtFight.interactable = true;
        }
    }

    /// <summary>
    /// Refuses to start when no enemies were built.
    /// </summary>
    public void ServerAllowBattleStart(int pvpID)
    {
        if ( m_CurrentEnemyUnits == null || m_CurrentEnemyUnits.Count <= 0 )
        {
            Debug.LogError( "[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies." );
            return;
        }

        List<Character> friendliesList = new List<Character>();

        foreach ( var heroSlot in m_HeroObjects )
        {
            // Each slot's unit ID is looked up in the user's units, and at most three friendlies
            // are taken.
            friendliesList.Add( BlitzHelper.currentUser.units[heroSlot.m_UnitID] );
            if ( friendliesList.Count >= 3 ) break;
        }

        BattleStart.StartMultBattle( friendliesList, m_CurrentEnemyUnits, null, pvpID, m_CurrentOppData );
    }

    /// <summary>
    /// Resets the match flag and the slots, then fills the list with one item per user unit.
    /// base.OnEnable runs last, after the list is ready.
    /// </summary>
    void OnEnable()
    {
        this.m_MatchStarted = false;
        this.ClearHeroModels();
        this.m_ImgButtonGlow.color = Color.blue;
        this.m_TxtHead.text = "CHOOSE TEAM";
        m_HeroScrollBox.Clear();

        foreach ( Character character in BlitzHelper.currentUser.units.Values )
        {
            var unit = listItem_Unit.Instantiate( character );
            // unit is declared inside the loop, so each listener is bound to its own item.
            unit.GetComponent<ButtonBehaviour>().onClick.AddListener( () => this.UnitSelected( unit ) );
            m_HeroScrollBox.AddItem( unit.GetComponent<RectTransform>() );
        }
        m_HeroScrollBox.SetContentBoxScale(new Vector3(0.83f, 0.83f, 1.0f));

        base.OnEnable();
    }

    void OnDisable()
    {
        this.ClearHeroModels();
        // Runs after the models are destroyed.
        foreach ( int classID in this.m_LoadedUnits )
        {
            Singleton<ABM>.Instance.unloadPrefabsAssetBundle( GSCharacter.ByClassID( classID ).resourceName );
        }
        base.OnDisable();
    }

    /// <summary>
    /// Sets the buff flag on the first Animator under the object. A null object, or one without an
    /// Animator, is ignored.
    /// </summary>
    void PlayCharacterBuffAnim(GameObject go)
    {
        if ( go == null ) return;
        Animator animator = go.GetComponentInChildren<Animator>();
        if ( animator != null )
        {
            animator.SetBool( BattleChar.ANIMATOR_TRIGGER_GETBUFF, true );
        }
    }
}
