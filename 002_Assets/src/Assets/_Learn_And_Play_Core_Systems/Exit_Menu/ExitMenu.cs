using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UrlSchemePlugin;

namespace Storytime
{
	/// <summary>
	/// Controls the application exit request and redirect to launcher application.
	/// </summary>
	public class ExitMenu : MonoBehaviour
	{
        static string LauncherUrlScheme = "com.galdevel.learnandplay.launcher";
        static string LauncherMessage = "DinoPark?";

		[SerializeField] GUIWindow exitDialog = null;
		[SerializeField] GUIWindow launcherDialog = null;
		[SerializeField] UnityEngine.UI.Button homeButton = null;

		[SerializeField] Selectable defaultExitSelectable = null;
		[SerializeField] Selectable defaultLauncherSelectable = null;
		Selectable previousSelectable = null;

		/// <summary>
		/// Look whether the exit dialog is also active at game start.
		/// Register ourselves to listen to the home button, if we have one.
		/// </summary>
		void Awake()
		{
			UrlScheme.Initialize();

			// The dialog flags start from the scene's active state, so CloseDialog can hide a
			// dialog that was already visible at load.
			exitDialogOpen = exitDialog.gameObject.activeSelf;
			launcherDialogOpen = launcherDialog.gameObject.activeSelf;

			if (homeButton != null)
			{
				bool launcherInstalled = IsLauncherInstalled();
				// Without a launcher on iOS or tvOS, a click would open nothing, so the button is
				// disabled instead.
				if (!launcherInstalled && !AllowUserQuit)
				{
					//Can't open the launcher and in platform where the user can't quit, disable the button.
					homeButton.interactable = false;
				}
				else 
				{
					//Just add a listener.
					homeButton.onClick.AddListener(HomeButtonOnClick);
				}
			}
		}

		bool exitDialogOpen = false;
		bool launcherDialogOpen = false;

		bool dialogOpenThisFrame = false;
		void Update()
		{
			//Allow exiting the game with escape in PC/Mac/Linux.
			if (exitDialogOpen && AllowUserQuit && !dialogOpenThisFrame && Input.GetKeyDown(KeyCode.Escape))
				ExitApplication();
			// Cleared after the check, so Escape cannot quit in the same frame that a dialog was
			// opened.
			dialogOpenThisFrame = false;
		}

		bool AllowUserQuit
		{
			/* 
			 * If you don't want the user to be able to quit the application, just set the function to return false always.
			 * I do not recommend doing this in desktop and console platforms.
			 */
			get 
			{
				// Quitting is refused only on iPhone and tvOS.
				return Application.platform != RuntimePlatform.IPhonePlayer
					&& Application.platform != RuntimePlatform.tvOS;
			}
		}
		/// <summary>
		/// Checks whethere the Launcher application is installed on the device.
		/// </summary>
		bool IsLauncherInstalled()
		{
			return UrlScheme.HasInstalled(LauncherUrlScheme);
		}

		/// <summary>
		/// Will display the exit dialog or the launcher dialog.
		/// </summary>
		void HomeButtonOnClick()
		{
			DisplayDialog();
		}

		void SavePreviousSelectable()
		{
			// Requires EventSystem.current to exist.
			var current = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
			if (current != null)
				previousSelectable = current.GetComponent<Selectable>();
			else
				previousSelectable = null;
		}

		void RestorePreviousSelectable()
		{
			if (previousSelectable != null)
			{
				previousSelectable.Select();
				previousSelectable = null;
			}
		}

		void DisplayExitDialog()
		{
			//Save
			SavePreviousSelectable();

			//Display
			exitDialog.Show();
			exitDialogOpen = true;

			if (defaultExitSelectable != null)
			{
				defaultExitSelectable.Select();
			}
		}
		void DisplayLauncherDialog()
		{
			//Save
			SavePreviousSelectable();

			//Display
			launcherDialog.Show();
			launcherDialogOpen = true;

			if (defaultLauncherSelectable != null)
			{
				defaultLauncherSelectable.Select();
			}
		}

		public void DisplayDialog(bool skipQuit = false)
		{
			// The launcher dialog takes priority. skipQuit suppresses only the exit dialog.
			if (IsLauncherInstalled())
			{
				DisplayLauncherDialog();
			}
			else
			{
				if (!AllowUserQuit || skipQuit)
					return;
				DisplayExitDialog();
			}

			// This is reached only when a dialog was actually shown.
			dialogOpenThisFrame = true;
		}

		/// <summary>
		/// Actually do the redirection. Must be called from USER INPUT (Touch or Keyboard.)
		/// </summary>
		public void RunLauncherApplication()
		{
			// The dialog is closed and the selection restored before handing over to the launcher.
			// The OpenLauncher result is ignored.
			CloseDialog();
			UrlScheme.OpenLauncher(LauncherUrlScheme, LauncherMessage);
		}

		/// <summary>
		/// Exits the game.
		/// </summary>
		public void ExitApplication()
		{
			Debug.LogFormat("ExitMenu: ExitApplication");
			Application.Quit();
		}

		public void CloseDialog()
		{
			if (exitDialogOpen)
			{
				exitDialog.Hide(true);
				exitDialogOpen = false;
			}
			if (launcherDialogOpen)
			{
				launcherDialog.Hide(true);
				launcherDialogOpen = false;
			}

			RestorePreviousSelectable();
		}
	}
}
