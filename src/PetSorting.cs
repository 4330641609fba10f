using UnityEngine;
using ServerObjects;

/// <summary>
/// Comparisons for List.Sort. A negative result puts x first.
/// </summary>
public class PetSorting
{
    /// <summary>
    /// Pairs a comparison with a loc key. The button text is localized again on every read.
    /// </summary>
    public class SortingMethod
    {
        private System.Comparison<Pet> m_Comparison = null;
        private string m_ButtonTextLocKey = null;

        public SortingMethod(System.Comparison<Pet> comparison, string buttonTextLocKey)
        {
            m_Comparison = comparison;
            m_ButtonTextLocKey = buttonTextLocKey;
        }

        public System.Comparison<Pet> comparison
        {
            get
            {
                return m_Comparison;
            }
        }

        public string localizedButtonText
        {
            get
            {
                return LocUtil.Localize(m_ButtonTextLocKey);
            }
        }
    }

    /// <summary>
    /// Higher level first, then the rarity chain as a tie-breaker.
    /// </summary>
    public static int CompareByLevel(Pet x, Pet y)
    {
        // pets are pre-sorted by rarity. if both pets have the same level, always show the one with the higher rarity.
        int ret = y.level.CompareTo(x.level);
        if (ret != 0)
        {
            return ret;
        }

        ret = CompareByRarity(x, y);

        return ret;
    }

    /// <summary>
    /// Higher rarity number first, then higher level, then race ascending, then newest.
    /// </summary>
    public static int CompareByRarity(Pet x, Pet y)
    {
        int xRarity = GSCharacter.rarityNumberForName(x.rarity);
        int yRarity = GSCharacter.rarityNumberForName(y.rarity);
        int ret = yRarity.CompareTo(xRarity);
        
        if (xRarity != yRarity)
        {
            return ret;
        }

        ret = y.level.CompareTo(x.level);
        if (ret != 0)
        {
            return ret;
        }

        ret = x.race.CompareTo(y.race);
        if (ret != 0)
        {
            return ret;
        }

        ret = CompareByNewest(x, y);

        return ret;
    }

    /// <summary>
    /// Race ascending, then the rarity chain.
    /// </summary>
    public static int CompareByRace(Pet x, Pet y)
    {
        int ret = x.race.CompareTo(y.race);
        if (ret != 0)
        {
            return ret;
        }

        ret = CompareByRarity(x, y);

        return ret;
    }

    public static int CompareByNewest(Pet x, Pet y)
    {
        // We really don't expect to ever return 0, but in that case, Unity's built-in sort actually will
        // return the values in whatever order they happen to be in.
        return y.petID.CompareTo(x.petID);
    }

    /// <summary>
    /// Equipped pets, those with a non-null equippedTo, come first. Ties fall back to the rarity
    /// chain.
    /// </summary>
    public static int CompareByEquipped(Pet x, Pet y)
    {
        bool xEquipped = x.equippedTo != null;
        bool yEquipped = y.equippedTo != null;
        if (xEquipped && !yEquipped)
        {
            return -1;
        }
        else if (!xEquipped && yEquipped)
        {
            return 1;
        }
        // else fall through & compare rarity, etc
        
        int ret = CompareByRarity(x, y);

        return ret;
    }

    /// <summary>
    /// Active pets first, then the rarity chain.
    /// </summary>
    public static int CompareByActive(Pet x, Pet y)
    {
        bool xActive = x.active;
        bool yActive = y.active;
        if (xActive && !yActive)
        {
            return -1;
        }
        else if (!xActive && yActive)
        {
            return 1;
        }
        // else fall through & compare rarity, etc
        
        int ret = CompareByRarity(x, y);

        return ret;
    }
}
