/*
 * Declares a GameMenu subclass with no members of its own, so all behaviour comes from GameMenu.
 */
using UnityEngine;

public class menu_ShopBuySuccess : GameMenu
{
}
