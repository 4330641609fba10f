using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

// The hero level-up panel: the hero's total experience before and after, the images faded while the
// portrait grows, the rows that slide and come in (HP, experience, attack, defence, move) with
// their saved positions, the tick sound, and the okay button's flag.
public partial class submenu_LevelUp
{
	private int startingTotalExp;
	private int endingTotalExp;
	private bool okayClicked;
	private PlaySoundResult m_levelUpTickSound;
	private Dictionary<RectTransform, Vector2> originalPositions;

	public List<Image> toFadeOut = new List<Image>();
	public List<RectTransform> toSlideLeft = new List<RectTransform>();
	public List<RectTransform> toSlideRight = new List<RectTransform>();
	public RectTransform m_HP;
	public RectTransform m_EXPProgress;
	public RectTransform m_ATK;
	public RectTransform m_DEF;
	public RectTransform m_MOVE;
}
