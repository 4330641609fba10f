/*
 * Lists the current user's pets for one character in a grid, except the pets equipped to that
 * character. It keeps a saved sort order, a single selected pet with a glow, and a mass-sell mode.
 * m_ScrollBoxData (petID to item data) and m_ListItemPetIDs record which pets are in the scroll
 * box; CreateListItem and RemoveListItems keep both in step with the scroll box itself. While
 * enabled, the grid follows PetManager equip, upgrade and sell events. A tap selects a pet, opens
 * it in the pet info panel, and in mass-sell mode adds it to or removes it from the sell set.
 * Setup must come first, since it initialises the grid once and later only swaps the character.
 */
using System;
using System.Collections.Generic;
using BansheeGz.BGSpline.Curve;
using DB;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class submenu_Pets : GameMenu, IGameMenu
{
    public submenu_PetInfo petInfo
    {
        get
        {
            return m_PetInfo;
        }
    }

    public Character character
    {
        get
        {
            return m_Character;
        }
    }

    private int CurrentSortingIndex
    {
        get
        {
            // The index is read from player prefs on every access and defaults to 0, the sort by
            // level.
            return BlitzPlayerPrefs.GetInt(SORTING_INDEX_KEY, 0);
        }
        set
        {
            BlitzPlayerPrefs.SetInt(SORTING_INDEX_KEY, value);
        }
    }

    public submenu_Pets()
    {
        // The order of this array is the order the sort button cycles through, and adding an entry
        // extends the cycle because the modulo uses Length.
        m_SortingMethods = new PetSorting.SortingMethod[]
        {
            new PetSorting.SortingMethod(new Comparison<Pet>(PetSorting.CompareByLevel), "TXT_SCRIPTS_Pets_SortByLevel"),
            new PetSorting.SortingMethod(new Comparison<Pet>(PetSorting.CompareByRarity), "TXT_SCRIPTS_Pets_SortByRarity"),
            new PetSorting.SortingMethod(new Comparison<Pet>(PetSorting.CompareByRace), "TXT_SCRIPTS_Pets_SortByRace"),
            new PetSorting.SortingMethod(new Comparison<Pet>(PetSorting.CompareByNewest), "TXT_SCRIPTS_Pets_SortByNewest"),
            new PetSorting.SortingMethod(new Comparison<Pet>(PetSorting.CompareByEquipped), "TXT_SCRIPTS_Pets_SortByEquipped")
        };

        m_ScrollBoxData = new Dictionary<int, PetItemData>();
        m_ListItemPetIDs = new HashSet<int>();
        m_MassSellPets = new HashSet<Pet>();
    }

    private void Awake()
    {
        m_Canvas = GetComponentInParent<Canvas>();
    }

    protected override void OnEnable()
    {
        PetManager.OnPetEquipped += OnPetEquipped;
        PetManager.OnPetUpgraded += OnPetUpgraded;
        PetManager.OnPetSold += OnPetSold;

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        PetManager.OnPetEquipped -= OnPetEquipped;
        PetManager.OnPetUpgraded -= OnPetUpgraded;
        PetManager.OnPetSold -= OnPetSold;

        // Leaving the screen drops any pending mass-sell marks and closes the parent menu's pet
        // previews and pet info.
        CancelMassSell();

        menu_HeroCollections menuHeroCollections = GetComponentInParent<menu_HeroCollections>();

        if (menuHeroCollections != null)
        {
            menuHeroCollections.ClosePetPreviews();
            menuHeroCollections.ClosePetInfo();
        }

        base.OnDisable();
    }

    protected override void Update()
    {
        base.Update();

        if (m_MassSellIsActive && !m_MassSellConfirmIsActive)
        {
            // While marks are being chosen, a press outside the background rect cancels mass sell.
            // No cancel happens while the confirmation popup is open, so pressing its buttons does
            // not cancel.
            if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_BackgroundRect, Input.mousePosition, m_Canvas.GetWorldCamera()))
            {
                CancelMassSell();
            }
        }
    }

    public void Setup(Character character)
    {
        // On the first call, the grid is built from every pet not equipped to this character, the
        // saved sort is applied, and the tutorial story is run.
        if (!m_Initialized)
        {
            m_Character = character;
            InitializeInternal();

            UpdateMassSellState();

            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
            m_SortButtonText.text = m_SortingMethods[CurrentSortingIndex].localizedButtonText;

            StoryDB.DoTutorialStoryIfNotDone("Hero Pets", null);
        }
        else if (m_Character != character)
        {
            // When the character changes, the pets equipped to the old character were left out of
            // the list, so they are added back first, and then the new character's equipped pets
            // are removed. For example, if the old character has pets 5 and 9 and the new one has
            // 9 and 12, pets 5 and 9 are added, then 9 and 12 are removed, and pet 5 ends up
            // listed.
            Pet[] equippedPets = m_Character.GetAllEquippedPets();
            List<PetItemData> dataToAdd = new List<PetItemData>();

            for (int i = 0; i < equippedPets.Length; ++i)
            {
                PetItemData itemData = null;
                m_ScrollBoxData.TryGetValue(equippedPets[i].petID, out itemData);

                if (itemData == null)
                {
                    dataToAdd.Add(CreateListItem(equippedPets[i]));
                }
            }

            m_ScrollBox.AddItems(dataToAdd, m_ListItemPrefab, false);
            m_Character = character;
            // The list is fetched again because m_Character now points to the new character.
            equippedPets = m_Character.GetAllEquippedPets();
            RemoveListItems(equippedPets);
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
            UpdatePetListDisplay();
        }

        // The parent's pet previews are opened on every call, not only on the first one.
        GetComponentInParent<menu_HeroCollections>().OpenPetPreviews();
    }

    public void UpdatePetListDisplay()
    {
        // Only the items the scroll box currently shows are refreshed.
        m_ScrollBox.PerformActionOnEachVisibleData<listItem_CollectionPet>(delegate (listItem_CollectionPet item)
        {
            item.UpdateDisplay();
        });
    }

    public bool MassSellIsActive()
    {
        return m_MassSellIsActive;
    }

    public void OnPetEquipped(Pet pet)
    {
        // These public overloads supply a default source or selection flag for callers outside the
        // event subscriptions. OnPetUnequipped has no PetManager subscription in this class and is
        // only reached through this call.
        OnPetEquipped(pet, string.Empty);
    }

    public void OnPetUnequipped(Pet pet)
    {
        OnPetUnequipped(pet, false);
    }

    public void OnPetSold(Pet pet)
    {
        OnPetSold(pet, string.Empty);
    }

    public void DeselectSelectedPet()
    {
        if (m_SelectedItemData != null)
        {
            // The glow is reset both on the item data and on the shown item.
            m_SelectedItemData.GlowState = false;
            m_ScrollBox.PerformActionOnData(m_SelectedItemData, delegate (listItem_CollectionPet item)
            {
                item.SetGlowActive(false);
            });
            m_SelectedItemData = null;
        }
    }

    private void InitializeInternal()
    {
        // The flag check keeps the button listeners and the grid from being added a second time.
        if (!m_Initialized)
        {
            m_SortButton.onClick.AddListener(OnSortButtonClicked);
            m_MassSellButton.onClick.AddListener(OnMassSellButtonClicked);

            SetupGridList();

            m_Initialized = true;
        }
    }

    private void SetupGridList()
    {
        List<Pet> equippedPets = new List<Pet>(m_Character.GetAllEquippedPets());

        foreach (Pet pet in BlitzHelper.currentUser.pets.Values)
        {
            // Only pets equipped to this character are skipped, so pets equipped to other
            // characters still appear.
            if (equippedPets.Exists((Pet match) => match.petID == pet.petID))
            {
                continue;
            }

            // The return value is not needed here, because CreateListItem already stores the data,
            // and all of it is added to the scroll box in one batch below.
            CreateListItem(pet);
        }

        m_ScrollBox.AddItems<PetItemData>(new List<PetItemData>(m_ScrollBoxData.Values), m_ListItemPrefab, false);
    }

    private PetItemData CreateListItem(Pet pet)
    {
        // Pets the info panel reports as sold and pets already listed get no item, and null is
        // returned.
        if (!m_PetInfo.IsPetSold(pet.petID) && !m_ListItemPetIDs.Contains(pet.petID))
        {
            PetItemData itemData = new PetItemData(pet, this, OnPetTapped);

            m_ScrollBoxData.Add(pet.petID, itemData);
            m_ListItemPetIDs.Add(pet.petID);

            return itemData;
        }

        return null;
    }

    private void RemoveListItems(IEnumerable<Pet> pets)
    {
        List<ScrollBox2DataSource> itemsToRemove = new List<ScrollBox2DataSource>();

        foreach (Pet pet in pets)
        {
            PetItemData data = null;
            m_ScrollBoxData.TryGetValue(pet.petID, out data);

            if (data != null)
            {
                m_ScrollBoxData.Remove(data.Pet.petID);
                m_ListItemPetIDs.Remove(pet.petID);
                itemsToRemove.Add(data);
            }
        }

        // All removals go to the scroll box in one call.
        m_ScrollBox.RemoveMultiple(itemsToRemove);
    }

    private void OnPetEquipped(Pet pet, string source)
    {
        PetItemData itemData = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out itemData);

        if (itemData != null)
        {
            // An equipped pet cannot be sold, so it leaves the mass-sell set and the count on the
            // button is refreshed.
            if (m_MassSellPets.Remove(itemData.Pet))
            {
                UpdateMassSellButtonText();
            }

            RemoveListItems(new Pet[1] { itemData.Pet });
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
    }

    private void OnPetUnequipped(Pet pet, bool selectPet)
    {
        PetItemData itemData = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out itemData);

        // A pet that is not listed gets a new item and the list is sorted again. A pet that is
        // already listed (for example, one that was equipped to another character) only has its
        // display refreshed.
        if (itemData == null)
        {
            itemData = CreateListItem(pet);
            m_ScrollBox.AddItem(itemData, m_ListItemPrefab, false);
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
        else
        {
            m_ScrollBox.PerformActionOnData(itemData, delegate (listItem_CollectionPet item)
            {
                item.UpdateDisplay();
            });
        }

        // The previous selection always loses its glow. It is replaced by the unequipped pet when
        // selectPet is true, and otherwise cleared.
        if (m_SelectedItemData != null)
        {
            m_SelectedItemData.GlowState = false;
            m_ScrollBox.PerformActionOnData(m_SelectedItemData, delegate (listItem_CollectionPet item)
            {
                item.SetGlowActive(false);
            });
        }

        if (selectPet)
        {
            m_SelectedItemData = itemData;
            m_SelectedItemData.GlowState = true;
            m_ScrollBox.PerformActionOnData(m_SelectedItemData, delegate (listItem_CollectionPet item)
            {
                item.SetGlowActive(true);
            });
        }
        else
        {
            m_SelectedItemData = null;
        }
    }

    private void OnPetUpgraded(Pet pet, string source)
    {
        PetItemData itemData = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out itemData);

        if (itemData != null)
        {
            m_ScrollBox.PerformActionOnData(itemData, delegate (listItem_CollectionPet item)
            {
                item.UpdateDisplay();
            });
        }
    }

    private void OnPetSold(Pet pet, string source)
    {
        // Only pets that are in this list cause a removal and a sort.
        if (m_ScrollBoxData.ContainsKey(pet.petID))
        {
            RemoveListItems(new Pet[1] { pet });
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
    }

    private void OnPetTapped(Pet pet)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_PET);
        if (m_SelectedItemData != null)
        {
            m_SelectedItemData.GlowState = false;
            m_ScrollBox.PerformActionOnData(m_SelectedItemData, delegate (listItem_CollectionPet item)
            {
                item.SetGlowActive(false);
            });
        }

        // TryGetValue sets the selection to null when the tapped pet has no item in this list.
        m_ScrollBoxData.TryGetValue(pet.petID, out m_SelectedItemData);

        m_PetInfo.Setup(pet, m_Character);

        if (m_MassSellIsActive)
        {
            // In mass-sell mode, a tap both shows the pet's info and toggles its sell mark.
            ToggleMassSellForItem(m_SelectedItemData);
        }
    }

    private void OnSortButtonClicked()
    {
        // Clicks are ignored while m_IsSorting is set, and SortPets clears it when the animation
        // completes.
        if (!m_IsSorting)
        {
            // The index wraps around, so with five methods, index 4 moves to 0.
            CurrentSortingIndex = (CurrentSortingIndex + 1) % m_SortingMethods.Length;
            SortPets(m_SortingMethods[CurrentSortingIndex].comparison);
            m_SortButtonText.text = m_SortingMethods[CurrentSortingIndex].localizedButtonText;
        }
    }

    private void OnMassSellButtonClicked()
    {
        // The button works in three stages. The first press turns mass sell on and marks the
        // selected pet if it is unequipped. A press with marks opens the confirmation popup, and a
        // press with no marks turns mass sell off.
        if (!m_MassSellIsActive)
        {
            m_MassSellIsActive = true;

            if (m_SelectedItemData != null && m_SelectedItemData.Pet.equippedTo == null)
            {
                ToggleMassSellForItem(m_SelectedItemData);
            }
        }
        else if (m_MassSellPets.Count > 0)
        {
            m_MassSellConfirmIsActive = true;
            string title = ScriptLocalization.TXT_SCRIPTS_MassSellPetPopup_Title;
            string description = LocUtil.Localize("TXT_SCRIPTS_MassSellPetPopup_Description", m_MassSellPets.Count);
            string okText = ScriptLocalization.TXT_SCRIPTS_Pets_Sell.ToUpper();
            string cancelText = ScriptLocalization.TXT_UI_Generic_Cancel;
            Color okColor = ColorConstants.buttonYellow;
            Color cancelColor = ColorConstants.buttonRed;
            PopupManager.Instance().NewConfirmationPopup(title, description, okText, cancelText, OnMassSellConfirmed, OnMassSellCanceled, okColor, cancelColor);
        }
        else
        {
            m_MassSellIsActive = false;
        }

        UpdateMassSellState();
    }

    private void OnMassSellConfirmed()
    {
        m_MassSellConfirmIsActive = false;
        // The price must be taken before m_MassSellPets is cleared below.
        int cashForSell = GetMassSellPrice();
        Dictionary<int, long> currency = BlitzHelper.currentUser.currency;
        // The coins are credited and the list items are removed locally before the server
        // request, so the screen does not wait for the response.
        currency[(int)LocalUser.CurrencyEnum.coins] += cashForSell;
        CurrencyManager.updateCurrency(currency, "Mass Sell Pets");
        List<int> petIDs = new List<int>();
        List<Pet> soldPets = new List<Pet>();
        m_MassSellIsActive = false;

        foreach (Pet pet in m_MassSellPets)
        {
            petIDs.Add(pet.petID);
            soldPets.Add(pet);
        }

        RemoveListItems(soldPets);
        SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        m_MassSellPets.Clear();

        // When the server answers, the info panel is told if it is showing one of the removed
        // pets.
        ServerManager.Instance.SendMSG_villageSellPet(petIDs, delegate (ServerObj_Response response)
        {
            foreach (PetRemovedObj removedPet in response.petsRemoved)
            {
                if (m_PetInfo.GetPet().petID == removedPet.petID)
                {
                    m_PetInfo.OnMassSellConfirmed();
                }
            }
        });

        // With m_MassSellIsActive already false, this hides the mass-sell objects and puts the
        // button text back to plain sell.
        UpdateMassSellState();
    }

    private void OnMassSellCanceled()
    {
        m_MassSellConfirmIsActive = false;
        // Cancelling the popup leaves the confirm state and also clears every mark.
        CancelMassSell();
    }

    private void CancelMassSell()
    {
        // When mass sell is off, nothing happens, so it is safe to call this from OnDisable.
        if (m_MassSellIsActive)
        {
            m_MassSellIsActive = false;

            foreach (Pet sellPet in m_MassSellPets)
            {
                PetItemData itemData = null;
                m_ScrollBoxData.TryGetValue(sellPet.petID, out itemData);

                // The mark is cleared both on the stored data and on the shown item.
                itemData.MassSellState = false;
                m_ScrollBox.PerformActionOnData(itemData, delegate (listItem_CollectionPet item)
                {
                    item.SetMassSellState(false);
                });
            }

            m_MassSellPets.Clear();
            UpdateMassSellState();
        }
    }

    private void UpdateMassSellState()
    {
        foreach (GameObject obj in m_MassSellActiveObjects)
        {
            // Null entries in the object lists are skipped.
            if (obj != null)
            {
                obj.SetActive(m_MassSellIsActive);
            }
        }

        foreach (GameObject obj in m_MassSellInactiveObjects)
        {
            if (obj != null)
            {
                obj.SetActive(!m_MassSellIsActive);
            }
        }

        UpdateMassSellButtonText();
        // The pet info panel gets the same on or off state.
        m_PetInfo.OnMassSellActivated(m_MassSellIsActive);
    }

    private void UpdateMassSellButtonText()
    {
        if (m_MassSellIsActive)
        {
            m_MassSellButtonText.text = LocUtil.Localize("TXT_SCRIPTS_Pets_SellMultiple", m_MassSellPets.Count);
            // The total price is only shown while mass sell is on.
            m_MassSellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", GetMassSellPrice());
        }
        else
        {
            m_MassSellButtonText.text = LocUtil.Localize("TXT_SCRIPTS_Pets_Sell");
        }
    }

    private void ToggleMassSellForItem(PetItemData data)
    {
        // The data is null when the tapped pet has no item in this list.
        if (data == null)
        {
            return;
        }

        // Equipped pets cannot be marked, so a tooltip is shown instead.
        if (data.Pet.equippedTo == null)
        {
            if (m_MassSellPets.Contains(data.Pet))
            {
                m_MassSellPets.Remove(data.Pet);
                data.MassSellState = false;
                m_ScrollBox.PerformActionOnData(data, delegate (listItem_CollectionPet item)
                {
                    item.SetMassSellState(false);
                });
            }
            else
            {
                m_MassSellPets.Add(data.Pet);
                data.MassSellState = true;
                m_ScrollBox.PerformActionOnData(data, delegate (listItem_CollectionPet item)
                {
                    item.SetMassSellState(true);
                });
            }

            UpdateMassSellButtonText();
        }
        else
        {
            Tooltip.Get().OpenTooltip("CantSellPet_EquippedPet", 3f);
        }
    }

    private int GetMassSellPrice()
    {
        // Prices are added up as floats and rounded once at the end, so 12.4 and 7.3 give 19.7,
        // which rounds to 20.
        float price = 0f;

        foreach (Pet pet in m_MassSellPets)
        {
            price += pet.sellPrice;
        }

        return Mathf.RoundToInt(price);
    }

    private void SortPets(Comparison<Pet> comparison)
    {
        // The sort is animated, and its completion callback clears m_IsSorting.
        m_ScrollBox.SortAnimated(
            (ScrollBox2DataSource x, ScrollBox2DataSource y) => ComparePets(x, y, comparison),
            () => m_IsSorting = false
        );
    }

    private void SnapPets(Comparison<Pet> comparison)
    {
        // This sort is instant and is used after the list changes, so the order stays right
        // without animation.
        m_ScrollBox.Sort(delegate (ScrollBox2DataSource x, ScrollBox2DataSource y) { return ComparePets(x, y, comparison); });
    }

    private int ComparePets(ScrollBox2DataSource x, ScrollBox2DataSource y, Comparison<Pet> comparison)
    {
        PetItemData itemDataX = x as PetItemData;
        PetItemData itemDataY = y as PetItemData;

        // Items that are not pet data compare as equal, so they never decide the order.
        if (itemDataX == null || itemDataY == null)
        {
            return 0;
        }

        return comparison(itemDataX.Pet, itemDataY.Pet);
    }

    public void ChangeTopConfig()
    {
    }
}
