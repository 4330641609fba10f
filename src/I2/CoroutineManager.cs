/*
 * Lazily creates one hidden GameObject carrying a CoroutineManager, so code that is not a
 * MonoBehaviour can start coroutines through Start.
 */
using UnityEngine;
using System.Collections;

namespace I2
{
	public class CoroutineManager : MonoBehaviour {

		public static CoroutineManager pInstance
		{
			get
			{
				if (mInstance==null)
				{
					GameObject go = new GameObject("_Coroutiner");
					// HideAndDontSave keeps the object out of the hierarchy and out of saved
					// scenes.
					go.hideFlags = HideFlags.HideAndDontSave;
					mInstance = go.AddComponent<CoroutineManager>();
					
					// DontDestroyOnLoad works only in play mode, so in the editor the object is
					// kept alive only by its hide flags.
					if (Application.isPlaying)
						DontDestroyOnLoad(go);
				}
				return mInstance;
			}
		}
		private static CoroutineManager mInstance;

		public static Coroutine Start (IEnumerator coroutine)
		{
			return pInstance.StartCoroutine( coroutine );
		}
	}
}
