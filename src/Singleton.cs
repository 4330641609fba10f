using UnityEngine;

// Base of the game's one-of-a-kind managers, so that a restart can find them all and reset them.
public abstract class Singleton : MonoBehaviour
{
	// Drops what the manager has cached; StartSceneManager.RestartGame calls it before the
	// manager's object is destroyed.
	public virtual void Reset()
	{
	}
}

// Singleton<X>.Instance is the X that exists, found in the scene, or else a new object carrying
// an X that lives across scene loads.
public abstract class Singleton<T> : Singleton where T : MonoBehaviour
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<T>();
				if (s_Instance == null)
				{
					GameObject owner = new GameObject(typeof(T).Name);
					s_Instance = owner.AddComponent<T>();
					DontDestroyOnLoad(owner);
				}
			}
			return s_Instance;
		}
	}

	public static bool Exists
	{
		get { return s_Instance != null; }
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(s_Instance, this))
		{
			s_Instance = null;
		}
	}
}
