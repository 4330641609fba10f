/*
 * Declares a developer menu that adds no members to GameMenu.
 */
using UnityEngine;

public class menu_DevPurchasing : GameMenu
{
}
