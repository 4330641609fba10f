/*
 * Plays a card-by-card reveal of the rewards in a server response and then hands control back to
 * the caller. Setup stores the response, chest skin and options, picks a layout aspect from the
 * screen ratio, counts the rewards, hides other overlay canvases and starts the StartSequence
 * coroutine. StartSequence runs one coroutine per reward category in a fixed order. Each one fills
 * the shared display card (rewardCardItem) and the title text, clones a small card into
 * finalRewards, and waits on DisplayReward unless skipAll is set. Input handlers for the
 * background, skip and ad buttons only set flags (MousePressed, skipAll, skipFinal) or jump
 * animations to their end, so the running coroutines decide what happens next. In quick-loot mode
 * an ad button can request doubled loot, and a successful reply labels every collected card with a
 * bonus amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using Core;
using DB;
using DG.Tweening;
using I2.Loc;
using ServerObjects;
using UI;
using UnityEngine;
using UnityEngine.UI;

public partial class RewardSequenceScreen : GameMenu
{
    public RewardSequenceScreen()
    {
        // Scale table for 4:3 screens, keyed by the integers 5 through 13. Values fall from 1 to
        // 0.45 as the key grows, and there is no entry outside that range.
        this.rewardCardScales43 = new Dictionary<int, float>
        {
            { 5, 1f },
            { 6, 0.85f },
            { 7, 0.75f },
            { 8, 0.65f },
            { 9, 0.6f },
            { 10, 0.55f },
            { 11, 0.5f },
            { 12, 0.48f },
            { 13, 0.45f }
        };
        // The 16:9 table stays at full scale up to key 7 and only drops to 0.6 at 13, so wider
        // screens shrink later than 4:3.
        this.rewardCardScales169 = new Dictionary<int, float>
        {
            { 5, 1f },
            { 6, 1f },
            { 7, 1f },
            { 8, 0.9f },
            { 9, 0.8f },
            { 10, 0.75f },
            { 11, 0.7f },
            { 12, 0.65f },
            { 13, 0.6f }
        };
        // The 16:10 table sits between the other two: full scale up to key 6 and 0.55 at key 13.
        this.rewardCardScales1610 = new Dictionary<int, float>
        {
            { 5, 1f },
            { 6, 1f },
            { 7, 0.92f },
            { 8, 0.82f },
            { 9, 0.75f },
            { 10, 0.68f },
            { 11, 0.62f },
            { 12, 0.58f },
            { 13, 0.55f }
        };
        this.finalRewards = new List<RewardCardItem>();
        // Resting x position for the title text area when BackgroundButtonPressed snaps it into
        // place. AdjustTextSizes raises it to 520.
        this.titleTextXPosition = 315;
        // Maps character rarity 1 to 6 to the Spine skin names that SetCharacterData and
        // SetHeroData put on cardAnim. A rarity outside 1 to 6 makes the indexer throw
        // KeyNotFoundException.
        this.raritySkinNames = new Dictionary<int, string>
        {
            { 1, "Common" },
            { 2, "Rare" },
            { 3, "Very Rare" },
            { 4, "Epic" },
            { 5, "Legendary" },
            { 6, "Super_Legendary" }
        };
        // Canvas GameObject names that DisableOverlayCanvases leaves switched on, so these
        // canvases stay visible during the sequence.
        this.m_DontDisableCanvases = new HashSet<string>
        {
            "RewardSequenceOverlay",
            "Tooltip"
        };
        // Default chest skin; Setup always overwrites it with its chestType argument.
        this.chestType = Skintype.Treasure;
    }

    /// <summary>
    /// Raised by DoCloseDown after closeCallback. Because it is static, listeners can subscribe
    /// without a reference to the screen instance.
    /// </summary>
    public static event RewardSequenceScreen.RewardSquenceCompleted OnRewardSquenceCompleted;

    /// <summary>
    /// Set by the background and skip handlers. DelayCanvasEnableTrue skips its half-second wait
    /// when the flag is already set.
    /// </summary>
    public bool MousePressed
    {
        get
        {
            return this._mousePressed;
        }
        set
        {
            this._mousePressed = value;
        }
    }

    /// <summary>
    /// Offsets the tier from Skintype value 8, clamping low tiers. Tier 1 gives 8 and tier 3 gives
    /// 10; tier 0 or any negative tier also gives 8.
    /// </summary>
    public static Skintype GetSkinForPvpTier(int pvpTier)
    {
        Skintype pvpTierSkin = (Skintype)(8 + Mathf.Max(pvpTier - 1, 0));
        return pvpTierSkin;
    }

    /// <summary>
    /// Gives the title a minimum height and preferred width, enlarges the text area and font, and
    /// moves the title's resting x to 520. Setup calls it once for any aspect ratio of 1.2 or more.
    /// </summary>
    public void AdjustTextSizes()
    {
        LayoutElement layout = this.titleText.gameObject.AddComponent<LayoutElement>();
        layout.minHeight = 48f;
        layout.preferredWidth = 500f;
        this.textAreaPosition.GetComponent<RectTransform>().sizeDelta = new Vector2(810f, 299f);
        this.titleText.fontSize = 52;
        this.titleTextXPosition = 520;
    }

    /// <summary>
    /// Entry point. The input blocker enabled here is released at the start of StartSequence, so
    /// input stays blocked until the coroutine first runs.
    /// </summary>
    public void Setup(ServerObj_Response response, Skintype chestType, Action closeCallback = null, SideQuestDB.SideQuest sideQuest = null, bool isQuickLoot = false)
    {
        LoadingManager.Instance.EnableInputBlocker();
        // Picks the first threshold the ratio meets. 1920x1080 gives 1.78 and asp169; 1280x800
        // gives exactly 1.6 and asp1610; 1024x768 gives 1.3333 and asp43; 1280x1024 gives 1.25 and
        // asp54. Below 1.2, currentAspect is left unchanged and the default text sizes stay.
        this.aspectRatio = (float)Screen.width / (float)Screen.height;
        if (aspectRatio >= 1.7f)
        {
            AdjustTextSizes();
            this.currentAspect = Aspect.asp169;
        }
        else if (aspectRatio >= (1.6f))
        {
            AdjustTextSizes();
            this.currentAspect = Aspect.asp1610;
        }
        else if (aspectRatio >= (1.333f))
        {
            AdjustTextSizes();
            this.currentAspect = Aspect.asp43;
        }
        else if (aspectRatio >= 1.2f)
        {
            AdjustTextSizes();
            this.currentAspect = Aspect.asp54;
        }
        this.response = response;
        this.chestType = chestType;
        this.sideQuest = sideQuest;
        this.closeCallback = closeCallback;
        this.m_IsQuickLoot = isQuickLoot;
        // rewardCounter is the reward count minus one. A single reward gives 0, which sets
        // oneItemOnly and skips the final sequence. Zero rewards gives -1, which leaves
        // oneItemOnly false.
        this.rewardCounter = this.PreCountRewards();
        this.oneItemOnly = this.rewardCounter == 0;
        // Runs before the sequence starts so other overlay UI is hidden during the reveal.
        // DoCloseDown re-enables exactly the canvases recorded here.
        this.DisableOverlayCanvases();
        // The text group starts fully transparent; BackgroundButtonPressed forces it to alpha 1
        // when the player taps.
        this.cg.alpha = 0f;
        this.isPVP = (chestType == Skintype.PVP);
        // The ad button is shown only for quick loot. It is greyed out when no watches remain or
        // no rewarded video is loaded, and Update repeats this check every frame.
        this.adMobButton.gameObject.SetActive(this.m_IsQuickLoot);
        if (this.m_IsQuickLoot)
        {
            if (AdUnitManager.Instance.GetRemainingWatchCount("quickloot") > 0 && AdManager.Instance.HasRewardedVideoLoaded())
            {
                UIDesaturater.SetDesaturated(this.adMobButton.gameObject, false);
            }
            else
            {
                UIDesaturater.SetDesaturated(this.adMobButton.gameObject, true);
            }
        }
        base.StartCoroutine(this.StartSequence());
    }

    private IEnumerator StartSequence()
    {
        LoadingManager.Instance.DisableInputBlocker();
        this.androidButton.enabled = true;
        // GetComponentInChildren finds the first RewardCardItem on this object or its children.
        // This single display card is reused for every reward, while the cards in finalRewards are
        // separate instances.
        this.rewardCardItem = base.GetComponentInChildren<RewardCardItem>();
        this.rewardCardItem.HeroGO.SetActive(false);
        this.rewardCardItem.anim.gameObject.SetActive(false);
        // Stores the text area's starting position before any tween moves it.
        this.initialTextAreaPosition = this.textAreaPosition.localPosition;
        this.chestAnim = this.ChestSkeleton.GetComponent<Spine.Unity.SkeletonAnimation>();
        this.cardAnim = this.CardSkeleton.GetComponent<Spine.Unity.SkeletonAnimation>();
        // The chest skin is looked up by the enum member's name, so each Skintype name used here
        // must exist as a skin in the chest skeleton.
        this.chestAnim.skeleton.SetSkin(this.chestType.ToString());
        this.EnableCardGFX(false);
        // Each category coroutine finishes before the next starts. The categories therefore always
        // play in this order: characters, hero tokens, currencies, pets, items, stamina, XP.
        yield return base.StartCoroutine(this.DoCharacters());
        yield return base.StartCoroutine(this.DoHeroes());
        yield return base.StartCoroutine(this.DoCurrencies());
        yield return base.StartCoroutine(this.DoPets());
        yield return base.StartCoroutine(this.DoItems());
        yield return base.StartCoroutine(this.DoStamina());
        yield return base.StartCoroutine(this.DoXP());
        this.zoopCounterTextGO.SetActive(false);
        // The summary sequence runs only when the counter did not mark a single-reward result.
        if (!this.oneItemOnly)
        {
            yield return base.StartCoroutine(this.DoFinalSequence());
        }
        // Closing down also stops this coroutine, which is why it is the last step.
        this.DoCloseDown();
        yield break;
    }

    /// <summary>
    /// Counts rewards with roughly the same filters the Do* coroutines use. Units need a non-null
    /// value, and items need an ItemDB record; the item count covers both hero tokens and ordinary
    /// items. Currencies need a positive amount, and pets need a non-null entry. Positive loot
    /// tokens count as 1, and a side quest counts as 1 for its XP. Example: two items and one
    /// currency give 3 and a return of 2. A null response returns -1.
    /// </summary>
    private int PreCountRewards()
    {
        int count = 0;
        if (this.response != null)
        {
            count += ((this.response.unitsAdded == null) ? 0 : this.response.unitsAdded.Count((KeyValuePair<int, unitDataObj> x) => x.Value != null));
            count += ((this.response.itemsAdded == null) ? 0 : this.response.itemsAdded.Count((itemsAddedObj x) => ItemDB.GetItem(x.itemID) != null));
            count += ((this.response.curAdded == null) ? 0 : this.response.curAdded.Count((currAddedObj x) => x != null && x.amount > 0));
            count += ((this.response.petAdded == null) ? 0 : this.response.petAdded.Count((Pet x) => x != null));
            count += ((this.response.lootTokensAdded <= 0) ? 0 : 1);
            count += ((this.sideQuest == null) ? 0 : 1);
        }
        return count - 1;
    }

    /// <summary>
    /// FindObjectsOfType returns canvases on active objects only. Among those, only enabled
    /// ScreenSpaceOverlay canvases outside the exclusion set are disabled and recorded. Canvases
    /// that were already off are not recorded, so closing down will not turn them on.
    /// </summary>
    public void DisableOverlayCanvases()
    {
        Canvas[] canvases = UnityEngine.Object.FindObjectsOfType<Canvas>();
        this.canvasesToDisable = new List<Canvas>(canvases.Length);
        for (int i = 0; i < canvases.Length; i++)
        {
            if (!this.m_DontDisableCanvases.Contains(canvases[i].gameObject.name))
            {
                if (canvases[i].enabled && canvases[i].renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    this.canvasesToDisable.Add(canvases[i]);
                    canvases[i].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Handles a tap anywhere on the background. Taps are ignored while a quick-loot ad is playing.
    /// During the final sequence a tap only raises the skip flags; otherwise it jumps the current
    /// reveal straight to its finished state.
    /// </summary>
    public void BackgroundButtonPressed()
    {
        if (m_IsQuickLoot && (AdManager.Instance.AdRunning))
        {
            return;
        }
        if (this.isFinalSequence)
        {
            this.MousePressed = true;
            this.skipFinal = true;
            return;
        }
        Debug.Log("clickBG");
        // Jumps chest track 0 and card track 1 to their end times so the opening animations appear
        // complete at once.
        if (this.chestAnim != null && this.chestAnim.state != null && this.chestAnim.state.GetCurrent(0) != null)
        {
            if (this.chestAnim.state.GetCurrent(0).Time < this.chestAnim.state.GetCurrent(0).EndTime)
            {
                this.chestAnim.state.GetCurrent(0).Time = this.chestAnim.state.GetCurrent(0).EndTime;
            }
        }
        if (this.cardAnim != null && this.cardAnim.state != null && this.cardAnim.state.GetCurrent(1) != null)
        {
            if (this.cardAnim.state.GetCurrent(1).Time < this.cardAnim.state.GetCurrent(1).EndTime)
            {
                this.cardAnim.state.GetCurrent(1).Time = this.cardAnim.state.GetCurrent(1).EndTime;
            }
        }
        // DOKill(true) completes running tweens before killing them, so their end values are
        // applied before the lines below set the final state directly.
        this.textAreaPosition.DOKill(true);
        this.cg.DOKill(true);
        // A zero-duration move places the text area at its resting x immediately.
        this.textAreaPosition.DOLocalMoveX(this.titleTextXPosition, 0f, false).SetEase(Ease.InBounce);
        this.cg.alpha = 1f;
        this.zoopCounterTextGO.SetActive(true);
        this.zoopCounterTextGO.transform.DOKill(true);
        this.zoopCounterTextGO.transform.localScale = Vector3.one;
        this.rewardCardItem.zoopText.DOKill(true);
        this.rewardCardItem.zoopText.gameObject.transform.DOKill(true);
        this.rewardCardItem.zoopText.gameObject.SetActive(true);
        // Restores full alpha and unit scale on the count text in case a tween was killed part-way
        // through a fade or scale.
        this.rewardCardItem.zoopText.color = new Color(this.rewardCardItem.zoopText.color.r, this.rewardCardItem.zoopText.color.g, this.rewardCardItem.zoopText.color.b, 1f);
        this.rewardCardItem.zoopText.gameObject.transform.localScale = Vector3.one;
        // Only for hero rewards, the token fill bar is rebuilt from the character and quantity
        // last stored by DoHeroes or SetupHero.
        if (this.hero)
        {
            this.heroTokenFillMenu.gameObject.SetActive(true);
            this.heroTokenFillMenu.Initialize(this.currentCharacter, this.currentTokenQty, false);
        }
        this.EnableCardGFX(true);
        this.MousePressed = true;
    }

    /// <summary>
    /// Shows each added unit whose class ID resolves to a character. The display card gets the
    /// character image, the rarity icon and title text with race as the description. The cloned
    /// card adds the electric_current animation. Units whose class ID does not resolve are skipped
    /// silently.
    /// </summary>
    private IEnumerator DoCharacters()
    {
        if (this.response.unitsAdded != null)
        {
            foreach (KeyValuePair<int, unitDataObj> kvp in this.response.unitsAdded)
            {
                GSCharacter c = GSCharacter.ByClassID(kvp.Value.classID);
                if (c != null)
                {
                    // The display card is filled with small set to false, so the electric
                    // animation plays only on the clone made below.
                    this.SetCharacterData(this.rewardCardItem, c, 0, false);
                    this.SetupHero(c, 0);
                    this.rewardCardItem.rarityImage.gameObject.SetActive(true);
                    this.rewardCardItem.rarityImage.SetSprite(c.rarityIcon, false);
                    RewardCardItem rci = this.InstatiateRewardItem(true, true);
                    this.SetCharacterData(rci, c, 0, true);
                    this.finalRewards.Add(rci);
                    if (!this.skipAll)
                    {
                        yield return base.StartCoroutine(this.DisplayReward(false));
                    }
                }
            }
            // The rarity icon is used only by characters, so it is hidden once they are done.
            this.rewardCardItem.rarityImage.gameObject.SetActive(false);
        }
        // Clears the hero frame and animation on the display card so the next category starts from
        // the plain item layout.
        this.RewardCardItemDisableHeroStuff(false, false);
        yield break;
    }

    /// <summary>
    /// Items in category 11 are treated as hero tokens and mapped to a character through the
    /// token's item ID. The title uses display name plus name, the description is hidden, and the
    /// quantity is stored for the fill bar shown on a background tap.
    /// </summary>
    private IEnumerator DoHeroes()
    {
        if (this.response.itemsAdded != null)
        {
            foreach (itemsAddedObj item in this.response.itemsAdded)
            {
                GSItem itemData = ItemDB.GetItem(item.itemID);
                if (itemData != null && itemData.category == 11)
                {
                    GSCharacter c = GSCharacter.ByTokenID(itemData.ID);
                    if (c != null)
                    {
                        this.SetHeroData(this.rewardCardItem, c, item.quantity, false);
                        this.SetTextDescriptions(c.localizedDisplayName.ToUpper() + " " + c.localizedName.ToUpper(), c.localizedRarityName, string.Empty, c.rarityColor, false);
                        this.currentCharacter = c;
                        this.currentTokenQty = item.quantity;
                        RewardCardItem rci = this.InstatiateRewardItem(true, true);
                        this.SetHeroData(rci, c, item.quantity, true);
                        this.finalRewards.Add(rci);
                        if (!this.skipAll)
                        {
                            yield return base.StartCoroutine(this.DisplayReward(false));
                        }
                    }
                }
            }
        }
        this.RewardCardItemDisableHeroStuff(false, false);
        yield break;
    }

    /// <summary>
    /// Only currencies with a positive amount are shown. The title is passed empty because
    /// SetCurrencyData writes the title from the currency type right after.
    /// </summary>
    private IEnumerator DoCurrencies()
    {
        if (this.response.curAdded != null)
        {
            foreach (currAddedObj currencies in this.response.curAdded)
            {
                if (currencies.amount > 0)
                {
                    this.SetTextDescriptions(string.Empty, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), string.Empty, new Color(1f, 0.92f, 0.44f, 1f), true);
                    this.SetCurrencyData(this.rewardCardItem, currencies);
                    RewardCardItem rci = this.InstatiateRewardItem(false, false);
                    this.SetCurrencyData(rci, currencies);
                    this.finalRewards.Add(rci);
                    if (!this.skipAll)
                    {
                        yield return base.StartCoroutine(this.DisplayReward(false));
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Each server pet is converted first, and entries that fail to convert are skipped. The
    /// description line shows the pet's static skill description.
    /// </summary>
    private IEnumerator DoPets()
    {
        if (this.response.petAdded != null)
        {
            foreach (Pet serverPet in this.response.petAdded)
            {
                Pet petAdded = Pet.FromServer(serverPet);
                if (petAdded != null)
                {
                    this.SetTextDescriptions(petAdded.localizedName.ToUpper(), petAdded.localizedRarity.ToUpper(), petAdded.staticSkill.localizedDescription, petAdded.rarityColor, true);
                    this.SetPetData(this.rewardCardItem, petAdded);
                    RewardCardItem rci = this.InstatiateRewardItem(false, false);
                    this.SetPetData(rci, petAdded);
                    this.finalRewards.Add(rci);
                    if (!this.skipAll)
                    {
                        yield return base.StartCoroutine(this.DisplayReward(false));
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Shows every ordinary item, meaning any item with an ItemDB record whose category is not the
    /// hero-token category 11.
    /// </summary>
    private IEnumerator DoItems()
    {
        if (this.response.itemsAdded != null)
        {
            foreach (itemsAddedObj item in this.response.itemsAdded)
            {
                if (item != null)
                {
                    GSItem itemData = ItemDB.GetItem(item.itemID);
                    if (itemData != null && itemData.category != 11)
                    {
                        // The type label is chosen by name substring, checking "key" before "xp".
                        // "Gold Key" gets the summoner label, "XP Potion" gets the XP resource
                        // label, and any other name gets an empty label.
                        string typText = string.Empty;
                        if (itemData.name != null && itemData.name.ToLower().Contains("key"))
                        {
                            typText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Summoner.ToUpper();
                        }
                        else if (itemData.name != null && itemData.name.ToLower().Contains("xp"))
                        {
                            typText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_XPResource.ToUpper();
                        }
                        string name = (itemData.localizedDisplayName == null) ? string.Empty : itemData.localizedDisplayName.ToUpper();
                        this.SetTextDescriptions(name, typText, itemData.localizedDisplayDescription, new Color(1f, 0.92f, 0.44f, 1f), true);
                        this.SetItemData(this.rewardCardItem, itemData, item.quantity, false);
                        RewardCardItem rci = this.InstatiateRewardItem(false, false);
                        this.SetItemData(rci, itemData, item.quantity, false);
                        this.finalRewards.Add(rci);
                        if (!this.skipAll)
                        {
                            yield return base.StartCoroutine(this.DisplayReward(false));
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Shown once when the response carries loot tokens. The item record with ID 72102 supplies the
    /// name, description and sprite, and the amount is floored (2.7 becomes "x2").
    /// </summary>
    private IEnumerator DoStamina()
    {
        if (this.response.lootTokensAdded > 0)
        {
            GSItem energy = ItemDB.GetItem(72102);
            this.SetTextDescriptions(energy.localizedDisplayName, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), energy.localizedDisplayDescription, new Color(1f, 0.92f, 0.44f, 1f), true);
            this.SetItemData(this.rewardCardItem, energy, Mathf.FloorToInt(this.response.lootTokensAdded), false);
            RewardCardItem rci = this.InstatiateRewardItem(false, false);
            this.SetItemData(rci, energy, Mathf.FloorToInt(this.response.lootTokensAdded), false);
            this.finalRewards.Add(rci);
            if (!this.skipAll)
            {
                yield return base.StartCoroutine(this.DisplayReward(false));
            }
        }
        yield break;
    }

    /// <summary>
    /// For a side quest, builds an item in memory rather than reading ItemDB. With isXP set,
    /// SetItemData uses "xp_v3" directly as the sprite name and raises the image 8 units. The
    /// amount is giveExp floored.
    /// </summary>
    private IEnumerator DoXP()
    {
        if (this.sideQuest != null)
        {
            GSItem xpItem = new GSItem();
            xpItem.img = "xp_v3";
            xpItem.name = "XP";
            this.SetTextDescriptions("XP", I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_XPDescription, new Color(1f, 0.92f, 0.44f, 1f), true);
            this.SetItemData(this.rewardCardItem, xpItem, Mathf.FloorToInt(this.sideQuest.giveExp), true);
            RewardCardItem rci = this.InstatiateRewardItem(false, false);
            this.SetItemData(rci, xpItem, Mathf.FloorToInt(this.sideQuest.giveExp), true);
            this.finalRewards.Add(rci);
            if (!this.skipAll)
            {
                yield return base.StartCoroutine(this.DisplayReward(false));
            }
        }
        yield break;
    }

    /// <summary>
    /// Creates a summary card under RewardCardItemSpawnPos at local position (0, 160, 0) and unit
    /// scale. The card starts inactive with its bonus label hidden. The Set* methods called
    /// afterwards may override the glow and particles set here.
    /// </summary>
    private RewardCardItem InstatiateRewardItem(bool showGlow = false, bool showParticles = false)
    {
        GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.rewardCardItemPrefab, this.RewardCardItemSpawnPos);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0f, 160f, 0f);
        RewardCardItem item = go.GetComponent<RewardCardItem>();
        if (item)
        {
            item.glowImage.enabled = showGlow;
            item.particles.SetActive(showParticles);
            item.gameObject.SetActive(false);
            if (item.bonusText != null)
            {
                item.bonusText.gameObject.SetActive(false);
            }
        }
        return item;
    }

    /// <summary>
    /// Sets the display card's hero frame and frame animation to the given states. Every call in
    /// this class passes false for both, clearing them between categories.
    /// </summary>
    public void RewardCardItemDisableHeroStuff(bool hero, bool animEnabled)
    {
        this.rewardCardItem.HeroGO.SetActive(hero);
        this.rewardCardItem.anim.gameObject.SetActive(animEnabled);
        this.rewardCardItem.anim.enabled = animEnabled;
    }

    /// <summary>
    /// Fills the title with upper-case display name and name separated by a space, the type with
    /// the rarity name in rarity colour, and the description with the race. It also stores the
    /// character and quantity for the background-tap fill bar.
    /// </summary>
    public void SetupHero(GSCharacter c, int qty)
    {
        this.SetTextDescriptions(c.localizedDisplayName.ToUpper() + " " + c.localizedName.ToUpper(), c.localizedRarityName, c.localizedRace, c.rarityColor, true);
        this.currentCharacter = c;
        this.currentTokenQty = qty;
    }

    /// <summary>
    /// The description object is toggled before its text is assigned, so the text is still updated
    /// while hidden.
    /// </summary>
    public void SetTextDescriptions(string title, string type, string description, Color typeColor, bool enableDescription)
    {
        this.titleText.text = title;
        this.typeText.text = type;
        this.typeText.color = typeColor;
        this.descriptionText.gameObject.SetActive(enableDescription);
        this.descriptionText.text = description;
    }

    /// <summary>
    /// Also resets the shared card animation's skin to "default", whichever card is passed. The
    /// quantity becomes "x" plus the number, for example "x5", which ShowBonusText later turns into
    /// "+5". Particles are enabled only for items whose name contains "key".
    /// </summary>
    private void SetItemData(RewardCardItem item, GSItem itemData, int qty, bool isXP = false)
    {
        item.currentItem.gameObject.SetActive(true);
        this.cardAnim.initialSkinName = "default";
        item.zoopText.text = "x" + qty;
        item.cardGlowColor = ColorConstants.RarityColor(itemData.rarity);
        item.glowImage.enabled = true;
        item.showParticles = itemData.name.ToLower().Contains("key");
        item.particles.SetActive(item.showParticles);
        item.currentItem.SetSprite((!isXP) ? ItemDB.LoadSpriteImageName(itemData.ID, false) : itemData.img, false);
        this.TurnOffHeroFrame(item);
        if (isXP)
        {
            item.currentItem.myImg.transform.localPosition = new Vector3(0f, 8f, 0f);
        }
    }

    /// <summary>
    /// The card skin comes from the rarity table. A quantity of 0, which DoCharacters always
    /// passes, leaves the count text empty. When small is set, the card plays the electric_current
    /// animation.
    /// </summary>
    private void SetCharacterData(RewardCardItem item, GSCharacter c, int qty, bool small = false)
    {
        item.currentItem.gameObject.SetActive(true);
        this.cardAnim.initialSkinName = this.raritySkinNames[c.rarity];
        item.glowImage.color = c.rarityColor;
        item.glowImage.enabled = true;
        if (qty > 0)
        {
            item.zoopText.text = "x" + qty;
        }
        else
        {
            item.zoopText.text = Str.EMPTY;
        }
        if (small)
        {
            item.anim.gameObject.SetActive(true);
            item.anim.enabled = true;
            item.anim.Play("electric_current");
        }
        item.currentItem.SetSprite(c.image, false);
        item.cardGlowColor = c.rarityColor;
        this.TurnOffHeroFrame(item);
    }

    /// <summary>
    /// Uses the separate hero frame (HeroGO and HeroImage) instead of the plain item image. It does
    /// not turn the frame off again; RewardCardItemDisableHeroStuff does that after the category.
    /// </summary>
    private void SetHeroData(RewardCardItem item, GSCharacter c, int qty, bool small = false)
    {
        item.currentItem.gameObject.SetActive(false);
        item.HeroGO.SetActive(true);
        this.cardAnim.initialSkinName = this.raritySkinNames[c.rarity];
        item.glowImage.color = c.rarityColor;
        item.glowImage.enabled = true;
        if (qty > 0)
        {
            item.zoopText.text = "x" + qty;
        }
        else
        {
            item.zoopText.text = Str.EMPTY;
        }
        if (small)
        {
            item.anim.gameObject.SetActive(true);
            item.anim.enabled = true;
            item.anim.Play("electric_current");
        }
        item.HeroImage.SetSprite(c.image, false);
        item.cardGlowColor = c.rarityColor;
    }

    /// <summary>
    /// Coins and crowns get their own sprite and title. Any other currency type logs an error and
    /// leaves the title empty. The glow is always off for currencies.
    /// </summary>
    private void SetCurrencyData(RewardCardItem item, currAddedObj currencies)
    {
        this.cardAnim.initialSkinName = "default";
        item.currentItem.gameObject.SetActive(true);
        item.zoopText.text = "x" + currencies.amount;
        item.glowImage.enabled = false;
        string text = string.Empty;
        int currencyType = currencies.currencyType;
        if (currencyType != (int)LocalUser.CurrencyEnum.coins)
        {
            if (currencyType != (int)LocalUser.CurrencyEnum.crowns)
            {
                Debug.LogError("trying to load an icon for an unknown currency: " + currencies.currencyType);
            }
            else
            {
                item.currentItem.SetSprite("UI_Eco_Crowns", false);
                text = I2.Loc.ScriptLocalization.TXT_UI_Shop_Crowns;
            }
        }
        else
        {
            item.currentItem.SetSprite("UI_Eco_Coin", false);
            text = I2.Loc.ScriptLocalization.TXT_UI_Shop_Coins;
        }
        this.titleText.text = text.ToUpper();
        this.TurnOffHeroFrame(item);
    }

    private void SetPetData(RewardCardItem item, Pet petAdded)
    {
        item.currentItem.gameObject.SetActive(true);
        this.cardAnim.initialSkinName = "default";
        // Pets show the unlock text instead of a count. ShowBonusText compares against this exact
        // text to show "+1".
        item.zoopText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock;
        item.cardGlowColor = petAdded.rarityColor;
        item.currentItem.SetSprite(petAdded.image, false);
        item.glowImage.enabled = true;
        this.TurnOffHeroFrame(item);
    }

    private void TurnOffHeroFrame(RewardCardItem item)
    {
        item.HeroGO.SetActive(false);
        item.anim.gameObject.SetActive(false);
        item.anim.enabled = false;
    }

    /// <summary>
    /// Toggles CardRenderer and the display card's glow and UI canvases. Particles come on only
    /// when the display card's showParticles flag is set and are otherwise always off.
    /// </summary>
    private void EnableCardGFX(bool enable)
    {
        CardRenderer.enabled = enable;
        this.rewardCardItem.canvasGlow.enabled = enable;
        this.rewardCardItem.canvasUI.enabled = enable;
        if (this.rewardCardItem.showParticles)
        {
            this.rewardCardItem.particles.SetActive(enable);
        }
        else
        {
            this.rewardCardItem.particles.SetActive(false);
        }
    }

    /// <summary>
    /// MousePressed is checked once, before the wait. A tap during the half-second wait does not
    /// shorten it.
    /// </summary>
    private IEnumerator DelayCanvasEnableTrue(bool enable)
    {
        if (!this.MousePressed)
        {
            yield return new WaitForSeconds(0.5f);
        }
        this.EnableCardGFX(enable);
        yield break;
    }

    /// <summary>
    /// Works only in quick-loot mode and while watches remain; otherwise it shows the
    /// no-more-videos tooltip. videoRequested lets only the first tap request a video. If a video
    /// is loaded outside the final sequence, the reveal is skipped to the end before the video is
    /// shown and OnVideoWatched is registered as its completion callback.
    /// </summary>
    public void OnAdButtonClicked()
    {
        if (!m_IsQuickLoot)
        {
            return;
        }
        if (AdUnitManager.Instance.GetRemainingWatchCount("quickloot") > 0)
        {
            if (!this.videoRequested)
            {
                videoRequested = true;
                if (AdManager.Instance.HasRewardedVideoLoaded())
                {
                    if (!isFinalSequence)
                    {
                        this.SkipButtonPressed();
                    }
                    AdManager.Instance.ShowRewardedVideo();
                    AdManager.Instance.SetCompletionCallback(new Action(this.OnVideoWatched));
                }
            }
        }
        else
        {
            Tooltip.Get().OpenTooltip("AdMob_NoMoreVideos");
        }
    }

    /// <summary>
    /// Hides the ad button and marks bonus loot, then asks for the last quick loot to be doubled.
    /// Bonus labels appear only if the reply is non-null and successful.
    /// </summary>
    public void OnVideoWatched()
    {
        this.adMobButton.gameObject.SetActive(false);
        this.m_HasBonusLoot = true;
        AdUnitManager.Instance.DoubleLastQuickLoot("quickloot", delegate(ServerObj_Response resp) {
            if (resp != null && resp.success)
            {
                ShowBonusText();
            }
        });
    }

    /// <summary>
    /// For each summary card that has a bonus label, a pet card (whose count text is the unlock
    /// text) shows "+1". Any other card shows its count text with every "x" replaced by "+", so
    /// "x25" becomes "+25" and an empty count stays empty.
    /// </summary>
    private void ShowBonusText()
    {
        using (List<RewardCardItem>.Enumerator enumerator = this.finalRewards.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                RewardCardItem rewardCard = enumerator.Current;
                if (rewardCard != null && rewardCard.bonusText != null)
                {
                    if (rewardCard.zoopText.text == I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock)
                    {
                        rewardCard.bonusText.text = "+1";
                    }
                    else
                    {
                        string zoopText = rewardCard.zoopText.text;
                        string bonusText = zoopText.Replace("x", "+");
                        rewardCard.bonusText.text = bonusText;
                    }
                    rewardCard.bonusText.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// skipAll stops each remaining category coroutine from waiting on DisplayReward. The rewards
    /// are still collected into finalRewards.
    /// </summary>
    public void SkipButtonPressed()
    {
        this.MousePressed = true;
        this.skipAll = true;
    }

    /// <summary>
    /// Re-enables the canvases hidden at setup and stops all coroutines on this screen. It then
    /// runs the caller's callback before the static event and releases the input blocker before
    /// closing the menu.
    /// </summary>
    private void DoCloseDown()
    {
        foreach (Canvas canvas in this.canvasesToDisable)
            canvas.enabled = true;
        base.StopAllCoroutines();
        if (this.closeCallback != null)
            this.closeCallback();
        if (RewardSequenceScreen.OnRewardSquenceCompleted != null)
            RewardSequenceScreen.OnRewardSquenceCompleted();
        LoadingManager.Instance.DisableInputBlocker();
        this.CloseMenu();
    }

    /// <summary>
    /// Refreshes the ad button's grey-out every frame, because the remaining watch count and the
    /// video's load state can change while the screen is open.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (this.m_IsQuickLoot)
        {
            if (AdUnitManager.Instance.GetRemainingWatchCount("quickloot") > 0 && AdManager.Instance.HasRewardedVideoLoaded())
            {
                UIDesaturater.SetDesaturated(this.adMobButton.gameObject, false);
            }
            else
            {
                UIDesaturater.SetDesaturated(this.adMobButton.gameObject, true);
            }
        }
    }
}
