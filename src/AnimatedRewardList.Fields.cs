using System.Collections.Generic;
using UnityEngine;

// The area the reward items go in, their pop-in curve, the items, pets and hero pieces shown, the
// player XP item, and whether the sequence is skipped.
public partial class AnimatedRewardList
{
    public Transform m_ItemRewardArea;
    public AnimationCurve m_AnimationCurve;

    public bool m_SkipRewardSequence;
    public listItem_GenericItem m_XPItemRef;

    private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
    private List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem>();
    private List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece>();
    private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
}
