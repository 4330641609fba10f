/*
 * Runs the village summoning portal from the moment it opens until the results appear. Start
 * builds the idle and active effect children and then disables the portal. Activate tweens the
 * village camera to the portal view and turns the portal back on. SpawnHero can set up hero-piece
 * tokens, then asks MenuModelLoader for the hero model and starts a timeout coroutine; whichever
 * finishes first (OnModelLoaded or the 8-second timeout) calls SpawnShared, which plays
 * rarity-based effects and audio and starts the reveal timers. Update counts those timers down to
 * show the hero, the results UI and then the hero pieces, while m_IsSummoning and m_WaitingForHero
 * gate double summons, late model loads and skip requests.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;

public partial class SummonPortalBehaviour : MonoBehaviour, IGameMenu
{
	/// <summary>
	/// Set by StartSummonSequence and SpawnHero; cleared by SkipSequenceInternal or by Update once
	/// the model wait and both reveal timers have finished.
	/// </summary>
	public bool IsSummoning()
	{
		return m_IsSummoning;
	}

	//-----------------------------------------------------------------------------
	// MonoBehavior functions
	//-----------------------------------------------------------------------------

	private void Start()
	{
		// Falls back to a lookup by exact scene object name when no reference is already set.
		if (villageSummonRef == null)
		{
			villageSummonRef = GameObject.Find("Village_03_Material(SummoningStone_01)_LMI(0)");
		}
		// Captured once in Start, before Activate tweens the camera away from this pose.
		mainCameraDefaultPos = VillageManager.Instance.villageCamera.transform.position;
		mainCameraDefaultEulers = VillageManager.Instance.villageCamera.transform.eulerAngles;

		// Set up the summoning portal idle loop.

		mIdleObject = Instantiate(m_IdleSequencePrefab);
		mIdleObject.transform.parent = transform;
		mIdleObject.transform.localPosition = Vector3.zero;
		mIdleObject.transform.localRotation = Quaternion.identity;
		SetLayer(mIdleObject);

		// Get the active sequence ready.

		mActiveObject = Instantiate(m_ActiveSequencePrefab);
		mActiveObject.transform.parent = transform;
		mActiveObject.transform.localPosition = Vector3.zero;
		mActiveObject.transform.localRotation = Quaternion.identity;
		SetLayer(mActiveObject);
		// Stays hidden until Update's camera timer expires after Activate.
		mActiveObject.SetActive(false);

		// The portal starts disabled, so Update does not run until Activate re-enables the object.
		gameObject.SetActive(false);
	}

	public void OnDestroy()
	{
		// Releases the texture that SpriteAsTexture creates and reuses.
		if (m_CroppedTexture != null)
		{
			// The destroy this texture after sprite is shown.
			Destroy(m_CroppedTexture);
			m_CroppedTexture = null;
		}
	}

	public void Activate()
	{
		// Both tweens take 0.5 s and move the camera to a fixed portal view.
		VillageManager.Instance.villageCamera.transform.DOMove(new Vector3(-32.0f, 8.01f, 105.7f), 0.5f);
		VillageManager.Instance.villageCamera.transform.DORotate(new Vector3(8.8f, 70.3f, 1.37f), 0.5f);

		VillageManager.Instance.m_DarkSummonBG.SetActive(true);
		// Update swaps the idle loop for the active sequence once this 0.05 s delay elapses, which
		// needs the object enabled below.
		mCameraAnimationTimer = 0.05f;

		if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager != null)
		{
			VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_SummoningStone.SetActive(false);
		}

		gameObject.SetActive(true);

		if (VillageManager.Instance.m_SummonAlertKey != null)
		{
			VillageManager.Instance.m_SummonAlertKey.SetShowable(false);
		}
	}
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(false);
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
		}
	}

	private void SetLayer(GameObject obj)
	{
		obj.layer = LayerMask.NameToLayer("character layer");
		foreach (Transform child in obj.transform)
		{
			SetLayer(child.gameObject);
		}
	}

	public void StartSummonSequence(GSSummonKey summonData)
	{
		// A second call is rejected until the flag is cleared by Update or a skip.
		if (m_IsSummoning)
		{
			Debug.LogError("SummonPortalBehaviour.StartSummonSequence: A double summon has occured! ignoring");
			return;
		}

		m_IsSummoning = true;
		m_WaitingForHero = true;

		if (mLoadingFX != null)
		{
			Destroy(mLoadingFX);
		}

		if (mSummonObject1 != null)
		{
			Destroy(mSummonObject1);
			mSummonObject1 = null;
		}

		// Unloads the model of the previous m_HeroID before a new summon begins.
		MenuModelLoader.Unload3DModel(m_HeroID);

		if (mSummonObject2 != null)
		{
			Destroy(mSummonObject2);
		}

		mLoadingFX = Instantiate(m_LoadingFXPrefab);
		mLoadingFX.transform.parent = transform;
		mLoadingFX.transform.localPosition = Vector3.zero;
		mLoadingFX.transform.localRotation = Quaternion.identity;
		Core.Util.SetLayer(mLoadingFX, "character layer");

		// Stored for SpawnShared, which falls back to m_DefaultKeyPrefabName when this name is
		// empty.
		mKeyPrefab = summonData.prefabName;
	}

	/// <summary>
	/// Creates an empty, inactive container under the portal and returns whatever the character
	/// timer currently holds.
	/// </summary>
	public float SpawnItems(int[] itemIDs)
	{
		mUIObject1 = null;

		mSummonObject1 = new GameObject("SummonedItems");
		mSummonObject1.transform.parent = transform;
		mSummonObject1.transform.localPosition = Vector3.zero;
		mSummonObject1.transform.localRotation = Quaternion.identity;
		mSummonObject1.SetActive(false);

		return mCharacterTimer;
	}

	public void SpawnHero(Character character, GameObject uiObject1, GameObject uiObject2, subMenu_SummonResult summonResultMenu, int heroPieceQuantity, menu_HeroSummoner heroSummoner)
	{
		if (mSummonFX != null)
		{
			Destroy(mSummonFX);
		}

		if (mHeroPieceFX != null)
		{
			Destroy(mHeroPieceFX);
		}

		if (mSummonObject1 != null)
		{
			Destroy(mSummonObject1);
			mSummonObject1 = null;
		}

		MenuModelLoader.Unload3DModel(m_HeroID);

		Debug.Log("SummonPortalBehaviour.SpawnHero: Starting asset load " + character.name);

		// The flags are set here too, so the wait and timeout logic works even when
		// StartSummonSequence was not called.
		m_IsSummoning = true;
		m_WaitingForHero = true;

		m_HeroID = character.classID;
		m_Rarity = (int)character.rarity;
		m_SummonIsHeroPieces = heroPieceQuantity > 0;

		int maxPieces = heroPieceQuantity;

		if (m_SummonIsHeroPieces)
		{
			// Picks the token prefab by quantity: 3 pieces selects index 2, and any quantity past
			// the array end uses the last prefab.
			int heroPieceIndex = Mathf.Clamp(heroPieceQuantity - 1, 0, m_HeroPiecePrefabs.Length - 1);
			mSummonObject2 = Instantiate(m_HeroPiecePrefabs[heroPieceIndex]);
			mSummonObject2.transform.parent = transform;
			mSummonObject2.transform.localPosition = 0.3f * Vector3.up + 3.0f * Vector3.forward;
			mSummonObject2.transform.localRotation = Quaternion.identity;
			mSummonObject2.SetActive(false);

			SummonDynamicStar stars = mSummonObject2.GetComponent<SummonDynamicStar>();
			if (stars != null)
			{
				// Init may return a different count; that value, not the raw quantity, is passed
				// to each Zinger as m_Siblings.
				maxPieces = stars.Init(heroPieceQuantity);
			}

			float delay = 1.0f;
			int numTokens = 0;

			// Only active children become tokens. Each one flies to m_HeroPieceAnimationTarget,
			// shrinks to 0.2 scale, calls PerformHeroPieceIncrease when done and then destroys
			// itself. Start times are staggered 1.0, 1.25, 1.5 s and so on.
			foreach (Transform child in mSummonObject2.transform)
			{
				if (!child.gameObject.activeSelf)
					continue;

				numTokens++;

				Zinger zinger = child.gameObject.AddComponent<Zinger>();
				zinger.m_OnComplete.AddListener(summonResultMenu.PerformHeroPieceIncrease);
				zinger.m_Target = m_HeroPieceAnimationTarget;
				zinger.m_Siblings = maxPieces;
				zinger.m_AnimationDuration = 1.0f;
				zinger.m_StartScale = child.localScale.x;
				zinger.m_EndScale = 0.2f;
				zinger.m_AnimateScale = true;
				zinger.m_AnimationArc = UnityEngine.Random.Range(-1.0f, 1.0f);
				zinger.m_AnimationCurve = m_HeroPieceZingCurve;
				zinger.m_Delay = delay;
				zinger.m_DestroyOnComplete = true;

				delay += 0.25f;
			}

			summonResultMenu.m_TokenCount = numTokens;

			// The hero's card sprite texture is pushed into every mesh renderer of the tokens as
			// _HeroTex.
			string image = GSCharacter.ByClassID(m_HeroID).image;
			Sprite cardThumbnailSprite = DMBundleUtil.LoadAsset<Sprite>(image);
			Texture heroTex = cardThumbnailSprite.texture;

			if (heroTex != null)
			{
				MeshRenderer[] mrs = mSummonObject2.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer mr in mrs)
				{
					mr.material.SetTexture("_HeroTex", heroTex);
				}
			}
		}

		mUIObject1 = uiObject1;
		mUIObject2 = uiObject2;

		// The model goes to the same offset as the tokens with a -30° yaw, rendered through the
		// Canvas camera; OnModelLoaded receives it.
		MenuModelLoader.Load3DModel(m_HeroID, transform, 0.3f * Vector3.up + 3.0f * Vector3.forward,
		   Quaternion.Euler(0.0f, -30.0f, 0.0f), m_MaxScale, GameObject.Find("Canvas").GetComponent<Canvas>().worldCamera, gameObject, OnModelLoaded);
		// Runs alongside the load; whichever of the load or the timeout clears m_WaitingForHero
		// first decides the outcome.
		StartCoroutine(WaitForTimeout(character, heroSummoner));
	}

	/// <summary>
	/// Polls once per frame using real time, so time scale does not affect it. It shows the spinner
	/// once the loading threshold passes. After 8 s it clears the wait flag and runs SpawnShared
	/// without a model, and the loop then ends and hides the spinner.
	/// </summary>
	private IEnumerator WaitForTimeout(Character character, menu_HeroSummoner heroSummoner)
	{
		float loadStartTime = Time.realtimeSinceStartup;

		while (m_WaitingForHero)
		{
			// Once we reach the loading spinner duration, zoop it to show the user we are waiting for it to load.

			if (!heroSummoner.m_LoadingSpinner.gameObject.activeSelf && Time.realtimeSinceStartup - loadStartTime > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION)
			{
				heroSummoner.m_LoadingSpinner.ZoopEvent(true);
			}

			// If we haven't heard back from the game server after a long time, just move on.

			if (Time.realtimeSinceStartup - loadStartTime > 8.0f)
			{
				Debug.LogWarning("SummonPortalBehaviour.WaitForTimeout: Timed out waiting for " + character.name);
				m_WaitingForHero = false;
				SpawnShared();
			}

			yield return null;
		}

		heroSummoner.m_LoadingSpinner.ZoopEvent(false);
	}

	private void OnModelLoaded(GameObject go)
	{
		// A bit hacky but if the asset has finished loading after the timeout then just bail.

		if (!m_WaitingForHero)
		{
			Debug.LogWarning("SummonPortalBehaviour.OnModelLoaded: Finished asset load but it looks like we've timed out");
			Destroy(go);
			return;
		}

		Debug.Log("SummonPortalBehaviour.OnModelLoaded: Finished asset load.");
		// Clearing the flag ends WaitForTimeout's loop on its next frame.
		m_WaitingForHero = false;

		if (go != null)
		{
			mSummonObject1 = go;
			// Kept hidden until Update's character timer reaches 0.5 s remaining.
			mSummonObject1.SetActive(false);
			go.transform.localScale = new Vector3(0.92f, 0.92f, 0.92f);
			go.transform.localPosition = new Vector3(0.19f, 0.3f, 0.94f);
			go.name = "SummonedHero";
			Core.Util.SetLayer(go, "character layer");

			// For hero pieces, particles are turned off and each renderer's material is swapped to
			// m_Material while keeping its main texture.
			if (m_SummonIsHeroPieces)
			{
				foreach (ParticleSystem ps in mSummonObject1.GetComponentsInChildren<ParticleSystem>(true))
				{
					ps.gameObject.SetActive(false);
				}

				Renderer[] rs = mSummonObject1.GetComponentsInChildren<Renderer>();
				foreach (Renderer r in rs)
				{
					Texture m = r.material.GetTexture("_MainTex");
					r.material = m_Material;
					r.material.mainTexture = m;
				}
			}

			if (mCharacterTimer <= 0.0f)
			{
				mCharacterTimer = 0.1f;
			}
		}

		SpawnShared();
	}

	// If a UI sprite is cropped, then the texture coords cause an unseemingly large asset.
	// Do this to show the trimmed texture only. This is a Unity 4.6+ issue.
	private Texture SpriteAsTexture(Sprite sprite)
	{
		// Copies the sprite's textureRect pixels into one reused texture sized to the sprite rect.
		// GetPixels needs a readable source texture.
		if (sprite == null)
		{
			return null;
		}

		if (m_CroppedTexture == null)
		{
			m_CroppedTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
		}

		Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y,
			(int)sprite.textureRect.width, (int)sprite.textureRect.height);
		m_CroppedTexture.SetPixels(pixels);
		m_CroppedTexture.Apply();
		return m_CroppedTexture;
	}

	// Called after model is loaded from asset bundle regardless of succes/timeout.
	public void SpawnShared()
	{
		// Reached once per summon, after either a load or a timeout.
		Debug.Log("SummonPortalBehaviour.SpawnShared: Starting summoning sequence");

		mIdleObject.SetActive(false);

		// Starts the reveal clock. For example, a duration of 3 s shows the hero at 0.5 s
		// remaining and the results at 3 s, while hero pieces finish 2 s later, at 5 s.
		mCharacterTimer = m_SummonDuration;

		if (m_SummonIsHeroPieces)
		{
			// so that hero pieces appear after the animation pops
			mHeroPieceTimer = mCharacterTimer + 2f;
		}

		Animator animator = mActiveObject.GetComponentInChildren<Animator>();

		if (animator != null)
		{
			animator.SetBool("hit", true);
		}

		// These early returns skip the key swap, the audio and any pending skip, but the timers
		// already started above still run.
		if (m_SummoningFXPrefab.Length == 0)
		{
			Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Empty SummoningFXPrefab array on {0}.", gameObject.name));
			return;
		}

		// Rarity 1 maps to index 0; rarity 5 with only three prefabs clamps to index 2.
		int index = Mathf.Clamp(m_Rarity - 1, 0, m_SummoningFXPrefab.Length - 1);
		GameObject prefab = m_SummoningFXPrefab[index];

		if (prefab == null)
		{
			Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Null fx prefab. Check index {0} in SummoningFXPrefab array on {1}.", index, gameObject.name));
			return;
		}

		mSummonFX = Instantiate(prefab);
		mSummonFX.transform.parent = transform;
		mSummonFX.transform.localPosition = Vector3.zero;
		mSummonFX.transform.localRotation = Quaternion.identity;
		Core.Util.SetLayer(mSummonFX, "character layer");

		// Replace the placeholder summon key with the real key prefab

		Transform keyTransform = Core.Util.FindInTransformChildren(mSummonFX.transform, "keyGold_B");

		if (keyTransform == null)
		{
			Debug.LogWarning(string.Format("SummoningPortalBehaviour.SpawnShared: Couldnt find child transform \"keyGold_B\" in fx {0}.", mSummonFX.gameObject.name));
		}
		if (Core.Str.IsEmpty(mKeyPrefab))
		{
			Debug.LogWarning("SummonPortalBehaviour.SpawnShared: No key prefab specified, using default");
			mKeyPrefab = m_DefaultKeyPrefabName;
		}

		if (!Core.Str.IsEmpty(mKeyPrefab))
		{
			GameObject keyPrefabAsset = DMBundleUtil.LoadAsset<GameObject>(mKeyPrefab);
			if (keyPrefabAsset != null)
			{
				Transform t = Instantiate(keyPrefabAsset).transform;
				t.parent = keyTransform.parent;
				t.localPosition = keyTransform.localPosition;
				t.localRotation = keyTransform.localRotation;
				t.localScale = keyTransform.localScale;
				t.name = keyTransform.name;
				Destroy(keyTransform.gameObject);
			}
			else
			{
				Debug.LogError("SummoningPortalBehaviour.SpawnShared: No 3D summon key found in bundles, with name: " + mKeyPrefab);
			}
		}
		else
		{
			Debug.LogWarning("SummonPortalBehaviour.SpawnShared: Couldn't spawn key");
		}

		// Show VO, play audio FX

		if (m_Rarity >= 5)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_legendary");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_legendary");
		}
		else if (m_Rarity == 4)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_epic");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_epic");
		}
		else if (m_Rarity == 3)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_epic");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_very_rare");
		}
		else if (m_Rarity == 2)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_rare");
		}
		else
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon");
		}

		// Consumes a skip that SkipSequence deferred while the model was loading; only rarity
		// below 4 actually skips.
		if (m_SkipSequence)
		{
			m_SkipSequence = false;
			// If we already requested a skip and the client device was slow to download
			// the model, then finish pls.
			if (m_Rarity < 4)
			{
				SkipSequenceInternal();
			}
		}
	}

	public void ShowHero()
	{
		if (mSummonObject1 == null)
		{
			Debug.LogWarning("SummonPortalBehaviour.ShowHero() Character is null");
			return;
		}

		// Activated before the animator is found so that the animator bool can be set on it.
		mSummonObject1.SetActive(true);

		Animator animator = mSummonObject1.GetComponentInChildren<Animator>();

		if (animator != null)
		{
			animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
		}
	}

	private void ShowResultUI(bool skip)
	{
		// Passes on whether the results came from a skip and whether they are hero pieces.
		menu_HeroSummoner menu = VillageManager.TryGetMenu<menu_HeroSummoner>();
		menu.ShowResults(skip, m_SummonIsHeroPieces);
	}

	public void HideModels()
	{
		// Negative timers stop both countdowns in Update, so nothing is re-shown after hiding.
		mHeroPieceTimer = -1.0f;
		mCharacterTimer = -1.0f;

		if (mUIObject1)
		{
			mUIObject1.SetActive(false);
		}
		if (mUIObject2)
		{
			mUIObject2.SetActive(false);
		}

		if (mSummonObject2)
		{
			mSummonObject2.SetActive(false);
		}

		if (mSummonObject1)
		{
			mSummonObject1.SetActive(false);
		}
	}

	public void SkipSequence(bool forceSkip = false)
	{
		// forceSkip bypasses every check. Otherwise rarity 4 and above cannot be skipped, and a
		// request made while the model is loading is deferred to SpawnShared.
		if (forceSkip)
		{
			SkipSequenceInternal();
		}
		else
		{
			if (m_Rarity < 4)
			{
				if (m_WaitingForHero)
				{
					m_SkipSequence = true;
					// If you pressed the skip button before you've received your items
					// from the server, then we'll wait until the items arrive.
				}
				else
				{
					SkipSequenceInternal();
				}
			}
		}
	}

	/// <summary>
	/// Jumps straight to the final state that Update would reach. Hero pieces show the second UI
	/// and the tokens but hide the model; a hero shows the first UI and the model. Then it opens
	/// the results and removes the effects.
	/// </summary>
	private void SkipSequenceInternal()
	{
		m_IsSummoning = false;

		mHeroPieceTimer = -1.0f;
		mCharacterTimer = -1.0f;

		if (m_SummonIsHeroPieces)
		{
			if (mUIObject1 != null)
			{
				mUIObject1.SetActive(false);
			}
			if (mUIObject2 != null)
			{
				mUIObject2.SetActive(true);
			}
			if (mSummonObject1 != null)
			{
				mSummonObject1.SetActive(false);
			}
			if (mSummonObject2 != null)
			{
				mSummonObject2.SetActive(true);
			}
		}
		else
		{
			if (mUIObject1 != null)
			{
				mUIObject1.SetActive(true);
			}
			ShowHero();
		}

		ShowResultUI(true);

		if (mSummonFX != null)
		{
			Destroy(mSummonFX);
		}

		if (mHeroPieceFX != null)
		{
			Destroy(mHeroPieceFX);
		}
	}

	public void TutorialShowFx()
	{
		// Tutorial variant with a single fixed effect, no rarity, key or audio.
		mSummonFX = Instantiate(m_SummoningFXPrefabTutorial);
		mSummonFX.transform.parent = transform;
		mSummonFX.transform.localPosition = Vector3.zero;
		mSummonFX.transform.localRotation = Quaternion.identity;
		Core.Util.SetLayer(mSummonFX, "character layer");
	}

	private void Update()
	{
		// Swaps the idle loop for the active sequence on the frame this timer crosses zero.
		if (mCameraAnimationTimer > 0.0f)
		{
			mCameraAnimationTimer -= Time.deltaTime;

			if (mCameraAnimationTimer <= 0.0f)
			{
				mIdleObject.SetActive(false);
				mActiveObject.SetActive(true);
			}
		}

		if (mCharacterTimer > 0.0f)
		{
			mCharacterTimer -= Time.deltaTime;

			// The hero appears in the last 0.5 s of the countdown, if it loaded and is still
			// hidden.
			if (mSummonObject1 != null && !mSummonObject1.activeSelf && mCharacterTimer < 0.5f)
			{
				ShowHero();
			}

			// Results open when the timer drops below EPSILON, which is usually the frame it
			// crosses zero.
			if (mCharacterTimer < Core.Util.EPSILON)
			{
				ShowResultUI(false);

				if (mUIObject1 != null && !mUIObject1.activeSelf)
				{
					mUIObject1.SetActive(true);
				}
			}
		}

		if (mHeroPieceTimer > 0.0f)
		{
			mHeroPieceTimer -= Time.deltaTime;

			// In the last 0.5 s the explosion effect and its sound start, once, because
			// mHeroPieceFX is then no longer null.
			if (mHeroPieceFX == null && mHeroPieceTimer < 0.5f)
			{
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_hero_explode");
				mHeroPieceFX = Instantiate(m_HeroPieceFXPrefab);
				mHeroPieceFX.transform.parent = transform;
				mHeroPieceFX.transform.localPosition = Vector3.zero;
				mHeroPieceFX.transform.localRotation = Quaternion.identity;
				Core.Util.SetLayer(mHeroPieceFX, "fx");
			}

			// At zero the model and first UI give way to the tokens and the second UI.
			if (mHeroPieceTimer <= 0.0f)
			{
				if (mUIObject1)
				{
					mUIObject1.SetActive(false);
				}
				if (mUIObject2)
				{
					mUIObject2.SetActive(true);
				}

				if (mSummonObject2)
				{
					mSummonObject2.SetActive(true);
				}

				if (mSummonObject1)
				{
					mSummonObject1.SetActive(false);
				}
			}
		}

		// toggle off is summoning when summoning char is loaded, hero pieces animation is done
		if (m_IsSummoning && !m_WaitingForHero && ((mCharacterTimer < Core.Util.EPSILON) && (mHeroPieceTimer < Core.Util.EPSILON)))
		{
			// Timers at -1 after HideModels or a skip also count as finished here.
			m_IsSummoning = false;
		}
	}
}
