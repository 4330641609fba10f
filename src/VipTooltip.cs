/*
 * Builds a tooltip that lists the benefits unlocked at a VIP tier in cloned layout rows, places it
 * beside a target rect, and closes it on any click outside its screen area. Open clears the
 * previous rows, rebuilds them and forces a layout pass so that sizes are known. SetPosition then
 * computes the placement and the screen rect that Update tests against.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class VipTooltip : MonoBehaviour
{
   [SerializeField]
   private Text m_HeaderText;
   [SerializeField]
   private RectTransform m_LayoutParent;
   [SerializeField]
   private GameObject m_LayoutExample;
   [SerializeField]
   private GameObject m_ItemExample;
   /// <summary>
   /// Must be positive, because Open groups items with i % this value, which throws for zero.
   /// </summary>
   [SerializeField]
   private int m_MaxItemsPerLayoutGroup = 4;
   [SerializeField]
   private Vector2 m_PositionOffset = Vector2.zero;
   private bool m_Initialized;
   private List<GameObject> m_LayoutGroups;
   private Rect m_ScreenRect;

   private VipTooltip() {
      this.m_LayoutGroups = new List<GameObject>();
   }

   /// <summary>
   /// m_ScreenRect is set only by SetPosition, so this test relies on Open having run.
   /// </summary>
   private void Update() {
      if(Input.GetMouseButtonDown(0) && !this.m_ScreenRect.Contains(Input.mousePosition)) {
         ZoopAnimation.StartZoop(this.gameObject, false, null);
      }

   }

   public void Open(GSVipTier tier, RectTransform targetTransform) {
      this.Initialize();
      this.CleanUp();
      this.m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitHeader", new object[]{tier.GetSortedIndex() + 1});
      this.m_LayoutExample.SetActive(false);
      List<GSVipBenefit> sortedUnlockedDisplayBenefits = Singleton<VipManager>.Instance.GetSortedUnlockedDisplayBenefits(tier.RequiredPoints);
      RectTransform rectTransform = null;

      for(int i = 0; i < sortedUnlockedDisplayBenefits.Count; ++i) {
         // Starts a new row every m_MaxItemsPerLayoutGroup items. With 4 per row and 9 benefits,
         // rows begin at i = 0, 4 and 8 and hold 4, 4 and 1 items.
         if(i % this.m_MaxItemsPerLayoutGroup == 0) {
            rectTransform = this.CreateLayout();
         }

         this.CreateItem(sortedUnlockedDisplayBenefits[i], rectTransform);
      }

      // Briefly activating the tooltip and forcing a canvas update makes the layout compute real
      // sizes, which SetPosition reads from rect.size; the zoop then shows it again.
      this.gameObject.SetActive(true);
      Canvas.ForceUpdateCanvases();
      this.gameObject.SetActive(false);
      this.SetPosition(targetTransform);
      ZoopAnimation.StartZoop(this.gameObject, true, null);
   }

   private void Initialize() {
      if(!this.m_Initialized) {
         this.m_ItemExample.gameObject.SetActive(false);
         this.m_Initialized = true;
      }

   }

   /// <summary>
   /// Detaching before Destroy takes old rows out of the layout at once, because Destroy only takes
   /// effect later in the frame.
   /// </summary>
   private void CleanUp() {
      for(int i = 0; i < this.m_LayoutGroups.Count; ++i) {
         this.m_LayoutGroups[i].transform.SetParent(null);
         UnityEngine.Object.Destroy(this.m_LayoutGroups[i].gameObject);
      }

      this.m_LayoutGroups.Clear();
   }

   private RectTransform CreateLayout() {
      GameObject layout = Instantiate(this.m_LayoutExample, this.m_LayoutParent, false);
      layout.SetActive(true);
      this.m_LayoutGroups.Add(layout);
      return layout.transform as RectTransform;
   }

   private void CreateItem(GSVipBenefit benefit, RectTransform parent) {
      GameObject item = Instantiate(this.m_ItemExample, parent, false);
      item.SetActive(true);
      VipTooltipItem tooltipItem = item.GetComponent<VipTooltipItem>();
      tooltipItem.Setup(benefit);
   }

   private void SetPosition(RectTransform targetTransform) {
      RectTransform rectTransform = this.transform as RectTransform;
      RectTransform originalParent = this.transform.parent as RectTransform;
      rectTransform.SetParent(targetTransform);
      // Example: a 200x100 tooltip and a 50x50 target give (250, 150) * (-0.5, 0.5) = (-125, 75),
      // which moves it left by half the summed widths and up by half the summed heights.
      Vector2 offset = (rectTransform.rect.size + targetTransform.rect.size) * new Vector2(-1.0F, 1.0F) * 0.5F;
      rectTransform.anchoredPosition = offset + this.m_PositionOffset;
      this.m_ScreenRect = Util.ScreenRectForRectTransform(rectTransform, null);
      // Reparenting with worldPositionStays keeps the placement that was computed under the
      // target.
      rectTransform.SetParent(originalParent, true);
   }
}
