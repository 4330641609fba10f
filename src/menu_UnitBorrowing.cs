/*
 * Lists shared units from the borrowing manager's cache, sorted by display power from highest to
 * lowest, and passes the chosen unit to a caller-supplied callback before closing. Setup stores
 * the restriction, borrow type, user type and callback, which the button handlers read later.
 * Resetting a lender's unit asks for confirmation at a crown cost and checks the crown balance
 * again. If the player can pay, it refreshes the matching list item; otherwise it opens an
 * out-of-crowns menu. The rules button keeps a scale tween playing until it is clicked once, and
 * that state is saved as a 0/1 player preference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tweening;

/// <summary>
/// Menu for choosing a shared unit to borrow.
/// </summary>
public partial class menu_UnitBorrowing : GameMenu, IGameMenu
{
    /// <summary>
    /// Stored as an int under a fixed key, and any stored value other than 1 reads as not seen.
    /// </summary>
    private bool RulesButtonClicked
    {
        get 
        {
            return BlitzPlayerPrefs.GetInt("UNIT_BORROWING_RULES_SEEN", 0) == 1;
        }
        set
        {
            BlitzPlayerPrefs.SetInt("UNIT_BORROWING_RULES_SEEN", value == false ? 0 : 1);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Sets the village top bar flags when the menu is hidden, and ChangeTopConfig sets a
        // different combination of them.
        VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
    }

    public override void Initialize()
    {
        // Requests the friends' tower borrow data with no completion callback, so nothing here
        // waits for the result.
        UnitBorrowingManager.Instance.GetFriendsBorrowedUnitData(BorrowedUnitData.BorrowType.Tower, null);

        m_RulesButton.onClick.AddListener( OnRulesButtonClicked );
        m_FindFriendsButton.onClick.AddListener( OnFindFriendsButtonClicked );
        m_RequestUnitButton.onClick.AddListener( OnRequestUnitButtonClicked );
    }

    public override bool DestroyOnClose()
    {
        // Returning false keeps the menu object after it closes, which is why Setup clears the
        // list, the empty-state panels and the request flag on every call.
        return false;
    }

    public void ChangeTopConfig()
    {
        VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, true);
    }

    public void Setup(CharacterRestriction restriction, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, IEnumerable<int> ignoreUnitIDs, Action<SharedUnit> onUnitChosen)
    {
        m_Restriction = restriction;
        m_BorrowType = borrowType;
        m_UserType = userType;
        m_OnUnitChosenCallback = onUnitChosen;

        m_ScrollBox.Clear();
        m_UnitBorrowPrefab.SetActive(false);
        m_NoFriendsContainer.SetActive(false);
        m_NoUnitsContainer.SetActive(false);
        // Lets the player send one new unit request for each Setup.
        m_UnitRequested = false;

        UIDesaturater.SetDesaturated(m_RequestUnitButton.gameObject, false);
        
        // The unit IDs to ignore are turned into user IDs, and those users are left out of the
        // cached list.
        int[] ignore = UnitBorrowingManager.Instance.GetSharedUserIDs(m_UserType, ignoreUnitIDs);
        var cachedSharedUnits = UnitBorrowingManager.Instance.GetCachedSharedUnits(m_UserType, m_Restriction, ignore);

        CreateListItems(cachedSharedUnits);

        // Highlight the rules button until it has been seen once
        if (RulesButtonClicked == false)
        {
            var tween = m_RulesButton.GetComponent<ScaleTween>();
            if (tween != null)
                tween.PlayForward();
        }
    }

    void CreateListItems(SharedUnit[] sharedUnits)
    {
        // When the list is empty, only one panel shows: the no-friends panel if the friend count
        // is zero, otherwise the no-units panel. When units exist, neither panel shows.
        m_NoFriendsContainer.SetActive(sharedUnits.Length == 0 && FriendManager.Instance.FriendCount == 0);
        m_NoUnitsContainer.SetActive(sharedUnits.Length == 0 && FriendManager.Instance.FriendCount > 0);

        m_ScrollBox.Clear();
        List<BorrowUnitDataSource> dataSources = new List<BorrowUnitDataSource>();
        for (int i = 0; i < sharedUnits.Length; i++)
        {
            SharedUnit sharedUnit = sharedUnits[i];
            dataSources.Add(new BorrowUnitDataSource(sharedUnit, m_BorrowType, OnBorrowButtonClicked, OnResetButtonClicked));
        }
        // Compares y with x, so the list comes out in descending order; for example, powers 120,
        // 300 and 50 become 300, 120, 50.
        dataSources.Sort((x, y) => y.SharedUnit.ToCharacter().displayPower.CompareTo(x.SharedUnit.ToCharacter().displayPower));

        m_ScrollBox.AddItems(dataSources, m_UnitBorrowPrefab, false);
    }
    
    private void OnRulesButtonClicked()
    {
        if (RulesButtonClicked == false)
        {
            var tween = m_RulesButton.GetComponent<ScaleTween>();
            if (tween != null)
                tween.Stop();

            RulesButtonClicked = true;
        }
    }

    private void OnFindFriendsButtonClicked()
    {
        VillageManager.Instance.OpenMenu<menu_Friends>(VillageManager.MenuType.Menu_Friends, (menu) =>
        {
            menu.Setup();
            menu.OpenSearchTab();
        });
    }

    private void OnRequestUnitButtonClicked()
    {
        // The tooltip opens on every click, but the request is sent only while m_UnitRequested is
        // false, and the button is then greyed out.
        Tooltip.Get().OpenTooltip("UnitBorrowing_UnitRequestSent");

        if (m_UnitRequested == false)
        {
            m_UnitRequested = true;
            UnitBorrowingManager.Instance.RequestUnit(m_UserType, m_Restriction, null);
            UIDesaturater.SetDesaturated(m_RequestUnitButton.gameObject, true);
        }
    }

    private void OnBorrowButtonClicked(SharedUnit sharedUnit)
    {
        // The callback is optional, and the menu closes whether or not one was given.
        if (m_OnUnitChosenCallback != null)
            m_OnUnitChosenCallback(sharedUnit);
        CloseMenu();
    }

    private void OnResetButtonClicked(SharedUnit sharedUnit)
    {
        GSConfirmationPopupData confirmationData = GSStaticData<GSConfirmationPopupData>.ByID("UnitBorrowing_RefreshConfirm");
        
        int cost = GSUnitBorrowData.GetCrownRefreshCost(m_BorrowType, sharedUnit.UserType);

        PopupManager.Instance().NewConfirmationPopup(confirmationData, () =>
        {
            OnResetConfirmed(sharedUnit);
        }, null, cost);
    }

    private void OnResetConfirmed(SharedUnit sharedUnit)
    {
        int cost = GSUnitBorrowData.GetCrownRefreshCost(m_BorrowType, sharedUnit.UserType);

        // The cost is recomputed after confirmation and compared with the current crown balance,
        // and an exact balance is enough to pay.
        if (cost <= CurrencyManager.getCurrency(LocalUser.CurrencyEnum.crowns))
        {
            UnitBorrowingManager.Instance.RefreshBorrow(sharedUnit.UserID, m_BorrowType, sharedUnit.UserType, () => OnRefreshComplete(sharedUnit));
        }
        else
        {
            VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, (menu) =>
            {
                menu.Setup(cost);
            });
        }
    }

    private void OnRefreshComplete(SharedUnit sharedUnit)
    {
        // Matches on the lender's UserID, and if no item matches, nothing is refreshed.
        listItem_BorrowUnit item = m_ScrollBox.FindListItem<listItem_BorrowUnit>(match =>
        {
            return match.SharedUnit.UserID == sharedUnit.UserID;
        });
        if (item != null)
            item.Refresh();
    }
}
