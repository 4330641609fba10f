/*
 * Shows a single shared pet tooltip near the mouse pointer. Awake registers the instance as the
 * static singleton and hides the panel; OnDestroy clears it. OpenTooltip only stores the pet, and
 * the next Update fills the panel through DisplayTooltip, then clears the pet so it is drawn once.
 * A click or Escape hides the panel.
 */
using System.Text;
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class PetTooltip : MonoBehaviour
{
	public static PetTooltip s_Singleton { get; private set; }

	public static PetTooltip Get()
	{
		return PetTooltip.s_Singleton;
	}

	public void OpenTooltip(Pet pet)
	{
		// Display is deferred to Update, so several calls in one frame show only the last pet.
		this.m_Pet = pet;
	}

	private void DisplayTooltip()
	{
		this.m_PetImage.SetSprite(this.m_Pet.image, false);
		this.m_PetNameText.text = this.m_Pet.localizedName;
		this.m_RarityText.text = this.m_Pet.localizedRarity;
		this.m_RarityText.color = this.m_Pet.rarityColor;
		this.m_PassiveText.text = this.m_Pet.staticSkill.localizedDescription;
		this.m_StatText.text = this.GetStatString();
		if (this.m_RectTransform == null)
		{
			this.m_RectTransform = base.GetComponent<RectTransform>();
		}
		float canvasScale = Util.GetCanvasScale(this.m_RectTransform);
		this.m_MainPanel.gameObject.SetActive(true);
		// The panel is active only long enough to rebuild its layout, so panelRect below reports
		// its current size.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_RectTransform);
		Canvas.ForceUpdateCanvases();
		this.m_MainPanel.gameObject.SetActive(false);
		RectTransform panelRect = this.m_MainPanel.GetComponent<RectTransform>();
		// X is clamped to [panel width + 2, screen width / scale - 2] and Y to [2, screen height /
		// scale - panel height - 2]. For example, scale 2, mouse (100, 300), panel 200x100 and
		// screen 1920x1080 give x = 45, clamped up to 202, and y = 155, which is within [2, 438].
		this.m_RectTransform.anchoredPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / canvasScale - 5f, panelRect.rect.width + 2f, Screen.width / canvasScale - 2f), Mathf.Clamp(Input.mousePosition.y / canvasScale + 5f, 2f, Screen.height / canvasScale - panelRect.rect.height - 2f));
		this.m_MainPanel.ZoopEvent(true);
		this.m_Pet = null;
	}

	private string GetStatString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		string format = "+{0}{1} {2}";
		for (int i = 0; i < this.m_Pet.stats.Count; i++)
		{
			Pet.Stat stat = this.m_Pet.stats[i];
			float multiplier = 1f;
			string suffix = string.Empty;
			// Percent stats are scaled by 100 before rounding. For example, 0.25 becomes 25, which
			// is formatted and followed by "%".
			if (stat.isPercent)
			{
				multiplier = 100f;
				suffix = "%";
			}
			string amountText = GameUtil.FormatNumber(Mathf.RoundToInt(stat.amount * multiplier));
			stringBuilder.AppendFormat(format, amountText, suffix, stat.statBarName);
			// Newlines go only between entries, so there is no trailing newline, and an empty stat
			// list yields an empty string.
			if (i < this.m_Pet.stats.Count - 1)
			{
				stringBuilder.Append("\n");
			}
		}
		return stringBuilder.ToString();
	}

	private void Awake()
	{
		PetTooltip.s_Singleton = this;
		this.m_MainPanel.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		PetTooltip.s_Singleton = null;
	}

	private void Update()
	{
		// The close check runs before the display step, so a pet opened in the same frame as a
		// click is still shown.
		if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
		{
			this.m_MainPanel.ZoopEvent(false);
		}
		if (this.m_Pet != null)
		{
			this.DisplayTooltip();
		}
	}
}
