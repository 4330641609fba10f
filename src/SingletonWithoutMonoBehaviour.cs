// SingletonWithoutMonoBehaviour<X>.Instance is the one X, made on first use.
public class SingletonWithoutMonoBehaviour<T> where T : class, new()
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new T();
			}
			return s_Instance;
		}
	}
}
