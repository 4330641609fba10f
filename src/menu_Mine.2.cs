public class menu_Mine : GameMenu
{
}
