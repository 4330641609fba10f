/*
 * Declares a developer menu that adds no members to GameMenu.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_DevLifetimeAwards : GameMenu
{
}
