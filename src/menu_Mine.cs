/*
 * Menu type in the global namespace that inherits GameMenu without adding any members.
 */
using UnityEngine;
using I2.Loc;

public class menu_Mine : GameMenu
{
}
