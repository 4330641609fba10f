/*
 * A guild gift row: Init binds a server gift and its definition, filling image, title, description
 * and reward preview, and shows a count badge only when the giver is hidden. IncrementCounter lets
 * callers stack identical anonymous gifts into one row. ClaimGift plays the outro effect, then
 * asks the server to redeem the gift and hands the response to the parent menu and a reward
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_GuildGifts : MonoBehaviour
{
    public ServerObjects.GuildGift Gift
    {
        get 
        {
            return m_Gift;
        }
    }

    public string GiftID
    {
        get { return m_GsGift.name_id; }
    }
    
    public void Init( ServerObjects.GuildGift gift, menu_GuildGifts parent, GSGuildGifts gsgift )
    {
        m_CollectButtonFX.gameObject.SetActive(true);
        m_CollectOutroFX.gameObject.SetActive(false);
        m_ParentMenu    = parent;
        m_Gift = gift;
        m_GsGift = gsgift;
        
        m_GiftImage.SetSprite( gsgift.img, false );

        // Anonymous gifts start their counter at 1; gifts naming a giver show no counter.
        bool shouldShowCounter = !m_GsGift.show_giver;
        if(shouldShowCounter)
        {
            count = 1;
            m_Count.text = count.ToString();
        }

        m_CountContainer.SetActive(shouldShowCounter);

        m_GiftGiver.text        = string.Empty;
        LocUtil.LocalizeAndAssignText( m_GiftTitle, m_GsGift.title, (m_GsGift.show_giver) ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty );
        LocUtil.LocalizeAndAssignText( m_GiftGiver, m_GsGift.desc, (m_GsGift.show_giver) ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty );
        
        GSItem item = DB.ItemDB.GetItem( m_GsGift.reward_item_id );
        listItem_HorizontalReward.CreateRewardItems( item, 1, m_ItemObject );
    }


    public void IncrementCounter()
    {
        count++;
        m_Count.text = count.ToString();
    }

    public void ClaimGift()
    {
        m_CollectButtonFX.gameObject.SetActive(false);
        m_CollectOutroFX.gameObject.SetActive(true);
        m_CollectOutroFX.AnimationState.SetAnimation( 0, "Outro_Button_FX", false );
        // A gift naming its giver redeems 1; an anonymous one redeems the stacked count, e.g. 3
        // after two IncrementCounter calls.
        ServerManager.Instance.SendMSG_redeemGuildItem(m_Gift.guildGiftId, (m_GsGift.show_giver) ? 1 : count, resp =>
        {
            // Runs only after the server replies.
            m_ParentMenu.GiftRedeemed(this, !m_GsGift.show_giver);

            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu =>
            {
                menu.Setup( resp, m_GsGift.chestArt, null, null, false );
            });

        });

    }
}
