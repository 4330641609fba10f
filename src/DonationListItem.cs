/*
 * Backs each row of the donation popup's character list. DonationItemData carries a static
 * character, the popup controller, an optional owned instance and a bonus flag, and names
 * DonationListItem as the row component to create. Setup unpacks that data into Init, which shows
 * or hides the power readout and stores the controller. ReInit then sets the portrait and bonus
 * frame and calls ChangeFill to draw token progress. A tap checks the user's token count and calls
 * back to the controller, so the controller must be set through Init before any click.
 */
using static GSConstants;
using UnityEngine;
using UnityEngine.UI;

public class DonationItemData : ScrollBox2DataSource
{
  public DonationItemData(GSCharacter staticCharacter, DonationsPopup controller, Character characterInstance, bool bonus)
  {
    StaticCharacter = staticCharacter;
    Controller = controller;
    CharacterInstance = characterInstance;
    Bonus = bonus;
  }
  public GSCharacter StaticCharacter { get; private set; }
  public DonationsPopup Controller { get; private set; }
  public Character CharacterInstance { get; private set; }
  public bool Bonus { get; private set; }

  /// <summary>
  /// Unowned characters count as rank 1, the same default DonationListItem.Rank uses.
  /// </summary>
  public int Rank { get { return CharacterInstance != null ? CharacterInstance.rank : 1; } }

  /// <summary>
  /// Tells the scroll box which component type to create for this data.
  /// </summary>
  public System.Type ListItemType()
  {
    return typeof(DonationListItem);
  }
}


/// An item in the "Donate Token" popup list of donating characters.  The item contains a portrait of a character.  Tapping it will move the character to the donation
/// spot, and will indicate that the character has been moved (e.g., by de-saturating the portrait).
public class DonationListItem : MonoBehaviour, ScrollBox2ListItem<DonationItemData>
{
    [SerializeField]
    private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField]
    private Image m_TokenProgress;
    [SerializeField]
    private Text m_TokenCount;
    [SerializeField]
    private Button m_Button;
    [SerializeField]
    private Text m_PowerReadout;
    [SerializeField]
    private SpriteSwapper m_Frame;
    [SerializeField]
    private SpriteSwapper m_Gradiant;
    [SerializeField]
    private TooltipButton m_TT;

    private GSCharacter m_Character;
    private DonationsPopup m_Controller;
    private Character m_CharacterInstance;


    public void Setup(DonationItemData data)
    {
        Init(data.StaticCharacter, data.Controller, data.CharacterInstance, data.Bonus);
    }

    /// Initializes the list item with the given character data.
    public void Init(GSCharacter chara, DonationsPopup controller, Character charaInstance, bool bonus)
    {
        // With no instance, the power readout is hidden.
        m_CharacterInstance = charaInstance;
        // The readout's parent object is toggled so the whole power container hides when the
        // character is not owned.
        if (charaInstance != null)
        {
            float power = charaInstance.displayPower;
            m_PowerReadout.transform.parent.gameObject.SetActive(true);
            // Power is rounded to the nearest integer and grouped with spaces by
            // GameUtil.FormatNumber, e.g. 12345.6 becomes "12 346".
            m_PowerReadout.text = GameUtil.FormatNumber(Mathf.RoundToInt(power));
        }
        else
        {
            m_PowerReadout.transform.parent.gameObject.SetActive(false);
        }
        m_Controller = controller;
        // ReInit must come after m_CharacterInstance is set, because ChangeFill inside it reads
        // Rank from that instance.
        ReInit(chara, bonus);
    }

    /// Re-initializes the list item.
    public void ReInit(GSCharacter chara, bool bonus)
    {
        m_Character = chara;
        m_CharacterPortrait.InitializeStaticCharacter(chara);
        // Draws progress with no pending donations; this needs m_Character assigned just above.
        ChangeFill(0);
        m_Frame.gameObject.SetActive(bonus);
        m_Gradiant.gameObject.SetActive(bonus);
        // Any rarity above Epic uses the legendary art. Frame and gradient are only visible on
        // bonus items.
        m_Frame.SetSprite(chara.rarity > Rarity.Epic ? "legendary_frame" : "regular_frame");
        m_Gradiant.SetSprite(chara.rarity > Rarity.Epic ? "legendary_gradient" : "regular_gradient");
        gameObject.SetActive(true);
    }

    /// <summary>
    /// currentDonations is taken off the user's owned tokens, and the cost lookup caps rank at 5.
    /// If no cost entry exists, the method returns early and leaves the portrait, tooltip, bar and
    /// text unchanged.
    /// </summary>
    public void ChangeFill(int currentDonations)
    {
        GSCharacterRankUp rankUpInfo = GSCharacterRankUp.GetRankUpCosts(m_Character.id, m_Character.rarity, Mathf.Min(Rank, 5));
        float fill = 0;
        float tokenCount = 0;

        if (rankUpInfo == null)
        {
            tokenCount = 1;
            return;
        }

        if (BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID))
        {
            tokenCount = (BlitzHelper.currentUser.items[m_Character.tokenItemID] - currentDonations);
            // tokenCount is a float, so this is real division: 30 owned minus 5 pending against 50
            // needed gives 25/50, a fill of 0.5. A negative count clamps to 0.
            fill = Mathf.Clamp(tokenCount / rankUpInfo.tokenQuantity, 0f, 1f);
        }

        // With no tokens left, or no entry for the token item, the portrait greys out and the
        // tooltip is enabled.
        m_CharacterPortrait.Desaturate(tokenCount <= 0);
        m_TT.enabled = tokenCount <= 0;

        // Below rank 6 the text shows "owned / needed". From rank 6 up it shows only the count,
        // and the bar is either full or empty.
        if (Rank < 6)
        {
            m_TokenProgress.fillAmount = fill;
            m_TokenCount.text = "<color=#fff985>" + tokenCount + " </color><size=20>/ " + rankUpInfo.tokenQuantity + " </size>";
        }
        else
        {
            m_TokenProgress.fillAmount = tokenCount > 0 ? 1 : 0;
            m_TokenCount.text = "<color=#fff985>" + tokenCount + " </color>";
        }
    }



    /// Hides the list item.
    public void Hide()
    {
        gameObject.SetActive(false);
    }


    // Called when this item is tapped, this moves the item to the donator section, or flashes the close button if the donator slot is full.
    public void OnClicked()
    {
        // This checks the raw owned count, not the count minus pending donations that ChangeFill
        // displays.
        if (m_Character != null && BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID) && BlitzHelper.currentUser.items[m_Character.tokenItemID] > 0)
        {
            m_Controller.MoveDonator(m_Character.classID);
        }
        else
        {
            m_Controller.CloseDonate();
        }
    }

    public GSCharacter Character
    {
        get { return m_Character; }
    }

    public RectTransform ImageTrans()
    {
        return m_CharacterPortrait.m_CharacterImage.myImg.rectTransform;
    }

    /// <summary>
    /// Same default as DonationItemData.Rank: 1 when no owned instance is set.
    /// </summary>
    public int Rank
    {
        get { return m_CharacterInstance == null ? 1 : m_CharacterInstance.rank; }
    }

    public float Fill
    {
        get { return m_TokenProgress.fillAmount; }
    }

    public string Readout
    {
        get { return m_TokenCount.text;  }
    }


}
