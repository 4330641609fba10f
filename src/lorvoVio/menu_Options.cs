/*
 * Menu type in namespace lorvoVio that inherits GameMenu and adds no members.
 */
using UnityEngine;
using I2.Loc;

namespace lorvoVio
{
    public class menu_Options : GameMenu
    {
    }
}
