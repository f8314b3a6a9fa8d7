/*
 * Keeps a single scene instance. Each frame it shows the parent-options button only while the
 * options window is hidden and both flags allow it, and hides it otherwise. Open and the button
 * handler pass a product id, or an empty one, to the options window.
 */
using UnityEngine;

public class GUIParentLayerController : MonoBehaviour
{
	public IAPParentOptions parentOptions;
	private static GUIParentLayerController instance;
	
	public Button parentOptionsButton;
	public bool buttonAvailable = true;		// determines if button can be shown when parentOptions is hidden
	public bool neverShowButton = true;		// Permenantely disables button

	public static GUIParentLayerController GetInstance ()
	{
		return instance;
	}
	
	void Awake ()
	{
		// Only the first instance registers; a later one is not registered but still runs Update.
		if (instance == null) {
			instance = this;
		}
	}
	
	void OnDestroy ()
	{
		if (instance == this) {
			instance = null;
		}
	}
	
	//Update to check for changes in children.
	void Update ()
	{
		if (buttonAvailable && !neverShowButton) {
			if (parentOptions.isShown && parentOptionsButton.isShown){
				parentOptionsButton.Hide(true);
			} else if(!parentOptions.isShown && !parentOptionsButton.isShown){
				parentOptionsButton.Show(true, false);
			}
		}else{
			if(parentOptionsButton.isShown){
				parentOptionsButton.Hide(true);
			}
		}
	}

	private void ParentOptionsButton(Button.Event ev) {
		OpenParentOptionsCallback ();
	}

	private void OpenParentOptionsCallback() {
		parentOptions.DisplayWindow(string.Empty);
	}

	public void Open(string productID = "") {
		parentOptions.DisplayWindow(productID);
	}
}
