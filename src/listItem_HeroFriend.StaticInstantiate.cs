/*
 * Builds a friend list item from a prefab loaded from Resources and fills its level text, portrait
 * and progress bar from the given unit. A click looks up the current user's own character with the
 * same class ID and opens the hero info menu for it. Instantiate is the setup path, so the click
 * handler depends on the m_StaticCharacter it stores.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_HeroFriend : MonoBehaviour
{
    #region Unity Lifecycle

    private void Awake()
    {
        // The handler reads m_StaticCharacter only at click time, so it can be registered here
        // before Instantiate fills the fields.
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    #endregion // Unity Lifecycle

    public static listItem_HeroFriend Instantiate( Unit unitInfo, int friendLvl, float fProgress )
    {
		listItem_HeroFriend heroFriend = Object.Instantiate( Resources.Load<listItem_HeroFriend>( "UI/ListItems/listItem_Friend" ) );
        heroFriend.m_TxtFriendLvl.text = friendLvl.ToString();
        heroFriend.m_StaticCharacter = GSCharacter.ByClassID( unitInfo.classID );
        heroFriend.m_CharacterPortrait.InitializeStaticCharacter( heroFriend.m_StaticCharacter );
        heroFriend.m_ExpBar.SetCurrentFill( fProgress );        
        // Kept only so FriendLvl can return the level passed in. The label above holds the same
        // number as text.
        heroFriend.m_Level = friendLvl;
        return heroFriend;
    }

    public int FriendLvl 
    { 
        get 
        { 
            return m_Level; 
        } 
    }

    #region Button Event Handling

    private void OnButtonClicked()
    {
        Character uCharFriend = BlitzHelper.currentUser.GetUnitByClassID( m_StaticCharacter.classID );
        // The lookup uses the current user's roster rather than the unit passed to Instantiate, so
        // a class the user doesn't own makes the click do nothing.
        if( uCharFriend != null )
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>( VillageManager.MenuType.Menu_HeroInfo, delegate( Menu_HeroInfo menu )
            {
                menu.Setup( uCharFriend );
            });
        }
    }

    #endregion // Button Event Handling
}
