/*
 * Provides a developer menu that adds gear fragments, essences and forge dust to the current user,
 * or removes all of them, through the server. Init runs on the first enable only. It fills two
 * dropdowns from item categories and wires the buttons. Each action builds a list of AddItemObj
 * entries, with a positive typed quantity to add or the negated owned count to remove, and passes
 * it to AddItems. AddItems sets m_WaitingForResponse and disables every child selectable until
 * OnResponseReceived clears the flag, re-enables them and re-reads the three quantity labels from
 * BlitzHelper.currentUser.items. While the flag is set, the handlers return early and the menu
 * refuses to close.
 */
using System.Collections.Generic;
using ServerObjects;
using UnityEngine.UI;

public partial class menu_DevGear : GameMenu
{
    protected override void OnEnable()
    {
        base.OnEnable();
        Init();
    }

    public override void CloseMenu()
    {
        // Close requests are ignored while a request is in flight; the menu can close only after
        // OnResponseReceived clears the flag.
        if (m_WaitingForResponse)
        {
            return;
        }

        base.CloseMenu();
    }

    private void Init()
    {
        // The guard keeps listeners from being added again on later enables; otherwise one click
        // would send several requests.
        if (m_Initialized)
        {
            return;
        }

        SetupFragments();
        SetupEssences();
        SetupForgeDust();

        m_Initialized = true;
    }

    private void AddItems(List<ServerManager.AddItemObj> items)
    {
        // Both the flag and the disabled controls block another submission until the response
        // arrives.
        m_WaitingForResponse = true;
        SetSelectablesInteractable(false);
        ServerManager.Instance.SendMSG_addItems(items, OnResponseReceived);
    }

    private void OnResponseReceived(ServerObj_Response response)
    {
        // The response content is not inspected; the labels are simply re-read from the user's
        // item dictionary.
        m_WaitingForResponse = false;
        SetSelectablesInteractable(true);

        UpdateCurrentFragmentText(m_FragmentsDropdown.value);
        UpdateCurrentEssenceText(m_EssencesDropdown.value);
        UpdateForgeDustText();
    }

    private void SetSelectablesInteractable(bool interactable)
    {
        // Passing true also toggles selectables on inactive children.
        var selectables = GetComponentsInChildren<Selectable>(true);
        var length = selectables.Length;
        for (var i = 0; i < length; i++)
        {
            selectables[i].interactable = interactable;
        }
    }

    #region GEAR FRAGMENTS
    private void SetupFragments()
    {
        // Options are built in the same order as m_FragmentItems, so a dropdown index can index
        // that list directly.
        m_FragmentItems = GSItem.ByCategoryId(29);
        var options = new List<Dropdown.OptionData>();

        var length = m_FragmentItems.Count;
        for (var i = 0; i < length; i++)
        {
            options.Add(new Dropdown.OptionData(m_FragmentItems[i].localizedDisplayName));
        }

        m_FragmentsDropdown.options.Clear();
        m_FragmentsDropdown.options = options;
        // The value-changed listener is added after this assignment, so the label is set by the
        // explicit call at the end.
        m_FragmentsDropdown.value = 0;

        m_AddSelectedFragmentButton.onClick.AddListener(OnAddSelectedFragmentButtonClicked);
        m_AddAllFragmentsButton.onClick.AddListener(OnAddAllFragmentsButtonClicked);
        m_EmptySelectedFragmentButton.onClick.AddListener(OnEmptySelectedFragmentButtonClicked);
        m_EmptyAllFragmentsButton.onClick.AddListener(OnEmptyAllFragmentsButtonClicked);

        m_FragmentsDropdown.onValueChanged.AddListener(OnFragmentDropdownValueChanged);
        UpdateCurrentFragmentText(0);
    }

    private void OnFragmentDropdownValueChanged(int index)
    {
        UpdateCurrentFragmentText(index);
    }

    private void OnAddSelectedFragmentButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        // If parsing fails, quantity stays 0, so empty or non-numeric input sends nothing. A
        // negative entry such as "-5" passes and is sent as -5.
        int.TryParse(m_FragmentsInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        var itemId = m_FragmentItems[m_FragmentsDropdown.value].ID;
        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(itemId, quantity)
        });
    }

    private void OnAddAllFragmentsButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        int.TryParse(m_FragmentsInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        // Every fragment gets the same amount: input 10 with four fragments sends four entries of
        // 10 each.
        var items = new List<ServerManager.AddItemObj>(m_FragmentItems.Count);
        var length = m_FragmentItems.Count;
        for (var i = 0; i < length; i++)
        {
            items.Add(new ServerManager.AddItemObj(m_FragmentItems[i].ID, quantity));
        }

        AddItems(items);
    }

    private void OnEmptySelectedFragmentButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        var itemId = m_FragmentItems[m_FragmentsDropdown.value].ID;
        // TryGetValue leaves 0 for an item the user does not hold, and the check below then sends
        // nothing.
        BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);

        if (quantity == 0)
        {
            return;
        }

        // The owned count is negated, so holding 7 sends -7 for that item.
        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(itemId, -quantity)
        });
    }

    private void OnEmptyAllFragmentsButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        // Fragments the user does not hold are skipped. If none are held, AddItems is still called
        // with an empty list.
        var items = new List<ServerManager.AddItemObj>(m_FragmentItems.Count);
        var length = m_FragmentItems.Count;
        for (var i = 0; i < length; i++)
        {
            var itemId = m_FragmentItems[i].ID;
            int quantity = 0;
            BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);
            if (quantity == 0)
            {
                continue;
            }

            items.Add(new ServerManager.AddItemObj(itemId, -quantity));
        }

        AddItems(items);
    }

    private void UpdateCurrentFragmentText(int index)
    {
        var itemId = m_FragmentItems[index].ID;
        int quantity = 0;
        // An item missing from the dictionary shows as "Quantity: 0".
        BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);

        m_CurrentFragmentsText.text = string.Format("Quantity: {0}", quantity);
    }
    #endregion

    #region GEAR ESSENCES
    private void SetupEssences()
    {
        // Mirrors SetupFragments for the essence category, with its own dropdown, input, buttons
        // and label.
        m_EssenceItems = GSItem.ByCategoryId(30);
        var options = new List<Dropdown.OptionData>();

        var length = m_EssenceItems.Count;
        for (var i = 0; i < length; i++)
        {
            options.Add(new Dropdown.OptionData(m_EssenceItems[i].localizedDisplayName));
        }

        m_EssencesDropdown.options.Clear();
        m_EssencesDropdown.options = options;
        m_EssencesDropdown.value = 0;

        m_AddSelectedEssenceButton.onClick.AddListener(OnAddSelectedEssenceButtonClicked);
        m_AddAllEssencesButton.onClick.AddListener(OnAddAllEssencesButtonClicked);
        m_EmptySelectedEssenceButton.onClick.AddListener(OnEmptySelectedEssenceButtonClicked);
        m_EmptyAllEssencesButton.onClick.AddListener(OnEmptyAllEssencesButtonClicked);

        m_EssencesDropdown.onValueChanged.AddListener(OnEssenceDropdownValueChanged);
        UpdateCurrentEssenceText(0);
    }

    private void OnEssenceDropdownValueChanged(int index)
    {
        UpdateCurrentEssenceText(index);
    }

    private void OnAddSelectedEssenceButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        // Same parsing rule as the fragment add: 0 or unparsable input returns without sending.
        int.TryParse(m_EssencesInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        var itemId = m_EssenceItems[m_EssencesDropdown.value].ID;
        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(itemId, quantity)
        });
    }

    private void OnAddAllEssencesButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        int.TryParse(m_EssencesInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        // Sends one entry per essence item, each with the same typed quantity.
        var items = new List<ServerManager.AddItemObj>(m_EssenceItems.Count);
        var length = m_EssenceItems.Count;
        for (var i = 0; i < length; i++)
        {
            items.Add(new ServerManager.AddItemObj(m_EssenceItems[i].ID, quantity));
        }

        AddItems(items);
    }

    private void OnEmptySelectedEssenceButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        var itemId = m_EssenceItems[m_EssencesDropdown.value].ID;
        // The selected essence's owned count is read here, and the negated count is sent below.
        BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);

        if (quantity == 0)
        {
            return;
        }

        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(itemId, -quantity)
        });
    }

    private void OnEmptyAllEssencesButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        // Builds removal entries only for essences the user holds, each negating the owned count.
        var items = new List<ServerManager.AddItemObj>(m_EssenceItems.Count);
        var length = m_EssenceItems.Count;
        for (var i = 0; i < length; i++)
        {
            var itemId = m_EssenceItems[i].ID;
            int quantity = 0;
            BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);
            if (quantity == 0)
            {
                continue;
            }

            items.Add(new ServerManager.AddItemObj(itemId, -quantity));
        }

        AddItems(items);
    }

    private void UpdateCurrentEssenceText(int index)
    {
        var itemId = m_EssenceItems[index].ID;
        int quantity = 0;
        BlitzHelper.currentUser.items.TryGetValue(itemId, out quantity);

        m_CurrentEssencesText.text = string.Format("Quantity: {0}", quantity);
    }
    #endregion

    #region GEAR FORGE DUST
    private void SetupForgeDust()
    {
        // Forge dust is a single fixed item, FORGE_DUST_ID, so it needs no dropdown.
        m_AddForgeDustButton.onClick.AddListener(OnAddForgeDustButtonClicked);
        m_EmptyForgeDustButton.onClick.AddListener(OnEmptyForgeDustButtonClicked);

        UpdateForgeDustText();
    }

    private void OnAddForgeDustButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        // Input that parses to 0 is ignored; other values, negative ones too, are sent unchanged.
        int.TryParse(m_ForgeDustInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(FORGE_DUST_ID, quantity)
        });
    }

    private void OnEmptyForgeDustButtonClicked()
    {
        if (m_WaitingForResponse)
        {
            return;
        }

        int quantity = 0;
        // Removal reads the current forge dust count and sends its negation, for example 30 held
        // sends -30.
        BlitzHelper.currentUser.items.TryGetValue(FORGE_DUST_ID, out quantity);

        if (quantity == 0)
        {
            return;
        }

        AddItems(new List<ServerManager.AddItemObj>(1)
        {
            new ServerManager.AddItemObj(FORGE_DUST_ID, -quantity)
        });
    }

    private void UpdateForgeDustText()
    {
        int quantity = 0;
        // Shows 0 when the user holds no forge dust entry.
        BlitzHelper.currentUser.items.TryGetValue(FORGE_DUST_ID, out quantity);

        m_CurrentForgeDustText.text = string.Format("Quantity: {0}", quantity);
    }
    #endregion
}
