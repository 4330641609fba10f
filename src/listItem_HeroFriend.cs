/*
 * Shows a hero's friendship entry: the level number, a static portrait chosen by class ID, and a
 * progress bar. Clicking it looks up the current user's unit of that class and opens the hero info
 * menu for it. Setup must run before a click, because the click reads the class stored there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class listItem_HeroFriend : MonoBehaviour
{
    void Awake()
    {
        // Subscribed once per instance in Awake, so repeated Setup calls do not add more
        // listeners.
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Unit unitInfo, int friendLvl, float fProgress)
    {
        m_TxtFriendLvl.text = friendLvl.ToString();

        m_StaticCharacter = GSCharacter.ByClassID(unitInfo.classID);
        m_CharacterPortrait.InitializeStaticCharacter(m_StaticCharacter);
        m_ExpBar.SetCurrentFill(fProgress);
        m_Level = friendLvl;
    }

    public int FriendLvl
    {
        get { return m_Level; }
    }

    void OnButtonClicked()
    {
        Character unit = BlitzHelper.currentUser.GetUnitByClassID(m_StaticCharacter.classID);

        // If the user has no unit of this class, the click does nothing.
        if (unit != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => {
                menu.Setup(unit, false);
            });
        }
    }
}
