using System;
using UnityEngine;
using UnityEngine.UI;

// An XP potion in the hero's potion list: its count, name, XP, the hold-to-use timer and the action
// that uses one.
public partial class listItem_ExpCrystal
{
	public Text m_TxtQuantity;
	public Text m_TxtName;
	public Text m_TxtDesc;
	public Image m_ImgExp;
	public SpriteSwapper m_ImgSwapper;
	public UIDesaturater m_ZeroCountDesaturator;
	public Button m_Button;

	private int m_Quantity;
	private int m_ExpAmount;
	private int m_UnitID;
	private int m_ItemID;
	private Action<int, int> m_UsePotionAction;
	private bool m_Hold;
	private float m_Timer;
}
