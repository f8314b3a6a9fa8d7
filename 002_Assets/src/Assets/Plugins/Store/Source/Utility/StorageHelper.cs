using UnityEngine;
using System.Collections;

namespace SeldeNix 
{
	/// <summary>
	/// Used for doing coroutines from the storage library.
	/// </summary>
	public class StorageHelper : MonoBehaviour 
	{
		/// <summary>
		/// One hidden helper object hosts every storage coroutine, created on first use.
		/// </summary>
		private static StorageHelper instance = null;
		/// <summary>
		/// Once set it is never cleared, so no helper is created after quit begins.
		/// </summary>
		private static bool applicationIsQuitting;

		private void OnApplicationQuit()
		{
			// We need to prevent creation of new game objects when the application is quitting, instead we throw away
			// the coroutines because we're likely terminating the application and it doesn't matter.

			applicationIsQuitting = true;
		}

		/// <summary>
		/// Repeated calls reuse the existing instance.
		/// </summary>
		public static void CreateHelper()
		{
			// Make sure we create an instance.
			if (instance == null && !applicationIsQuitting)
			{
				GameObject gameObject = new GameObject("__STORAGEHELPER", typeof(StorageHelper));

				// We set the hideflags to 61, since this makes Unity hide it from
				// the scene hierarchy, and not serialize it either.
				gameObject.hideFlags = HideFlags.HideAndDontSave;

				// Make sure it's not destroyed automatically.
				DontDestroyOnLoad(gameObject);

				// Retrieve the component.
				instance = gameObject.GetComponent<StorageHelper>();
			}
		}

		public static Coroutine RunCoroutine(IEnumerator routine)
		{
			// If we're quitting, just return null here..
			if (applicationIsQuitting)
			{
				// The routine is then never started and callers receive null.
				return null;
			}

			// Make sure we create a helper.
			CreateHelper();

			// Now start the routine.
			return instance.StartCoroutine(routine);
		}
	}
}
