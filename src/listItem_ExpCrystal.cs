/*
 * Shows one experience-crystal row for a unit and lets the player feed crystals to it by tapping
 * or holding. Setup sums the XP from the item's attributes and shows the owned count. Each press
 * passes the item and XP amount to the caller's callback and lowers the count. While the button is
 * held, Update repeats the press about every tenth of a second until the unit reaches its rank's
 * max level or the crystals run out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class listItem_ExpCrystal : MonoBehaviour 
{
	public void Setup( int unitID, int itemID, int q, Action<int, int> usePotionAction  )
	{
		m_UsePotionAction = usePotionAction;

		GSItem item = DB.ItemDB.GetItem(itemID);

		m_ExpAmount = 0;
		var attrs = DB.ItemDB.GetItemAttributes(itemID);
		// The XP granted is the sum of val1 over all of the item's attributes; two attributes of
		// 50 each give +100 XP.
		foreach( GSItemAttributes attr in attrs )
		{
			m_ExpAmount += attr.val1;
		}

		m_TxtName.text = item.localizedDisplayName;
		LocUtil.AssignText( m_TxtDesc, "+" + m_ExpAmount + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_XP.ToUpper() );

		m_UnitID = unitID;
		m_ItemID = itemID;
        if (!String.IsNullOrEmpty(item.img))
        {
            m_ImgSwapper.SetSprite(item.img);
        }

		m_Quantity = -1;
		SetQuantity(q);
        CheckUsable();
	}

	public void ButtonPressed()
	{
		if( m_Quantity == 0 )
		{
			Tooltip.Get().OpenTooltip("OutOfPotions");
		}
		else
		{
			var currentLevel = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
			var maxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);

			// At max level the press ends any hold and disables the button instead of spending a
			// crystal.
			if (currentLevel >= maxLevel)
			{
				ButtonReleased();
				m_Button.interactable = false;
			}
			else
			{
				m_UsePotionAction(m_ItemID, m_ExpAmount);
				SetQuantity(m_Quantity - 1);
			    CheckUsable();
			}
		}
	}

	public void ButtonHeld()
	{
		// Resetting the timer means Update calls this again only after another 0.1 seconds of
		// holding, so a hold fires repeated presses.
		m_Timer = 0.0f;
		m_Hold = true;

		if( m_Quantity > 0)
		{
			ButtonPressed();
		}
	}

	public void ButtonReleased()
	{
		m_Hold = false;
	}

    private bool CheckUsable()
    {
        var currentLevel = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
        var maxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);

        // Returns false and ends the hold when the unit is at its rank's max level or no crystals
        // remain, which is how Update stops the repeating.
        if (currentLevel >= maxLevel || m_Quantity <= 0)
        {
            ButtonReleased();
            return false;
        }

        return true;
    }

    void SetQuantity( int quantity )
	{
		// Only a change redraws the row; Setup clears m_Quantity first, so an initial q of 0 still
		// applies the text and greying.
		if( m_Quantity != quantity )
		{
			m_Quantity = Mathf.Max( quantity, 0 );
			m_TxtQuantity.text = "x" + m_Quantity.ToString();
			if (m_Quantity == 0)
			{
				m_ImgExp.color = Color.grey;
				m_TxtQuantity.color = Color.grey;
				m_ZeroCountDesaturator.SetGreyscaled(true);
			}
			else
			{
				m_ImgExp.color = Color.white;
				m_TxtQuantity.color = ColorConstants.potionQtyBlue;
				m_ZeroCountDesaturator.SetGreyscaled(false);
			}
		}
	}

	void Update()
	{
	    if (!CheckUsable())
	    {
	        return;
	    }

		if( m_Hold )
		{
			m_Timer += Time.deltaTime;
			if( m_Timer > 0.1f )
			{
				ButtonHeld();
			}
		}
	}	
}
