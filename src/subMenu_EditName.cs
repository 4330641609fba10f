/*
 * Lets the player rename their profile for a crown cost read from server properties. Setup fills
 * in the balance, cost and current name, opens the keyboard and validates once. Every edit is
 * validated again, which tints the text and greys the desaturate targets. Each frame, Update
 * tracks taps outside the on-screen keyboard and lifts the window above it. Buy validates again,
 * sends the rename request, updates the local profile, user and village name, then closes the
 * menu.
 */
using I2.Loc;
using ServerObjects;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DB;

public partial class subMenu_EditName : GameMenu, IGameMenu
{
    private void Awake()
    {
        m_CrownsButton.onClick.AddListener(OnCrownsButtonClicked);
        m_BuyButton.onClick.AddListener(OnBuyButtonClicked);
        m_BackgroundCloseButton.onClick.AddListener(OnBackgroundCloseButtonClicked);
        m_InputField.onValueChanged.AddListener(OnInputFieldValueChanged);

        // Saved so AdjustWindowPosition can put the window back once the keyboard hides.
        m_WindowStartPosition = m_WindowTransform.position;
        m_WindowWorldCorners = new Vector3[4];

        m_RectTransform = transform as RectTransform;
        m_ZeroRect = new Rect();
    }

    private void Start()
    {
        m_ParentCanvas = GetComponentInParent<Canvas>();
    }

    protected override void Update()
    {
        base.Update();

        if (KeyboardIsVisible())
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A press outside the keyboard closes it and sets m_KeyboardClosing, so the
                // background close button ignores that same tap instead of also closing the menu.
                if (!GetKeyboardArea().Contains(Input.mousePosition))
                {
                    m_InputField.DeactivateInputField();
                    m_KeyboardClosing = true;
                }
            }
        }
        else if (Input.GetMouseButtonUp(0) && m_KeyboardClosing)
        {
            // Cleared only on a release after the keyboard is gone, which keeps the background
            // button blocked for the whole tap that dismissed it.
            m_KeyboardClosing = false;
        }

        AdjustWindowPosition();
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        m_InputField.DeactivateInputField();
    }

    public void Setup(PlayerProfile profile)
    {
        m_Profile = profile;

        m_RenameCost = GSProperties.ByIdAsInt("rename player cost crowns");

        long playerCrowns = CurrencyManager.getCurrency(LocalUser.UserResoureType.gold);
        bool hasEnoughCrowns = playerCrowns >= m_RenameCost;

        m_CrownsText.text = GameUtil.FormatNumber(playerCrowns);

        m_BuyCostText.text = GameUtil.FormatNumber(m_RenameCost);
        // This only colours the cost red; the resource check itself happens again in
        // OnBuyButtonClicked.
        m_BuyCostText.color = !hasEnoughCrowns ? Color.red : Color.white;

        m_InputField.text = m_Profile.GetUserName();
        TryActivateInputField();
        // Validates the starting text explicitly; a valid but unchanged name ends at
        // NameIsTheSame, so the text starts red and the targets greyed.
        OnInputFieldValueChanged(m_InputField.text);
    }

    //Activating the input field doesn't always open the keyboard, force keyboard to show regardless.
    private void TryActivateInputField()
    {
        m_InputField.ActivateInputField();
        if (m_InputField.GetTouchScreenKeyboard() == null)
        {
            Debug.Log("Input field did not open mobile keyboard, forcing it open...");
            TouchScreenKeyboard.Open(m_InputField.text);
        }
    }

    //---------------- All keyboard related code --------------

    private void AdjustWindowPosition()
    {
        if (KeyboardIsVisible())
        {
            m_WindowWorldCorners = new Vector3[4];
            m_WindowTransform.GetWorldCorners(m_WindowWorldCorners);
            Vector3 keyboardTopLeft = GetKeyboardWorldTopLeft();
            // GetWorldCorners fills the bottom-left corner first, so index 0 is the window's lower
            // edge; when it dips below the keyboard top, the window's pivot position is moved to
            // that height. This runs every frame, so the start position returns as soon as the
            // keyboard hides.
            if (m_WindowWorldCorners[0].y < keyboardTopLeft.y)
            {
                m_WindowTransform.position = new Vector3(m_WindowTransform.position.x, keyboardTopLeft.y, 0);
            }
        }
        else
        {
            m_WindowTransform.position = m_WindowStartPosition;
        }
    }

    private bool KeyboardIsVisible()
    {
        // A visible keyboard with an empty area counts as hidden, so no window shift or
        // outside-tap handling happens.
        return TouchScreenKeyboard.visible && TouchScreenKeyboard.area.size.sqrMagnitude > 0;
    }

    private Vector3 GetKeyboardWorldTopLeft()
    {
        Rect keyboardArea = GetKeyboardArea();
        Vector3 worldPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(m_RectTransform, keyboardArea.min, m_ParentCanvas.GetWorldCamera(), out worldPosition);
        return worldPosition;
    }

    private Rect GetKeyboardArea()
    {
        Rect keyboardArea = TouchScreenKeyboard.area;
        // Flips y against Screen.height so the rect can be compared with Input.mousePosition; with
        // a 1920-pixel-high screen and an area y of 1200, the result y is 720.
        return new Rect(keyboardArea.x, Screen.height - keyboardArea.y, keyboardArea.width, keyboardArea.height);
    }

    //-------------- Input field miscellaneous events ---------


    private void OnBuyButtonClicked()
    {
        string validationError = GetValidationError(m_InputField.text);
        if (string.IsNullOrEmpty(validationError))
        {
            // m_RenameInProgress blocks a second request until the server callback clears it.
            if (!m_RenameInProgress && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, (int)m_RenameCost, true))
            {
                m_RenameInProgress = true;
                ServerManager.Instance.SendMSG_changeUserNameWithCost(m_InputField.text, response =>
                {
                    Debug.Log("Changed name: " + response.success);
                    m_RenameInProgress = false;
                });
                // The local profile, user and village name change right away with the
                // non-ASCII-encoded text, without waiting for the response; the callback only logs
                // and clears the flag.
                m_Profile.EditUserName(GameUtil.EncodeNonAsciiString(m_InputField.text));

                BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString(m_InputField.text));
                VillageManager.Instance.m_villageMain.UsernameChanged();

                GetComponentInParent<menu_PlayerProfile>().UpdateUserName();
                CloseMenu();
            }
        }
        else
        {
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, validationError);
        }
    }

    private void OnCrownsButtonClicked()
    {
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.gold);
    }

    private void OnBackgroundCloseButtonClicked()
    {
        if (!KeyboardIsVisible() && !m_KeyboardClosing)
        {
            CloseMenu();
        }
    }

    private void OnInputFieldValueChanged(string input)
    {
        bool isValid = string.IsNullOrEmpty(GetValidationError(input));
        m_InputField.textComponent.color = !isValid ? Color.red : Color.white;
        foreach (UIDesaturater target in m_DesaturateTargets)
        {
            if (target != null)
            {
                target.SetGreyscaled(!isValid);
            }
        }
    }

    private string GetValidationError(string text)
    {
        // Checks run in order and the first failure wins. Lengths 4 to 12 inclusive pass, so "abc"
        // is too short and a 13-character name is too long, before the pattern, profanity and
        // same-name checks run.
        if (string.IsNullOrEmpty(text) || text.Length < 4)
        {
            return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
        }
        else if (string.IsNullOrEmpty(text) || text.Length > 12)
        {
            return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
        }
        else if (!ValidateInput(text))
        {
            return ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
        }
        else if (BadwordsFilter.ContainsBadWords(text))
        {
            return ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
        }
        else if (text == m_Profile.GetUserName())
        {
            return ScriptLocalization.TXT_SCRIPTS_AccountName_NameIsTheSame;
        }
        return string.Empty;
    }

    private bool ValidateInput(string input)
    {
        Regex nameRegex = new Regex(GSProperties.ByIdAsString("name validation regex"));
        // Passes when the configured pattern matches anywhere in the input, so unless the pattern
        // is anchored one matching substring is enough.
        return nameRegex.Matches(input).Count > 0;
    }

    public void RandomizeName()
    {
        m_InputField.text = GameUtil.GenerateName();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
