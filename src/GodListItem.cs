/*
 * Shows one titan row of a guild titan list in one of two modes picked by Initialize. In choosing
 * mode it shows only a choose button and level-1 bonus text. In selecting mode, owned titans show
 * their level with a selected or switch button, and other titans show a lock and a coin cost. A
 * currency listener keeps the unlock button's affordability tint current until the titan is
 * unlocked or the row is disabled, and UnlockTitan records a successful purchase in the local
 * guild data.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class GodListItem : MonoBehaviour
{

    /// <summary>
    /// currentSelected is the titan ID the caller treats as chosen, and SelectTitan compares it
    /// with titanId.
    /// </summary>
    public void Initialize(int currentSelected, State type = State.chooseTitan) 
    {
        this.currentSelected = currentSelected;

        // This subscribes on every call, and both OnDisable and a successful unlock remove the
        // handler.
        CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;

        switch (type)
        {
            case State.chooseTitan:
                ChooseTitan();
                break;
            case State.selectTitan:
                SelectTitan();
                break;
        }
    }

    public void SelectTitan() 
    {
        ServerObjects.TitanListData titanListData;

        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
        {
            // A titan counts as owned only when the guild's titan list is keyed by its ID;
            // otherwise the locked branch shows level 1 and the unlock price.
            if(BlitzHelper.currentUser.guild.guildInfo.titanList != null 
               && BlitzHelper.currentUser.guild.guildInfo.titanList.Count > 0 
               && BlitzHelper.currentUser.guild.guildInfo.titanList.ContainsKey(titanId))
            {
                // The entry is found by scanning the values for a matching titanID rather than by
                // key, and the ContainsKey check above already ensures the key exists.
                titanListData = BlitzHelper.currentUser.guild.guildInfo.titanList.Values.Where(x => x.titanID == titanId).FirstOrDefault();

                // For example, with currentSelected 3 the row for titan 3 shows its selected
                // marker, and every other owned row shows a switch button.
                if (currentSelected == titanId)
                {
                    selectedButton.SetActive(true);
                }
                else
                {
                    selectedButton.SetActive(false);
                    switchButton.SetActive(true);
                }

				menu_Guild.SetTitanBonusText(bonusTitanText, titanListData.titanID, titanListData.level);

                levelText.text = "Lv " + titanListData.level;
            }
            else
            {
				menu_Guild.SetTitanBonusText(bonusTitanText, titanId, 1);
                lockImage.SetActive(true);
                levelText.text = "Lv 1";

                // Storing titanCost also arms CurrencyUpdated, which does nothing while it is
                // null.
                titanCost = GSGuildTitan.ByID(titanId);

                if (titanCost != null)
                {
                    currentCost = (int) titanCost.unlock_cost_coins;
                    costText.text = currentCost.ToString();
                    
                    // Passing false only tests whether the user has enough coins, and UnlockTitan
                    // repeats the call with true while the row stays marked locked.
                    titanLocked = !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, false);
                    UIDesaturater.SetDesaturated(unlockButton, titanLocked);
                    unlockButton.SetActive(true);
                }
            }
        }
        else
        {
            levelText.text = "Lv 1";
			menu_Guild.SetTitanBonusText(bonusTitanText, titanId, 1);
        }

		GSCharacter titan = GSCharacter.ByClassID(titanId);

        if (titan != null)
        {
			if(titanProperty != null)
				titanProperty.SetSprite(titan.affinityImage);
        }
        else
        {
            titanProperty.gameObject.SetActive(false);
            bonusTitanText.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
        }
    }

    public void ChooseTitan() 
    {
		GSCharacter titan = GSCharacter.ByClassID(titanId);

		if (titan != null)
		{
			if(titanProperty != null)
				titanProperty.SetSprite(titan.affinityImage);
		}
		else
		{

			titanProperty.gameObject.SetActive(false);
			bonusTitanText.gameObject.SetActive(false);
			levelText.gameObject.SetActive(false);
		}

		levelText.text = "Lv 1";

		menu_Guild.SetTitanBonusText(bonusTitanText, titanId, 1);

		chooseButton.SetActive(true);
    }

    public void UnlockTitan() 
    {
        // titanLocked comes from the last affordability check, so a click while the titan is
        // unaffordable makes the resource call with true instead of sending the purchase.
        if (titanLocked)
        {
            BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, true);
        }
        else
        {
            // Input stays blocked until the server answers, and both outcomes of the callback
            // release it.
            LoadingManager.Instance.EnableInputBlocker();

            GuildManager.Instance.UnlockTitan(titanId, resp => 
            {
                if (resp.success)
                {
                    // Adds the titan locally at level 1 (making the list if the guild had none) so the ContainsKey test in SelectTitan
                    // treats it as owned without refetching the guild.
                    if (BlitzHelper.currentUser.guild.guildInfo.titanList == null)
                    {
                        BlitzHelper.currentUser.guild.guildInfo.titanList = new System.Collections.Generic.Dictionary<int, ServerObjects.TitanListData>();
                    }
                    BlitzHelper.currentUser.guild.guildInfo.titanList.Add(titanId, new ServerObjects.TitanListData(
                            BlitzHelper.currentUser.guild.guildInfo.guildID, 0, titanId,
                            0, 1, 0)
                    );

                    unlockButton.SetActive(false);
                    lockImage.SetActive(false);
                    switchButton.SetActive(true);

                    unlockAnimation.enabled = true;
                    unlockAnimation.Initialize(true);

                    // Without this, the next currency change would run CurrencyUpdated and show
                    // the unlock button again.
                    CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
                }
                else
                {
                    Debug.LogError("Error trying to purchase titan ID = " + titanId);
                }

                LoadingManager.Instance.DisableInputBlocker();
            });
        }
    }

    void OnDisable() 
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
    }

    /// <summary>
    /// The change amounts and source are ignored; the method re-reads the titan's coin price and
    /// recomputes affordability against the user's current coins.
    /// </summary>
    void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        if(titanCost != null)
        {
            currentCost = (int) titanCost.unlock_cost_coins;
            costText.text = currentCost.ToString();
            
            titanLocked = !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, false);
            UIDesaturater.SetDesaturated(unlockButton, titanLocked);
            unlockButton.SetActive(true);
        }
    }
}
