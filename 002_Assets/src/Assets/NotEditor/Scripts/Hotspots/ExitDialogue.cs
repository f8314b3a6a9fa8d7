/*
 * Wraps a GUIWindow as a quit confirmation. Toggle, Show and Hide drive the window, and pressing
 * Escape while it is open quits the application.
 */
using UnityEngine;

public class ExitDialogue : MonoBehaviour 
{
	public GUIWindow window;

	/// <summary>
	/// Show sets this and the end of Update clears it, so an Escape press in the frame that opened
	/// the dialogue does not also confirm it.
	/// </summary>
	bool shownThisFrame = false;

	void Awake()
	{
		window.Hide(true);
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && window.isOpen && !shownThisFrame)
		{
			OnConfirm();
		}

		shownThisFrame = false;
	}

	public bool IsOpen
	{
		get
		{
			return window.isOpen;
		}
	}

	public void Toggle()
	{
		if(window.isOpen)
			Hide();
		else
			Show();
	}
	
	public void Show()
	{
		shownThisFrame = true;
		window.SetOpen(true);
	}

	public void Hide()
	{
		window.SetOpen(false);
	}
	
	public void OnCancel()
	{
		Hide();
	}
	
	public void OnConfirm ()
	{
		Debug.Log("Exit Dialogue: Application Quit");
		Application.Quit();
	}	
}
