/*
 * Shows one selected hero slot for a raid event, either from scroll-box data or from direct
 * arguments, with an optional active-pet image and click and hold callbacks. A null character
 * shows the empty container instead of the portrait. While a character is set, the slot listens to
 * PetManager.OnPetActivated and redraws its pet on each activation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_SelectedRaidEventHero : MonoBehaviour, ScrollBox2ListItem<RaidEventScrollBoxHeroData>
{
    public Character Character { get { return m_Character; } }
    public GSRaidEventPhase.TitanPhase Phase { get { return m_Phase; } }

    public void Setup(RaidEventScrollBoxHeroData scrollBoxData)
    {
        m_ScrollBoxData = scrollBoxData;
        // This passes everything to the full overload, so both entry points share one setup path.
        Setup(m_ScrollBoxData.Character, m_ScrollBoxData.Phase, m_ScrollBoxData.ShowPet, m_ScrollBoxData.OnClick, m_ScrollBoxData.OnHold);
    }

    public void Setup(Character character, GSRaidEventPhase.TitanPhase phase, bool showPet, Action<Character> onClick, Action<Character> onHold)
    {
        m_Character = character;
        m_Phase = phase;
        m_ShowPet = showPet;
        m_PortraitContainer.SetActive(m_Character != null);
        if (m_EmptyContainer != null)
        {
            m_EmptyContainer.SetActive(m_Character == null);
        }

        if (m_Character != null)
        {
            m_Portrait.InitializeCharacter(m_Character);
            // Removing the handler before adding it keeps repeated setups from subscribing twice.
            PetManager.OnPetActivated -= OnPetActivated;
            PetManager.OnPetActivated += OnPetActivated;
        }

        SetupPet();

        if (m_Button != null)
        {
            m_Button.onClick.RemoveAllListeners();
            m_Button.onClick.AddListener(OnButtonClicked);
            m_Button.onHold.RemoveAllListeners();
            m_Button.onHold.AddListener(OnButtonHeld);
        }

        // The buttons call whatever callback is stored at click time; a null callback makes the
        // click do nothing.
        m_OnClickCallback = onClick;
        m_OnHoldCallback = onHold;
    }

    private void SetupPet()
    {
        // A null character counts as having no pet; the pet is shown only when showPet is set and
        // an active pet exists.
        Pet activePet = m_Character == null ? null : m_Character.activePet;

        if(m_PetContainer != null)
        {
            m_PetContainer.SetActive(m_ShowPet && activePet != null);
        }
        if(m_PetImage != null)
        {
            if(m_ShowPet && activePet != null)
            {
                m_PetImage.SetSprite(activePet.image);
            }
        }
    }

    private void OnButtonClicked()
    {
        if(m_OnClickCallback != null)
        {
            m_OnClickCallback.Invoke(m_Character);
        }
    }

    private void OnButtonHeld()
    {
        if (m_OnHoldCallback != null)
        {
            m_OnHoldCallback.Invoke(m_Character);
        }
    }

    /// <summary>
    /// Both arguments are ignored, and any activation re-reads the current character's pet.
    /// </summary>
    private void OnPetActivated(Pet pet, string source)
    {
        SetupPet();
    }
}
