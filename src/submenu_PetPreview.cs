/*
 * Drives one pet slot preview, which shows either a pet's image, rarity icon, level and active
 * glow or an empty-slot state, and passes clicks to the callback given to Setup. TweenTo records
 * the start and end position and scale and sets a progress value, which Update advances each frame
 * and maps through an animation curve until it reaches 1; SnapTo moves the slot at once instead.
 * While the preview is enabled, it listens for pet upgrades and refreshes the level text when the
 * upgraded pet is the one it shows.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class submenu_PetPreview : MonoBehaviour
{
    public Pet pet
    {
        get
        {
            return m_Pet;
        }
    }

    private void Awake()
    {
        // Setup, SnapTo and the tween in Update all move the slot through this cached
        // RectTransform.
        m_RectTransform = transform as RectTransform;

        m_Button.onClick.AddListener(OnButtonClicked);
    }

    private void OnEnable()
    {
        // The subscription is paired with the removal in OnDisable, so a disabled preview does not
        // react to upgrades and is not held by the static event.
        PetManager.OnPetUpgraded += OnPetUpgraded;
    }

    private void OnDisable()
    {
        PetManager.OnPetUpgraded -= OnPetUpgraded;
    }

    private void Update()
    {
        // A null progress value means no tween is running.
        if (m_TweenValue.HasValue)
        {
            // Progress grows by m_TweenIncrement per second. With a duration of 0.5, the increment
            // is 2, so progress reaches 1 after half a second. Clamp01 makes it land exactly on 1,
            // which the equality check below relies on to end the tween.
            m_TweenValue = Mathf.Clamp01(m_TweenValue.Value + m_TweenIncrement * Time.deltaTime);
            float evaluate = m_TweenCurve.Evaluate(m_TweenValue.Value);

            m_RectTransform.anchoredPosition = Vector2.Lerp(m_TweenFromPosition, m_TweenToPosition, evaluate);
            m_RectTransform.localScale = Vector3.Lerp(m_TweenFromScale, m_TweenToScale, evaluate);

            if (m_TweenValue.Value == 1f)
            {
                m_TweenValue = null;
            }
        }
    }

    public void Setup(Pet pet, Action<submenu_PetPreview> onClickCallback)
    {
        m_Pet = pet;
        m_OnClickCallback = onClickCallback;

        if (m_Pet != null)
        {
            SetupWithPet();
        }
        else
        {
            SetupWithoutPet();
        }
    }

    public void UpdateActiveGlow()
    {
        if (m_Pet != null)
        {
            m_ActiveGlow.SetActive(m_Pet.active);
        }
        else
        {
            m_ActiveGlow.SetActive(false);
        }
    }

    public void SetGlowActive(bool active)
    {
        m_ActiveGlow.SetActive(active);
    }

    public void TweenTo(Vector2 anchoredPosition, Vector3 scale, float duration)
    {
        // Starting from the current position and scale means a new tween that interrupts a running
        // one carries on smoothly from wherever the slot is now.
        m_TweenFromPosition = m_RectTransform.anchoredPosition;
        m_TweenToPosition = anchoredPosition;
        m_TweenFromScale = m_RectTransform.localScale;
        m_TweenToScale = scale;
        m_TweenValue = 0f;
        // A zero or negative duration uses 1000 per second instead, so any ordinary frame time
        // pushes progress past 1 and the tween finishes in a single frame.
        m_TweenIncrement = ((duration > 0f) ? (1f / duration) : 1000f);
    }

    /// <summary>
    /// This does not touch m_TweenValue, so a tween that is still running keeps setting position
    /// and scale on the next frame.
    /// </summary>
    public void SnapTo(Vector2 anchoredPosition, Vector3 scale)
    {
        m_RectTransform.anchoredPosition = anchoredPosition;
        m_RectTransform.localScale = scale;
    }

    private void SetupWithPet()
    {
        m_EquippedContainer.SetActive(true);
        m_NotEquippedContainer.SetActive(false);

        m_PetImage.SetSprite(m_Pet.image, false);
        m_RarityImage.SetSprite(m_Pet.rarityIcon, false);
        m_ActiveGlow.SetActive(m_Pet.active);

        UpdateLevelText();

        // The empty-slot setup passes -1 here in place of a pet ID.
        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet, m_Pet.petID);
    }

    private void SetupWithoutPet()
    {
        m_ActiveGlow.SetActive(false);
        m_EquippedContainer.SetActive(false);
        m_NotEquippedContainer.SetActive(true);

        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet, -1);
    }

    private void UpdateLevelText()
    {
        // The localized level prefix and the pet's current level are joined with a space.
        m_LevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Pet.level;
    }

    private void OnPetUpgraded(Pet pet, string source)
    {
        // A preview with no pet still gets this event, which is why m_Pet is checked first. The
        // match is made by petID, not by reference.
        if (m_Pet != null && m_Pet.petID == pet.petID)
        {
            UpdateLevelText();
        }
    }

    private void OnButtonClicked()
    {
        // If Setup was given a null callback, clicks do nothing.
        m_OnClickCallback?.Invoke(this);
    }
}
