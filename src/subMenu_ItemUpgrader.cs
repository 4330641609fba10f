/*
 * Stores the unit and item slot picked for an upgrade. A button press sends that pair to the
 * server as an upgrade request.
 */
using UnityEngine;
using UnityEngine.UI;


public partial class subMenu_ItemUpgrader : MonoBehaviour 
{
    public menu_HeroCollections par;

    public Text txt_L_itemName;
    public Text txt_L_itemLvl;

    public Text txt_R_itemName;
    public Text txt_R_itemLvl;

    /// <summary>
    /// A value of -10 means unset. Button_UpgradeItem sends nothing until Setup stores a positive
    /// value for both IDs.
    /// </summary>
    private int unitID = -10; 
    private int itemSlot = -10;

    public void Setup(int uID, int iSlot)
    {
        unitID = uID;
        itemSlot = iSlot;
    }

    public void CloseMe() 
    {
        VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();

        this.gameObject.SetActive(false);
    }

    public void Button_UpgradeItem()
    {
        
        if(unitID > 0 && itemSlot > 0)
        {
            ServerManager.Instance.SendMSG_upgradeItemSlot(unitID, itemSlot);
        }
    }

    

} 
