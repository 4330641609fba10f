// The action the test scene plays at its start.
public partial class TestActionSceneManager
{
	public ActionController ac;
}
