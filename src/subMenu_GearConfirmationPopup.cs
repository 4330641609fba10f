/*
 * Shows a confirmation popup for crafting one gear upgrade package. Initialize fills the fragment,
 * essence and forge-dust component views and the coin cost from the package, greys the craft
 * button when the package cannot be crafted, and zooms the popup in. While the popup is enabled,
 * each currency update recolours the cost, so it turns red whenever the user's coins fall below
 * it. OnCraftClicked checks craftability and coins again before crafting, then hands the upgrade
 * from before and after the craft to the stored callback and zooms out.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_GearConfirmationPopup : MonoBehaviour
{

    /// <summary>
    /// Must run before OnCraftClicked or a currency update arrives, since both read the package
    /// stored here; the callback is kept as given and is skipped later when null.
    /// </summary>
    public void Initialize(GearUpgradePackage package, OnCraftComplete onCraftComplete)
    {
        m_Package = package;
        m_OnCraftComplete = onCraftComplete;

        if (m_FragmentComponents != null)
        {
            // The boolean chooses between the fragment view (true) and the essence view (false) of
            // the same component type, while forge dust uses its own initializer.
            m_FragmentComponents.Initialize(package,true);
        }
        else
        {
            m_FragmentComponents.gameObject.SetActive(false);
        }

        if (m_EssenceComponents != null)
        {
            m_EssenceComponents.Initialize(package,false);
        }
        else
        {
            m_EssenceComponents.gameObject.SetActive(false);
        }

        if (m_ForgeDustComponents != null)
        {
            m_ForgeDustComponents.InitializeForgeDust(package);
        }
        else
        {
            m_ForgeDustComponents.gameObject.SetActive(false);
        }


        m_CraftingCost.text = package.coinCost.ToString();
        // Cost is compared with the coin entry of the user's currency array, and an equal amount
        // counts as affordable: a cost of 500 with 500 coins stays white, with 499 it turns red.
        if (package.coinCost > BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins])
        {
            m_CraftingCost.color = ColorConstants.invalidRed;
        }
        else
        {
            m_CraftingCost.color = Color.white;
        }
        if (package.canCraft)
        {
            UIDesaturater.SetDesaturated(m_CraftButton.gameObject, false);
        }
        else
        {
            UIDesaturater.SetDesaturated(m_CraftButton.gameObject, true);
        }

        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    public void OnExitClicked()
    {
        ZoopAnimation.StartZoop(base.gameObject, false, null);
    }

    public void OnCraftClicked()
    {
        // Both conditions are tested again here because coins may have changed since Initialize;
        // if either fails, or the craft call returns false, the popup stays open and the callback
        // is not called.
        if (m_Package.canCraft && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_Package.coinCost))
        {
            // The upgrade is read before crafting so the callback receives both the old and the
            // new record and can compare their stats.
            GSGearUpgrade previousUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(m_Package.character, m_Package.gearSlot);
            GSGearUpgrade currentUpgrade = null;
            if(GearUpgradeManager.CraftGearItem(m_Package.character, m_Package.gearSlot, out currentUpgrade))
            {
                if (m_OnCraftComplete != null)
                {
                    m_OnCraftComplete(previousUpgrade, currentUpgrade);
                }
                OnExitClicked();
            }
        }
    }

    // listen for currency update events
    private void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    // stop listening for currency update events
    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

    // a currency update has occurred, update the crafting cost colour
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        if (m_Package.coinCost > BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins])
        {
            m_CraftingCost.color = ColorConstants.invalidRed;
        }
        else
        {
            m_CraftingCost.color = Color.white;
        }
    }

}
