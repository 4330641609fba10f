/*
 * A card in the tiered gacha menu that shows its cost, tints the cost when the player cannot
 * afford it, and starts a purchase. ClickCard opens the buy view and hides the card. CloseBuy
 * reverses that. ClickPurchase either sends the buy request or opens the parent's resupply dialog
 * with the shortfall. On success, GachaCallback plays the reward sequence. After the sequence it
 * stores the event's progress on the current user, re-initialises the parent menu and refreshes
 * the currency display. SetBought dims a card that was already taken and blocks its input.
 */
using ServerObjects;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public partial class listItem_Card : MonoBehaviour
{
    public void Init(GSGachaBox data, Menu_TieredGacha parent, string eventID)
    {
        m_EventID = eventID;
        m_Controller = parent;
        m_Data = data;
        
        m_Cost.text = m_Data.Cost.ToString();
        m_CostOnButton.text = m_Data.Cost.ToString();

        var canAfford = false;
        var curCost = m_Data.GetCostOwnedAmount();
        canAfford = m_Data.CanAfford();

        m_Cost.color = !canAfford ? ColorConstants.outOfResources : Color.white;
        m_CostOnButton.color = !canAfford ? ColorConstants.outOfResources : Color.white;

        // m_Diff is the missing amount, or 0 when the player can afford the card. With a cost of
        // 100 and 30 owned, it is 100 − 30 = 70.
        m_Diff = !canAfford ? m_Data.Cost : 0;
        if (!canAfford)
        {
            m_Diff -= (int)curCost;
        }

        // Every card-back image gets the box image and every cost image gets the cost icon.
        for (int i = 0; i < m_CardBack.Length; i++)
        {
            m_CardBack[i].SetSprite(data.Image);
        }
        for (int i = 0; i < m_CostImage.Length; i++)
        {
            m_CostImage[i].SetSprite(m_Data.GetIcon());
        }

        if (m_TT != null)
        {
            m_Data.SetTooltip(m_TT);
        }

        if (!string.IsNullOrEmpty(m_Data.spineAnimation))
        {
            m_Spine.m_AnimationName = m_Data.spineAnimation;
            m_Spine.PlayAnimation(true);
        }
    }

    public void ClickPurchase()
    {
        if (m_Data != null)
        {
            var owned = m_Data.GetCostOwnedAmount();
            var canAfford = m_Data.CanAfford();
            if (canAfford)
            {
                // Input stays blocked until GachaCallback ends, either at once on failure or after
                // the reward sequence closes.
                Singleton<LoadingManager>.Instance.EnableInputBlocker();
                // The card's sibling index is sent as its position in the row.
                ServerManager.Instance.SendMSG_BuyTieredGacha(m_Data.id, transform.GetSiblingIndex(), GachaCallback);
                CloseBuy();
            }
            else
            {
                m_Diff = !canAfford ? m_Data.Cost : 0;
                if (!canAfford)
                {
                    m_Diff -= (int)owned;
                }
                // ClickPurchase is passed as the retry action, so the purchase runs again after
                // resupply. The last argument is 0 when the cost is an item and the currency type
                // otherwise.
                m_Controller.ShowRessuply(m_Diff, new Action(ClickPurchase), m_Data.CostItem > 0 ? 0 : (int)m_Data.CurrencyType.Value);
            }
        }
    }

    public void RefreshCost()
    {
        var owned = m_Data.GetCostOwnedAmount();
        // Affordability here is owned >= Cost, not CanAfford as in Init and ClickPurchase.
        var canAfford = owned >= m_Data.Cost;
        m_Cost.color = !canAfford ? ColorConstants.outOfResources : Color.white;
        m_CostOnButton.color = !canAfford ? ColorConstants.outOfResources : Color.white;
    }

    public void ClickCard()
    {
        m_Controller.CloseCards();
        m_BuyZoop.ZoopEvent(true);
        m_CardObject.SetActive(false);
    }

    public void CloseBuy()
    {
        if (!m_CardObject.activeSelf)
        {
            m_BuyZoop.ZoopEvent(false);
            m_CardObject.SetActive(true);
        }
    }

    private void GachaCallback(ServerObj_Response respObj)
    {
        // A null or failed response only lifts the input blocker; nothing else happens.
        if (respObj == null || !respObj.success)
        {
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
        }
        if (respObj != null)
        {
            if (respObj.success)
            {
                VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) =>
                {
                    RewardSequenceScreen.Skintype type = RewardSequenceScreen.Skintype.GotachBox;
                    if (!string.IsNullOrEmpty(m_Data.sequenceBox))
                    {
                        // Enum.Parse throws unless sequenceBox names a Skintype member.
                        type = (RewardSequenceScreen.Skintype)Enum.Parse(typeof(RewardSequenceScreen.Skintype), m_Data.sequenceBox);
                    }
                    menu.Setup(respObj, type, () =>
                    {
                        Singleton<LoadingManager>.Instance.DisableInputBlocker();
                        // The progress entry for the event is created on first use before its
                        // fields are set.
                        if (!BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_EventID))
                        {
                            BlitzHelper.currentUser.m_TieredGachaProgress.Add(m_EventID, new TieredGachaProgress());
                        }
                        BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions = respObj.positions;
                        BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].num_completed = respObj.num_completed;
                        // When the server reports an event reset, the stored positions are cleared
                        // after assignment, and the reset flag is passed on to ReInit.
                        if (respObj.event_reset)
                        {
                            BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions.Clear();
                        }
                        m_Controller.ReInit(m_EventID, respObj.event_reset);
                        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "CardTable");

                    }, null, false);
                });
            }
        }
    }

    public void SetBought(bool bought)
    {
        m_BuyButton.interactable = !bought;
        m_ActiveObject.SetActive(bought);
        // A bought card is drawn at half opacity and ignores raycasts. Its spine animation is
        // hidden.
        m_Transparency.alpha = bought ? 0.5f : 1f;
        m_Transparency.blocksRaycasts = !bought;
        m_Spine.gameObject.SetActive(!bought);
    }
   
    public void CloseCards()
    {
        m_Controller.CloseCards();
    }
}
