/*
 * Pop-up that lists the benefits unlocked at a VIP tier, split into layout groups of at most
 * m_MaxItemsPerLayoutGroup items. It is placed beside a target transform and opened and closed
 * with zoop animations. Open rebuilds the content each time, destroying the previous groups first,
 * and records the screen rect that Update uses to close the pop-up on any mouse press outside it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class VipTooltip : MonoBehaviour 
{
	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (!m_ScreenRect.Contains(Input.mousePosition))
			{
				//Close animation instead of SetActive
				ZoopAnimation.StartZoop(gameObject, false);
			}
		}
	}

	public void Open(GSVipTier tier, RectTransform targetTransform)
	{
		//Initialize
		Initialize();

		//Previous pull of data clean up.
		CleanUp();

		//Setup Header
		m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitHeader", tier.GetSortedIndex() + 1);

		//Setup Items
		m_LayoutExample.SetActive(false);

        // The layout template was just hidden, so only the clones made by CreateLayout, which
        // activates them, appear.
        var benefits = Singleton<VipManager>.Instance.GetSortedUnlockedDisplayBenefits(tier.RequiredPoints);

		RectTransform currentLayout = null;

        for(int i = 0; i < benefits.Count; ++i)
		{
			// Starts a new group every m_MaxItemsPerLayoutGroup items; with 4 per group, items 0–3
			// fill the first group and items 4–7 the second.
			if ((i % m_MaxItemsPerLayoutGroup) == 0)
			{
				currentLayout = CreateLayout();
			}

            CreateItem(benefits[i], currentLayout);
		}

		//We call ForceUpdateCanvases so the Boundary calculates nice and correctly.
		//Additionally we hide the boundary ui temporarily since we don't want to flash
		//the calculations visually.
		gameObject.SetActive(true);
		Canvas.ForceUpdateCanvases();
		gameObject.SetActive(false);

		SetPosition(targetTransform);

		//Open with animation.
		ZoopAnimation.StartZoop(gameObject, true);
	}

	private void Initialize()
	{
		if (m_Initialized)
		{
			return;
		}

		m_ItemExample.gameObject.SetActive(false);

		m_Initialized = true;
	}

	private void CleanUp()
	{
		for (int i = 0; i < m_LayoutGroups.Count; ++i)
		{
			// Detaching first takes the group out of the layout at once, since Destroy only takes
			// effect at the end of the frame.
			m_LayoutGroups[i].transform.SetParent(null);
			Destroy(m_LayoutGroups[i].gameObject);
		}

		m_LayoutGroups.Clear();
	}

	private RectTransform CreateLayout()
	{
		GameObject prefab = GameObject.Instantiate(m_LayoutExample, m_LayoutParent, false);
		prefab.SetActive(true);
		m_LayoutGroups.Add(prefab);
		return prefab.transform as RectTransform;
	}

    private void CreateItem(GSVipBenefit benefit, RectTransform parent)
    {
		GameObject prefab = GameObject.Instantiate(m_ItemExample, parent, false);
		prefab.SetActive(true);
		VipTooltipItem tooltipItem = prefab.GetComponent<VipTooltipItem>();
		tooltipItem.Setup(benefit);
    }

	private void SetPosition(RectTransform targetTransform)
	{
		RectTransform rectTransform = transform as RectTransform;
		RectTransform boundaryRectTransform = transform.parent as RectTransform;
		// The tooltip is parented to the target for now, so anchoredPosition is measured from it.
		rectTransform.SetParent(targetTransform);
		
		// The offset is half the sum of both sizes with x negated: a 200x100 tooltip beside a
		// 50x50 target gives (-125, 75) before m_PositionOffset is added.
		Vector2 offset = (rectTransform.rect.size + targetTransform.rect.size) * new Vector2(-1, 1) * 0.5f;
		rectTransform.anchoredPosition = offset + m_PositionOffset;

		m_ScreenRect = Core.Util.ScreenRectForRectTransform(rectTransform, null);

		// Keeping world position returns the tooltip to its boundary parent at the same on-screen
		// spot used for m_ScreenRect.
		rectTransform.SetParent(boundaryRectTransform, true);
	}
}
