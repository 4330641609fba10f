/*
 * Configures the village top bar. Setup toggles each section from its flags. UpdateReadout fills
 * the extra item readout from VillageManager's ReadoutOverride with the user's owned amount, and
 * points the readout button at a shop. Setup reads VillageManager.Instance without a null check,
 * while UpdateReadout skips its work when the instance, the override or the current user is null.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//-----------------------------------------
[System.Serializable]
public class menu_VillageTop : MonoBehaviour {

    #region Properties

    [SerializeField]
    private GameObject usernameSection;
    [SerializeField]
    private GameObject currencySection;
    [SerializeField]
    private GameObject optionsSection;
    [SerializeField]
    private GameObject pveStamSection;
    [SerializeField]
    private GameObject chatSection;
    [SerializeField]
    private GameObject questList;
    [SerializeField]
    private GameObject quickLootSection;
    [SerializeField]
    private GameObject extraItems;
    [SerializeField]
    private GameObject m_CoinsSection;
    [SerializeField]
    private GameObject m_FriendsSection;

    //Image Fields
    [SerializeField]
    TooltipButton m_TT;
    public ItemReadout ItemReadout { get { return m_ItemReadout; } }
    [SerializeField]
    ItemReadout m_ItemReadout;
    [SerializeField]
    SpriteSwapper m_ExtraItemIcon;
    [SerializeField]
    Text m_TxtExtra;
    [SerializeField]
    GameObject[] m_ObjectsToFlicker;

    [SerializeField]
    Button m_ExtraButton;

    #endregion

    #region Public Functions

    //---------------------------------
    public void Setup(bool rootIsVisible, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showPVEStam = true, bool showChat = true, bool showQuests = true, bool showQuickLoot = false, bool showExtraItems = false, bool showFriends = false, bool showItem = false, bool hideCoins = false)
    {
        if (m_ObjectsToFlicker != null)
        {
            // Each object is switched off and on again, so its components go through disable and
            // enable; an object that was inactive ends up active.
            for (int i = 0; i < m_ObjectsToFlicker.Length; i++)
            {
                m_ObjectsToFlicker[i].SetActive(false);
                m_ObjectsToFlicker[i].SetActive(true);
            }
        }

        gameObject.SetActive(rootIsVisible);

        usernameSection.SetActive(showUsername);
        currencySection.SetActive(showCurrency);
  
        // The options section is destroyed on the first Setup and the field is cleared. After
        // that, showOptions has no effect and later calls skip this block.
        if (optionsSection != null)
        {
            Destroy(optionsSection);
            optionsSection = null;
        }

        // Extra items appear only when requested and when an override exists.
        extraItems.SetActive(showExtraItems && VillageManager.Instance.ReadoutOverride != null);

        // These sections may be unassigned and are null-checked; the username, currency, extra
        // items, quest list and quick loot sections are used without a check.
        if (pveStamSection != null)
        {
            pveStamSection.SetActive(showPVEStam);
        }

        if (chatSection != null)
        {
            chatSection.SetActive(showChat);
        }

        if (m_FriendsSection != null)
        {
            m_FriendsSection.SetActive(showFriends);
        }

        if (m_CoinsSection != null)
        {
            m_CoinsSection.SetActive(!hideCoins);
        }

        if(m_ItemReadout != null)
        {
            m_ItemReadout.gameObject.SetActive(showItem);
        }

        questList.SetActive(showQuests);
        quickLootSection.SetActive(showQuickLoot);

        if(VillageManager.Instance.ReadoutOverride != null)
        {
            // The tooltip is rebuilt from the override's item on each Setup.
            m_TT.GenerateFromItem(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id));
        }

    }

    //---------------------------------
    public void UpdateReadout()
    {
        if (VillageManager.Instance != null)
        {
            if(VillageManager.Instance.ReadoutOverride != null && BlitzHelper.currentUser != null)
            {
                int currAmt; 
                // currAmt stays 0 when the user has no entry for the item.
                BlitzHelper.currentUser.items.TryGetValue(VillageManager.Instance.ReadoutOverride.item_id, out currAmt);
                    

                // With a positive cap the text reads owned/cap, so 3 and 10 give "3/10"; a cap of
                // 0 or less shows just "3".
                m_TxtExtra.text = VillageManager.Instance.ReadoutOverride.cap > 0 ? Core.Str.Build(currAmt.ToString(), "/", VillageManager.Instance.ReadoutOverride.cap.ToString()) : currAmt.ToString();

                m_ExtraItemIcon.SetSprite(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id).img);

                // Listeners are cleared first, so repeated updates do not stack handlers on the
                // button.
                m_ExtraButton.onClick.RemoveAllListeners();

                // Daily dungeon and both portal token categories open the packs shop; every other
                // category opens the currencies shop.
                if (VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.dailyDungeon || VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokens || VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokensVM)
                {
                    m_ExtraButton.onClick.AddListener(VillageManager.Instance.ButtonShopPacks);
                }
                else
                {
                    m_ExtraButton.onClick.AddListener(VillageManager.Instance.ButtonShopCurrencies);
                }
            }
        }
    }

    //---------------------------------
    public RectTransform GetItemReadoutTransform()
    {
        // Here m_ItemReadout is dereferenced directly, unlike in Setup, where it may be null.
        return m_ItemReadout.ImageTransform;
    }

    #endregion
};
//---
