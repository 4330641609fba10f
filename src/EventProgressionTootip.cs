/*
 * Builds and shows a popup for one progression-event goal. Setup stores the goal, progress and
 * target, fills the text and image, then places the popup over the target and starts its opening
 * zoop. Placement depends on the layout rebuild at the end of SetupDisplay, because the clamping
 * reads the popup's rect size. While the popup is open, Update watches for a mouse press outside
 * it and plays the closing zoop. m_Closing blocks repeat triggers until the animation's callback
 * clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionTootip : MonoBehaviour
{
	void Awake()
	{
		m_RectTransform = transform as RectTransform;
		m_ZoopAnimation = GetComponentInChildren<ZoopAnimation>(true);
	}
	void Update()
	{
		// A press inside the popup does nothing. m_Closing stays true until the closing animation
		// calls back, so clicks during the animation can't start a second close.
		if (!m_Closing && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition))
		{
			m_Closing = true;
			ZoopAnimation.StartZoop(m_ZoopAnimation.gameObject, false, delegate()
			{
				m_Closing = false;
			});
		}
	}
	public void Setup(GSProgressionEventGoal goalData, long progress, bool collected, RectTransform target)
	{
		m_GoalData = goalData;
		m_Progress = progress;
		m_Collected = collected;
		m_TargetTransform = target;
		m_Tooltip = GSStaticData<GSTooltip>.ByID(m_GoalData.rewardTooltipID);
		// If no tooltip record is found, the popup is left untouched and nothing is shown.
		if (m_Tooltip != null)
		{
			SetupDisplay();
			SetPosition();
			// SetupDisplay activated the object only to build its layout. It is hidden again here,
			// before the opening ZoopEvent call.
			base.gameObject.SetActive(false);
			m_ZoopAnimation.ZoopEvent(true);
		}
	}
	private void SetupDisplay()
	{
		GSProgressionEvent gSProgressionEvent = GSStaticData<GSProgressionEvent>.ByID(m_GoalData.progressionEventID);
		string resourceName = string.Empty;
		if (gSProgressionEvent != null)
		{
			switch (gSProgressionEvent.progressionType)
			{
			case GSProgressionEvent.ProgressionType.item:
			{
				GSItem item = DB.ItemDB.GetItem(gSProgressionEvent.progressionId);
				if (item != null)
				{
					resourceName = item.localizedDisplayName;
				}
				break;
			}
			case GSProgressionEvent.ProgressionType.xp:
				resourceName = "XP";
				break;
			case GSProgressionEvent.ProgressionType.summon:
			case GSProgressionEvent.ProgressionType.bounty:
			case GSProgressionEvent.ProgressionType.pvp_kills:
				resourceName = gSProgressionEvent.resourceName.Localize();
				break;
			// Other types keep an empty resourceName, so the header is still formatted, just with
			// an empty name argument.
			default:
				Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", new object[]
				{
					gSProgressionEvent.progressionType
				});
				break;
			}
			string headerText = m_Tooltip.headerText.Localize(new object[]
			{
				m_GoalData.requiredCount,
				resourceName
			});
			string contentsText = string.Empty;
			GSItem gSItem = GSStaticData<GSItem>.ByID(m_GoalData.rewardItemID.ToString());
			if (gSItem != null)
			{
				List<DB.CraftingDB.QuantityChanceItem> flattened = new List<DB.CraftingDB.QuantityChanceItem>();
				int category = gSItem.category;
				// The reward item's category picks the flatten routine: 2 uses FlattenPackQC, 8
				// uses FlattenCraftQC, 26 uses FlattenMultipurposeQC by name_id, and any other
				// category uses FlattenItemQC.
				if (category != 2)
				{
					if (category != 8)
					{
						if (category != 26)
						{
							flattened = DB.CraftingDB.FlattenItemQC(m_GoalData.rewardItemID);
						}
						else
						{
							flattened = DB.CraftingDB.FlattenMultipurposeQC(gSItem.name_id);
						}
					}
					else
					{
						flattened = DB.CraftingDB.FlattenCraftQC(m_GoalData.rewardItemID);
					}
				}
				else
				{
					flattened = DB.CraftingDB.FlattenPackQC(m_GoalData.rewardItemID);
				}
				// Like items are merged into one entry each, then ordered by category before the
				// text is built.
				List<DB.CraftingDB.QuantityChanceItem> contents = new List<DB.CraftingDB.QuantityChanceItem>(DB.CraftingDB.GroupLikeItems(flattened, true).Values);
				contents = DB.CraftingDB.SortItemsByCategory(contents);
				for (int i = 0; i < contents.Count; i++)
				{
					DB.CraftingDB.QuantityChanceItem quantityChanceItem = contents[i];
					string entryText = quantityChanceItem.item.localizedDisplayName;
					int? pieceCount = null;
					// Category 3 entries take the character from val1 of the item's first
					// attribute. If the user already owns that unit, the shown quantity becomes
					// the summon group's heroPiecesMin and the name is wrapped in the owned-token
					// text.
					if (quantityChanceItem.item.category == 3)
					{
						List<GSItemAttributes> itemAttributes = DB.ItemDB.GetItemAttributes(quantityChanceItem.item.ID);
						GSCharacter gSCharacter = GSCharacter.ByClassID(itemAttributes[0].val1);
						entryText = Core.Str.Build(new string[]
						{
							gSCharacter.localizedDisplayName,
							" ",
							gSCharacter.localizedName
						});
						if (BlitzHelper.currentUser.GetUnitByClassID(gSCharacter.classID) != null)
						{
							string id = null;
							if (quantityChanceItem.item != null)
							{
								List<GSItemAttributes> itemAttributes2 = DB.ItemDB.GetItemAttributes(quantityChanceItem.item.ID);
								// Each attribute with a non-empty stringValA overwrites id, so the
								// last such attribute wins.
								foreach (GSItemAttributes gSItemAttributes in itemAttributes2)
								{
									if (!string.IsNullOrEmpty(gSItemAttributes.stringValA))
									{
										id = gSItemAttributes.stringValA;
									}
								}
							}
							if (!string.IsNullOrEmpty(id))
							{
								pieceCount = new int?(GSSummonGroup.BySummonGroupID(GSStaticData<GSSummonKey>.ByID(id).summonGroupID).heroPiecesMin);
							}
							entryText = "TXT_Unit_Owned_Token".Localize(new object[]
							{
								entryText
							});
						}
					}
					else if (quantityChanceItem.item.category == 11)
					{
						GSCharacter gSCharacter2 = GSCharacter.ByTokenID(quantityChanceItem.item.ID);
						entryText = Core.Str.Build(new string[]
						{
							gSCharacter2.localizedDisplayName,
							" ",
							gSCharacter2.localizedName
						});
						entryText = "TXT_Unit_Owned_Token".Localize(new object[]
						{
							entryText
						});
					}
					else if (quantityChanceItem.item.category == 26)
					{
						entryText = ((quantityChanceItem.currencyType != LocalUser.CurrencyEnum.coins) ? "Data_GSTooltip_headerText_Crowns".Localize() : "Data_GSTooltip_headerText_Coins".Localize());
					}
					// For example, min 3 and max 3 gives "3 Name", and min 2 and max 5 gives "2-5
					// Name". A piece count of 10 gives "10 Name" whatever the quantities are.
					if (pieceCount == null)
					{
						if (quantityChanceItem.minQuantity == quantityChanceItem.maxQuantity)
						{
							entryText = entryText.Insert(0, quantityChanceItem.minQuantity.ToString() + " ");
						}
						else
						{
							entryText = entryText.Insert(0, string.Concat(new object[]
							{
								quantityChanceItem.minQuantity,
								"-",
								quantityChanceItem.maxQuantity,
								" "
							}));
						}
					}
					else
					{
						entryText = entryText.Insert(0, pieceCount.Value.ToString() + " ");
					}
					// Every entry but the last gets a trailing comma, so the list reads like "3 A,
					// 2-5 B".
					if (i < contents.Count - 1)
					{
						entryText += ", ";
					}
					contentsText = Core.Str.Build(new string[]
					{
						contentsText,
						entryText
					});
				}
			}
			m_Image.SetSprite(m_Tooltip.image, false);
			// A goal that is reached but not yet collected shows the collect container, with the
			// header as the description. Otherwise the header is the title and the reward list is
			// the description.
			if (m_Progress >= m_GoalData.requiredCount && !m_Collected)
			{
				m_CollectContainer.SetActive(true);
				m_TitleText.gameObject.SetActive(false);
				m_DescriptionText.text = headerText;
			}
			else
			{
				m_CollectContainer.SetActive(false);
				m_TitleText.gameObject.SetActive(true);
				m_TitleText.text = headerText;
				m_DescriptionText.text = contentsText;
			}
			base.gameObject.SetActive(true);
			// Forces the layout now so m_RectTransform.rect holds its final size when SetPosition
			// clamps it in the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
		}
	}
	private void SetPosition()
	{
		Transform parent = m_RectTransform.parent;
		int siblingIndex = m_RectTransform.GetSiblingIndex();
		// Parenting under the target and zeroing anchoredPosition moves the popup onto the target.
		// Reparenting with worldPositionStays true keeps that world position under the original
		// parent, and the sibling order is then restored.
		m_RectTransform.SetParent(m_TargetTransform, false);
		m_RectTransform.anchoredPosition = Vector2.zero;
		m_RectTransform.SetParent(parent, true);
		m_RectTransform.SetSiblingIndex(siblingIndex);
		m_RectTransform.anchoredPosition = GetPosition();
	}
	private Vector2 GetPosition()
	{
		RectTransform canvasRect = base.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
		float xposition = this.GetXPosition(canvasRect);
		float yposition = this.GetYPosition(canvasRect);
		return new Vector2(xposition, yposition);
	}
	private float GetXPosition(RectTransform canvasRect)
	{
		// Clamps the centre to within plus or minus half the canvas width. For example, with half
		// width 100 and half canvas 400, x 350 overshoots by 50 and becomes 300. For x -350 the
		// left edge is -450, and Abs(-450) - 400 = 50 moves it to -300.
		float halfWidth = m_RectTransform.rect.width * 0.5f;
		float halfCanvasWidth = canvasRect.rect.width * 0.5f;
		float x = m_RectTransform.anchoredPosition.x;
		if (x + halfWidth > halfCanvasWidth)
		{
			x -= x + halfWidth - halfCanvasWidth;
		}
		else if (x - halfWidth < -halfCanvasWidth)
		{
			x += Mathf.Abs(x - halfWidth) - halfCanvasWidth;
		}
		return x;
	}
	private float GetYPosition(RectTransform canvasRect)
	{
		if (m_TargetTransform == null)
		{
			return 0f;
		}
		float halfHeight = m_RectTransform.rect.height * 0.5f;
		float halfCanvasHeight = canvasRect.rect.height * 0.5f;
		// Lifts the popup by its own half height, the target's half height and m_YOffset so it
		// sits above the target. It is then clamped to plus or minus half the canvas height, the
		// same way GetXPosition clamps the width.
		float y = m_RectTransform.anchoredPosition.y + halfHeight + m_TargetTransform.rect.height * 0.5f + m_YOffset;
		if (y + halfHeight > halfCanvasHeight)
		{
			y -= y + halfHeight - halfCanvasHeight;
		}
		else if (y - halfHeight < -halfCanvasHeight)
		{
			y += Mathf.Abs(y - halfHeight) - halfCanvasHeight;
		}
		return y;
	}
}
