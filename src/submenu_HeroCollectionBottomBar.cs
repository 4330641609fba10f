/*
 * Manages a row of pet previews for a character. Slot 0 is the full-size main position, and the
 * others are secondary slots shown at m_SecondaryPreviewsScale while an animator holds the row
 * open. m_PositionIndices maps each preview object to its current slot, so previews move by
 * swapping indices and tweening while m_PetPreviews keeps a fixed order. m_EquippedPetIDs tracks
 * pets shown in previews, and m_SelectedPreview tracks the chosen preview. Equipping, clicking and
 * closing activate pets locally and by server message, clear character caches and refresh the
 * parent hero menu.
 */
using DB;
using ServerObjects;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class submenu_HeroCollectionBottomBar : GameMenu, IGameMenu
{
	public submenu_HeroCollectionBottomBar()
	{
		m_SecondaryPreviewsScale = 1f;
		m_PreviewTweenDuration = 0.5f;
		m_IsFirstSetup = true;
	}

	public void Setup(Character character)
	{
		// On first setup only, this caches the parent hero menu and each preview's designed
		// anchored position, which later serve as slot positions by index.
		if (m_IsFirstSetup)
		{
			m_OpenPreviewsAnimator.Play("MultiPetIdle");
			m_HeroMenu = GetComponentInParent<menu_HeroCollections>();
			m_AnchoredPositions = new Vector2[m_PetPreviews.Length];
			for (int i = 0; i < m_AnchoredPositions.Length; i++)
			{
				m_AnchoredPositions[i] = m_PetPreviews[i].GetComponent<RectTransform>().anchoredPosition;
			}
		}
		// Previews are rebuilt only for a new character, but the selection still resets to the
		// first preview.
		if (m_Character != character)
		{
			m_Character = character;
			m_PositionIndices = new Dictionary<submenu_PetPreview, int>();
			m_EquippedPetIDs = new HashSet<int>();
			List<Pet> sortedPetList = GetSortedPetList();
			for (int j = 0; j < m_PetPreviews.Length; j++)
			{
				submenu_PetPreview preview = m_PetPreviews[j];
				m_PositionIndices[preview] = j;
				preview.Setup(sortedPetList[j], OnPetPreviewClicked);
				float scale = (j == 0) ? 1f : m_SecondaryPreviewsScale;
				// While the row is closed, every preview stacks on slot 0's position.
				Vector2 anchoredPosition = m_SecondaryPreviewsVisible ? m_AnchoredPositions[j] : m_AnchoredPositions[0];
				preview.SnapTo(anchoredPosition, Vector3.one * scale);
				// Null padding entries are not added to the equipped set.
				if (sortedPetList[j] != null)
				{
					m_EquippedPetIDs.Add(sortedPetList[j].petID);
				}
			}
		}
		m_SelectedPreview = m_PetPreviews[0];
		m_IsFirstSetup = false;
	}

	public void OpenPetPreviews()
	{
		OpenPetPreviews(null);
	}

	public void ClosePetPreviews()
	{
		// Closing first restores array order to match slots. It then plays the open clip backwards
		// from its current point and disables the animator once the clip length elapses.
		if (m_SecondaryPreviewsVisible)
		{
			RebuildAndSnapPreviews();
			m_OpenPreviewsAnimator.enabled = true;
			m_OpenPreviewsAnimator.SetFloat("Direction", -1f);
			m_OpenPreviewsAnimator.Play("MultiPetOpen", -1, GetNormalizedAnimationTime());
			m_SecondaryPreviewsVisible = false;
			CancelInvoke();
			// Invoke calls the method by name string, so a rename must update this call.
			Invoke("DisableAnimator", GetAnimationLength("MultiPetOpen"));
		}
	}

	public void OnPetUnequipped(Pet pet)
	{
		m_EquippedPetIDs.Remove(pet.petID);
		submenu_PetPreview previewForPetID = GetPreviewForPetID(pet.petID);
		if (previewForPetID != null)
		{
			previewForPetID.Setup(null, OnPetPreviewClicked);
		}
	}

	public void OnPetEquipped(Pet pet)
	{
		// Only pets equipped to this character count, and pets already shown are ignored. A closed
		// row opens first and equips once its animation ends.
		if (pet.equippedTo.unitID != m_Character.unitID)
		{
			return;
		}
		if (!m_EquippedPetIDs.Contains(pet.petID))
		{
			if (m_SecondaryPreviewsVisible)
			{
				EquipPetFromPetInfo(pet);
			}
			else
			{
				OpenPetPreviews(delegate
				{
					EquipPetFromPetInfo(pet);
				});
			}
		}
	}

	private void EquipPetFromPetInfo(Pet pet)
	{
		// With an empty preview, the slot 0 pet is deactivated but stays in the equipped set. The
		// empty preview swaps into slot 0 and gets the new pet. Otherwise the slot 0 preview is
		// reused and its pet leaves the set.
		submenu_PetPreview emptyPreview = GetEmptyPreview();
		if (emptyPreview != null)
		{
			submenu_PetPreview previewAtIndex = GetPreviewAtIndex(0);
			ClearCachedPet(previewAtIndex.pet);
			DeactivatePreview(previewAtIndex);
			SwapPreviewPositions(previewAtIndex, emptyPreview);
			ActivatePet(pet);
			m_SelectedPreview = emptyPreview;
			m_SelectedPreview.Setup(pet, OnPetPreviewClicked);
			m_EquippedPetIDs.Add(pet.petID);
			return;
		}
		submenu_PetPreview replacedPreview = GetPreviewAtIndex(0);
		m_EquippedPetIDs.Remove(replacedPreview.pet.petID);
		ClearCachedPet(replacedPreview.pet);
		DeactivatePreview(replacedPreview);
		ActivatePet(pet);
		m_SelectedPreview = replacedPreview;
		m_SelectedPreview.Setup(pet, OnPetPreviewClicked);
		m_EquippedPetIDs.Add(pet.petID);
	}

	private List<Pet> GetSortedPetList()
	{
		List<Pet> sortedPets = new List<Pet>(m_Character.GetAllEquippedPets());
		// Nulls pad the list to the preview count: at the end if any pet is active, otherwise at
		// the front. For example, three previews and one inactive pet give [null, null, pet].
		sortedPets.Sort(PetSorting.CompareByActive);
		if (sortedPets.Exists((Pet match) => match.active))
		{
			while (sortedPets.Count < m_PetPreviews.Length)
			{
				sortedPets.Add(null);
			}
		}
		else
		{
			while (sortedPets.Count < m_PetPreviews.Length)
			{
				sortedPets.Insert(0, null);
			}
		}
		return sortedPets;
	}

	private void OnPetPreviewClicked(submenu_PetPreview preview)
	{
		OpenPetPreviews(null);
		// An empty selected preview loses its glow, and selection falls back to the slot 0 preview
		// before the swap.
		if (m_SelectedPreview != preview)
		{
			if (m_SelectedPreview.pet == null)
			{
				m_SelectedPreview.SetGlowActive(false);
				m_SelectedPreview = GetPreviewAtIndex(0);
			}
			SwapActivePetPreview(preview);
			m_HeroMenu.UpdatePower();
		}
		m_HeroMenu.SetMenuState(5);
		m_HeroMenu.OpenPetInfoMenu(m_SelectedPreview.pet);
		m_HeroMenu.DeselectSelectedPet();
	}

	private void OpenPetPreviews(Action onComplete)
	{
		if (!m_SecondaryPreviewsVisible)
		{
			// A CancelInvoke from a later open or close stops the pending call, so the stored
			// callback then does not run.
			m_OnPetPreviewsOpenCallback = onComplete;
			m_OpenPreviewsAnimator.enabled = true;
			m_OpenPreviewsAnimator.SetFloat("Direction", 1f);
			m_OpenPreviewsAnimator.Play("MultiPetOpen", -1, GetNormalizedAnimationTime());
			m_SecondaryPreviewsVisible = true;
			CancelInvoke();
			Invoke("OnPetPreviewsOpened", GetAnimationLength("MultiPetOpen"));
		}
	}

	private void OnPetPreviewsOpened()
	{
		DisableAnimator();
		if (m_OnPetPreviewsOpenCallback != null)
		{
			m_OnPetPreviewsOpenCallback();
			m_OnPetPreviewsOpenCallback = null;
		}
	}

	private void DisableAnimator()
	{
		m_OpenPreviewsAnimator.enabled = false;
	}

	private void SwapActivePetPreview(submenu_PetPreview preview)
	{
		ClearCachedPet(m_SelectedPreview.pet);
		// A clicked preview holding a pet trades places with the selected one, whose pet is
		// deactivated. An empty one only takes the glow.
		if (preview.pet != null)
		{
			SwapPreviewPositions(m_SelectedPreview, preview);
			DeactivatePreview(m_SelectedPreview);
		}
		else
		{
			m_SelectedPreview.SetGlowActive(false);
			preview.SetGlowActive(true);
		}
		m_SelectedPreview = preview;
		if (m_SelectedPreview.pet == null)
		{
			m_HeroMenu.SetMenuState(5);
		}
		else
		{
			ActivatePet(m_SelectedPreview.pet);
			m_SelectedPreview.UpdateActiveGlow();
		}
	}

	private void SwapPreviewPositions(submenu_PetPreview a, submenu_PetPreview b)
	{
		// For example, with a in slot 0 and b in slot 2, a tweens to slot 2 at secondary scale and
		// b tweens to slot 0 at full scale.
		int indexA = m_PositionIndices[a];
		int indexB = m_PositionIndices[b];
		m_PositionIndices[a] = indexB;
		m_PositionIndices[b] = indexA;
		Vector2 positionA = m_AnchoredPositions[indexB];
		Vector2 positionB = m_AnchoredPositions[indexA];
		float scaleA = (indexB == 0) ? 1f : m_SecondaryPreviewsScale;
		float scaleB = (indexA == 0) ? 1f : m_SecondaryPreviewsScale;
		a.TweenTo(positionA, Vector3.one * scaleA, m_PreviewTweenDuration);
		b.TweenTo(positionB, Vector3.one * scaleB, m_PreviewTweenDuration);
	}

	private void DeactivatePreview(submenu_PetPreview preview)
	{
		if (preview != null)
		{
			if (preview.pet != null)
			{
				PetManager.DeactivatePet(preview.pet, "DeactivatePetHeroCollection");
			}
			preview.UpdateActiveGlow();
		}
	}

	private void ActivatePet(Pet pet)
	{
		// Active pets skip both local activation and the server message. A failed response is only
		// logged, and the local activation stays.
		if (pet.active)
		{
			return;
		}
		PetManager.ActivatePet(pet, "ActivatePetHeroCollection");
		ServerManager.Instance.SendMSG_villageActivatePet(pet.petID, pet.unitID, delegate(ServerObj_Response response)
		{
			if (!response.success)
			{
				Debug.LogErrorFormat("response: {0}, json: {1}", new object[]
				{
					response.success,
					response.rawJson
				});
			}
		});
	}

	private void ClearCachedPet(Pet pet)
	{
		// Both this character's cache and that of the character the pet is equipped to are
		// cleared.
		m_Character.ClearCachedPet();
		if (pet != null)
		{
			Character equippedTo = pet.equippedTo;
			if (equippedTo != null)
			{
				equippedTo.ClearCachedPet();
			}
		}
	}

	private void RebuildAndSnapPreviews()
	{
		// Pets are read in slot order and reassigned so array index equals slot, undoing swaps
		// without tweens.
		Pet[] pets = new Pet[m_PetPreviews.Length];
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview previewAtIndex = GetPreviewAtIndex(i);
			pets[i] = previewAtIndex.pet;
		}
		for (int j = 0; j < m_PetPreviews.Length; j++)
		{
			submenu_PetPreview preview = m_PetPreviews[j];
			float scale = (j == 0) ? 1f : m_SecondaryPreviewsScale;
			preview.Setup(pets[j], OnPetPreviewClicked);
			preview.SnapTo(m_AnchoredPositions[j], Vector3.one * scale);
			m_PositionIndices[preview] = j;
		}
		m_SelectedPreview = m_PetPreviews[0];
	}

	private submenu_PetPreview GetPreviewAtIndex(int index)
	{
		// Linear search over the map; null when no preview holds that slot.
		foreach (KeyValuePair<submenu_PetPreview, int> positionIndex in m_PositionIndices)
		{
			if (positionIndex.Value == index)
			{
				return positionIndex.Key;
			}
		}
		return null;
	}

	private submenu_PetPreview GetEmptyPreview()
	{
		// The selected preview is preferred, then the first empty one in slot order.
		if (m_SelectedPreview.pet == null)
		{
			return m_SelectedPreview;
		}
		return GetFirstEmptyPreview();
	}

	private submenu_PetPreview GetFirstEmptyPreview()
	{
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview previewAtIndex = GetPreviewAtIndex(i);
			if (previewAtIndex.pet == null)
			{
				return previewAtIndex;
			}
		}
		return null;
	}

	private submenu_PetPreview GetPreviewForPetID(int id)
	{
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview preview = m_PetPreviews[i];
			if (preview.pet != null && preview.pet.petID == id)
			{
				return preview;
			}
		}
		return null;
	}

	private float GetAnimationLength(string animName)
	{
		// Returns 0 when no clip has this name, so the follow-up invoke is not delayed.
		AnimationClip[] animationClips = m_OpenPreviewsAnimator.runtimeAnimatorController.animationClips;
		for (int i = 0; i < animationClips.Length; i++)
		{
			AnimationClip animationClip = animationClips[i];
			if (animationClip.name == animName)
			{
				return animationClip.length;
			}
		}
		return 0f;
	}

	private float GetNormalizedAnimationTime()
	{
		// Reversing or reopening mid-animation resumes from the current point. Outside
		// MultiPetOpen it starts at 0, and finished clips, whose normalized time can exceed 1, are
		// clamped to 1.
		AnimatorStateInfo currentAnimatorStateInfo = m_OpenPreviewsAnimator.GetCurrentAnimatorStateInfo(0);
		float normalizedTime = 0f;
		if (currentAnimatorStateInfo.IsName("MultiPetOpen"))
		{
			normalizedTime = currentAnimatorStateInfo.normalizedTime;
		}
		return Mathf.Clamp01(normalizedTime);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
