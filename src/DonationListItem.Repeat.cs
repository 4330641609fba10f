/*
 * Shows one character in the donation popup's list: portrait, an optional power readout, a bonus
 * frame and a token progress bar. Setup unpacks the list data into Init, which stores the
 * character instance and the popup controller and then calls ReInit. ReInit sets the character,
 * resets the bar with ChangeFill(0) and activates the item. ChangeFill takes the user's token
 * count for the character, subtracts the donations still pending and sets it against the rank-up
 * cost. A click either passes the character's class ID to the popup or closes donation.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class DonationListItem : MonoBehaviour, ScrollBox2ListItem<DonationItemData>
{
    public void Setup(DonationItemData data)
    {
        Init(data.StaticCharacter, data.Controller, data.CharacterInstance, data.Bonus);
    }

    public void Init(GSCharacter chara, DonationsPopup controller, Character charaInstance, bool bonus)
    {
        // With no character instance, the instance is cleared and the power readout hidden,
        // so Rank counts as 1.
        m_CharacterInstance = charaInstance;
        if (charaInstance != null)
        {
            float displayPower = charaInstance.displayPower;
            m_PowerReadout.transform.parent.gameObject.SetActive(true);
            m_PowerReadout.text = GameUtil.FormatNumber(Mathf.RoundToInt(displayPower));
        }
        else
        {
            m_PowerReadout.transform.parent.gameObject.SetActive(false);
        }

        m_Controller = controller;

        ReInit(chara, bonus);
    }

    public void ReInit(GSCharacter chara, bool bonus)
    {
        m_Character = chara;
        m_CharacterPortrait.InitializeStaticCharacter(chara);
        // ChangeFill reads m_Character, so it has to run after the assignment above.
        ChangeFill(0);

        m_Frame.gameObject.SetActive(bonus);
        m_Gradiant.gameObject.SetActive(bonus);
        // Rarities up to and including Epic get the regular art and higher rarities the legendary
        // art, but the frame and gradient are only visible when bonus is true.
        m_Frame.SetSprite((chara.rarity <= GSConstants.Rarity.Epic ? "regular_frame" : "legendary_frame"), false);
        m_Gradiant.SetSprite((chara.rarity <= GSConstants.Rarity.Epic ? "regular_gradient" : "legendary_gradient"), false);

        gameObject.SetActive(true);
    }

    public void ChangeFill(int currentDonations)
    {
        // Rank is capped at 5 for the cost lookup, so ranks 6 and up reuse the rank-5 cost row.
        GSCharacterRankUp rankUp = GSCharacterRankUp.GetRankUpCosts(m_Character.id, (int)m_Character.rarity, Mathf.Min(Rank, 5));

        float percentage = 0;
        float tokenCount = 0;

        // With no cost row the method returns before any UI change, so the portrait, bar and text
        // keep whatever they showed before.
        if (rankUp == null)
        {
            tokenCount = 1;
            return;
        }

        // If the user holds none of this token item, tokenCount stays 0, the bar is empty and the
        // portrait is desaturated.
        if (BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID))
        {
            // Example: 12 tokens held, 4 pending and a cost of 20 give tokenCount 8 and a fill of
            // 0.4; pending donations above the stock make the count negative, and the clamp then
            // gives 0.
            tokenCount = BlitzHelper.currentUser.items[m_Character.tokenItemID] - currentDonations;
            percentage = Mathf.Clamp(tokenCount / rankUp.tokenQuantity, 0, 1);
        }

        m_CharacterPortrait.Desaturate(tokenCount <= 0);
        m_TT.enabled = tokenCount <= 0;

        // From rank 6 there is no next cost to show, so the bar is simply full while any tokens
        // remain, and the text drops the "/ cost" part.
        if (Rank < 6)
        {
            m_TokenProgress.fillAmount = percentage;
            m_TokenCount.text = "<color=#fff985>" + tokenCount + " </color><size=20>/ " + rankUp.tokenQuantity + " </size>";
        }
        else
        {
            m_TokenProgress.fillAmount = (tokenCount > 0 ? 1 : 0);
            m_TokenCount.text = "<color=#fff985>" + tokenCount + " </color>";
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks the stored token count, not the count after pending donations, to decide between
    /// moving the donator and closing.
    /// </summary>
    public void OnClicked()
    {
        // If character still has any donatable tokens left

        if (m_Character != null && BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID) && BlitzHelper.currentUser.items[m_Character.tokenItemID] > 0)
            m_Controller.MoveDonator(m_Character.classID);
        else
            m_Controller.CloseDonate();
    }

    //getters
    public GSCharacter Character { get { return m_Character; } }
    public RectTransform ImageTrans() { return m_CharacterPortrait.m_CharacterImage.myImg.rectTransform; }

    /// <summary>
    /// Without a character instance the item counts as rank 1.
    /// </summary>
    public int Rank { get { return (m_CharacterInstance != null) ? m_CharacterInstance.rank : 1; } }
    public float Fill { get { return m_TokenProgress.fillAmount; } }
    public string Readout { get { return m_TokenCount.text; } }
}
