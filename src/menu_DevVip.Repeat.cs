/*
 * Developer menu for setting the local VIP point total and for resetting VIP rewards and free
 * points through server messages. The input field and the slider both edit m_Points. The slider
 * spans zero to the points required by the tier at index MaxLevel - 1, while m_PointsText shows
 * the total only as VipManager reports it. Each server button disables every button and sets
 * m_WaitingForResponse, which blocks CloseMenu until the response callback clears it.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DevVip : GameMenu
{
    private void Awake()
    {
        m_InputField.onEndEdit.AddListener(OnInputFieldFinishedEditing);
        m_Slider.onValueChanged.AddListener(OnSliderValueChanged);
        m_SetPointsButton.onClick.AddListener(OnPointsButtonClicked);
        m_ResetRewardsButton.onClick.AddListener(OnResetRewardsButtonClicked);
        m_ResetFreePointsButton.onClick.AddListener(OnResetFreePointsButtonClicked);
    }

    protected override void OnEnable()
    {
        if(Application.isPlaying)
        {
            m_Points = Singleton<VipManager>.Instance.VipPoints;
            m_PointsText.text = m_Points.ToString();
            m_InputField.text = m_Points.ToString();
            
            var tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
            // The slider position is the share of the top tier's points: 500 of 2000 gives 0.25.
            m_Slider.value = MathUtil.ConvertRange(m_Points, 0, tier.RequiredPoints, 0, 1);
            m_MaxPointsText.text = tier.RequiredPoints.ToString();
        }
    }

    public override void CloseMenu()
    {
        if(!m_WaitingForResponse)
            base.CloseMenu();
    }

    private void OnInputFieldFinishedEditing(string value)
    {
        var valNum = 0;
        // Text that does not parse as an int leaves m_Points and the field unchanged.
        if(int.TryParse(value, out valNum))
        {
            m_Points = valNum;
            m_InputField.text = m_Points.ToString();
            
            var tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
            //Kind of a hack to tell OnSliderValueChanged to ignore current event for optimization
            m_IgnoreSliderValueChange = true;
            m_Slider.value = MathUtil.ConvertRange(m_Points, 0, tier.RequiredPoints, 0, 1);
        }
    }

    private void OnSliderValueChanged(float value)
    {
        if(m_IgnoreSliderValueChange)
        {
            m_IgnoreSliderValueChange = false;
            return;
        }
        
        var tier = GSVipTier.GetTierByIndex(GSVipTier.MaxLevel - 1);
        // Maps back and truncates toward zero: 0.25 with 2000 gives 500, and 0.2504 still gives
        // 500.
        m_Points = (int)MathUtil.ConvertRange(value, 0, 1, 0, tier.RequiredPoints);
        m_InputField.text = m_Points.ToString();
    }

    private void OnPointsButtonClicked()
    {
        m_WaitingForResponse = true;
        SetButtonsEnabled(false);
        // The server receives the difference, not the target. A current total of 300 and a target
        // of 500 send 200, and lowering the total sends a negative number.
        var adjustment = m_Points - Singleton<VipManager>.Instance.VipPoints;
        ServerManager.Instance.SendMSG_GiveVipPoints(adjustment, (response) =>
        {
            m_WaitingForResponse = false;
            // The response is not inspected. Local VIP data is set to m_Points and then re-read,
            // so the label matches what VipManager reports.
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
        
        ServerManager.Instance.SendMSG_ResetVipRewards((response) =>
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
        
        ServerManager.Instance.SendMSG_ResetFreeVipPoints((response) =>
        {
            m_WaitingForResponse = false;
            Singleton<VipManager>.Instance.VipData.ForceUpdateCollectedFreePoints(false);
            SetButtonsEnabled(true);
        });
    }

    private void SetButtonsEnabled(bool enabled)
    {
        // Passing true includes inactive children, so buttons hidden at the time are switched too.
        var buttons = GetComponentsInChildren<Button>(true);
        foreach(var button in buttons)
        {
            button.interactable = enabled;
        }
    }
}
