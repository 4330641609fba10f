// A menu on the village's menu stack; the top one sets up the village's bars.
public interface IGameMenu
{
	void ChangeTopConfig();
}
