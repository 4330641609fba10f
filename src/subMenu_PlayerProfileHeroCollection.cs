/*
 * Shows a player profile's heroes as instantiated list items ordered by descending display power,
 * with affinity buttons that filter which items are shown. Setup clears the previous items,
 * rebuilds the map from each list item to its hero, and then runs Update once so the scroll
 * gradients match the new content straight away. Every frame, Update shows the top and bottom
 * gradients only where there is scrolled-off content on that side.
 */
using Prime31.ZestKit;
using ServerObjects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_PlayerProfileHeroCollection : GameMenu, IGameMenu
{
    void Awake()
    {
        // The callback gets the affinity of the clicked button, and a null or empty value shows
        // every hero.
        foreach (SortHeroesButton button in m_SortButtons)
        {
            button.SetOnClickCallback(OnSortButtonClicked);
        }
    }

    protected override void Update()
    {
        base.Update();

        // When all the content fits in the viewport, both gradients stay hidden. Otherwise a
        // normalized position of 1 means scrolled to the top, so the top gradient shows below 1
        // and the bottom gradient shows above 0.
        bool contentSmallerThanViewport = m_ScrollRect.content.rect.height < m_ScrollRect.viewport.rect.height;

        m_TopGradient.SetActive(!contentSmallerThanViewport && m_ScrollRect.verticalNormalizedPosition < 1f);
        m_BottomGradient.SetActive(!contentSmallerThanViewport && m_ScrollRect.verticalNormalizedPosition > 0f);
    }

    public void Setup(PlayerProfile profile)
    {
        m_Profile = profile;

        while (m_HeroParent.childCount > 0)
        {
            Transform child = m_HeroParent.GetChild(0);
            // Destroy only takes effect at the end of the frame, so the child is detached first to
            // bring childCount down; without this the loop would never end.
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }

        m_PlayerNameText.text = m_Profile.GetUserName();

        m_Characters = new Dictionary<listItem_PlayerProfileCharacter, Character>();
        List<Character> heroes = new List<Character>(m_Profile.GetAllHeroes());
        // Comparing y with x gives descending order, so powers 120, 300 and 80 become 300, 120,
        // 80.
        heroes.Sort((x, y) => y.displayPower.CompareTo(x.displayPower));

        foreach (Character hero in heroes)
        {
            GameObject temp = GameObject.Instantiate(m_HeroPrefab);
            temp.transform.SetParent(m_HeroParent, false);
            listItem_PlayerProfileCharacter character = temp.GetComponent<listItem_PlayerProfileCharacter>();

            character.Setup(hero);
            // The map is rebuilt on each Setup, so the affinity filter only ever touches the items
            // that currently exist.
            m_Characters.Add(character, hero);
        }

        Update();
    }

    private void OnSortButtonClicked(string affinity)
    {
        foreach (KeyValuePair<listItem_PlayerProfileCharacter, Character> pair in m_Characters)
        {
            // An item stays visible when no affinity is selected or when its hero's affinity
            // matches exactly.
            bool activeSelf = string.IsNullOrEmpty(affinity) || pair.Value.affinity == affinity;
            pair.Key.gameObject.SetActive(activeSelf);
        }

        foreach (SortHeroesButton sortButton in m_SortButtons)
        {
            // Only a button whose own affinity equals the selected value glows, so every other
            // button's glow is turned off.
            sortButton.SetGlowActive(sortButton.GetAffinity() == affinity);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
