/*
 * Developer menu for setting the user's VIP points and resetting VIP rewards or free points. The
 * input field and slider stay in step, the slider spanning 0 to the points required for the top
 * tier, and the set button sends the change to the server. While a request is pending every button
 * is disabled and CloseMenu does nothing, until the server reply updates VipManager's data.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DevVip : GameMenu
{
	[SerializeField]
	private InputField m_InputField;

	[SerializeField]
	private Slider m_Slider;

	[SerializeField]
	private Text m_MaxPointsText;

	[SerializeField]
	private Button m_SetPointsButton;

	[SerializeField]
	private Button m_ResetRewardsButton;

	[SerializeField]
	private Button m_ResetFreePointsButton;

	[SerializeField]
	private Text m_PointsText;

	private int m_Points;

	/// <summary>
	/// Set just before the code moves the slider itself, so OnSliderValueChanged skips that one
	/// change instead of overwriting m_Points.
	/// </summary>
	private bool m_IgnoreSliderValueChange;

	private bool m_WaitingForResponse;

    private bool m_Initialized;

	#region Unity lifecycle
	private void Awake()
	{
		m_InputField.onEndEdit.AddListener(OnInputFieldFinishedEditing);
		m_Slider.onValueChanged.AddListener(OnSliderValueChanged);
		m_SetPointsButton.onClick.AddListener(OnPointsButtonClicked);
		m_ResetRewardsButton.onClick.AddListener(OnResetRewardsButtonClicked);
		m_ResetFreePointsButton.onClick.AddListener(OnResetFreePointsButtonClicked);
	}

	override protected void OnEnable()
	{
		if (UnityEngine.Application.isPlaying)
		{
			m_Points = Singleton<VipManager>.Instance.VipPoints;
			m_PointsText.text = m_Points.ToString();
			m_InputField.text = m_Points.ToString();

			GSVipTier tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
			m_Slider.value = MathUtil.ConvertRange(m_Points, 0, tier.RequiredPoints, 0, 1);
			m_MaxPointsText.text = tier.RequiredPoints.ToString();
		}
	}
	#endregion

	override public void CloseMenu()
	{
		if (m_WaitingForResponse)
		{
			return;
		}

		base.CloseMenu();
	}

	private void OnInputFieldFinishedEditing(string value)
	{
		int number;
		if (int.TryParse(value, out number))
		{
			m_Points = number;
			m_InputField.text = m_Points.ToString();

			GSVipTier tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
			m_IgnoreSliderValueChange = true;
			// A typed value above the top tier keeps m_Points as typed while the slider sits at
			// its maximum.
			m_Slider.value = MathUtil.ConvertRange(m_Points, 0, tier.RequiredPoints, 0, 1);
		}
	}

	private void OnSliderValueChanged(float value)
	{
		if (m_IgnoreSliderValueChange)
		{
			m_IgnoreSliderValueChange = false;
			return;
		}

		GSVipTier tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
		// The cast truncates, e.g. 0.333 of 10000 required points gives 3330.
		m_Points = (int)MathUtil.ConvertRange(value, 0, 1, 0, tier.RequiredPoints);
		m_InputField.text = m_Points.ToString();
	}

    private void OnPointsButtonClicked()
    {
        m_WaitingForResponse = true;
        SetButtonsEnabled(false);

        // The server takes a change rather than a total: a target of 3000 with 1000 held sends
        // 2000, and a lower target sends a negative amount. The callback does not read the
        // response; it forces local data to m_Points and reads it back.
        int points = m_Points - Singleton<VipManager>.Instance.VipPoints;
        ServerManager.Instance.SendMSG_GiveVipPoints(points, response =>
            {
                m_WaitingForResponse = false;
                
                Singleton<VipManager>.Instance.VipData.ForceUpdatePoints(m_Points);
                m_Points = Singleton<VipManager>.Instance.VipPoints;
                m_PointsText.text = m_Points.ToString();

                SetButtonsEnabled(true);
            });
    }

	private void OnResetRewardsButtonClicked()
	{
		m_WaitingForResponse = true;
		SetButtonsEnabled(false);

		ServerManager.Instance.SendMSG_ResetVipRewards(response =>
		{
			m_WaitingForResponse = false;

			SetButtonsEnabled(true);

            Singleton<VipManager>.Instance.VipData.ResetRewardData();
		});
	}

	private void OnResetFreePointsButtonClicked()
	{
		m_WaitingForResponse = true;
		SetButtonsEnabled(false);

		ServerManager.Instance.SendMSG_ResetFreeVipPoints(response =>
		{
			m_WaitingForResponse = false;
			Singleton<VipManager>.Instance.VipData.ForceUpdateCollectedFreePoints(false);

			SetButtonsEnabled(true);
		});
	}

	private void SetButtonsEnabled(bool enabled)
	{
        // Passing true includes inactive children, so buttons hidden at the time are switched too.
        Button[] buttons = GetComponentsInChildren<Button>(true);

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].interactable = enabled;
        }
	}
}
