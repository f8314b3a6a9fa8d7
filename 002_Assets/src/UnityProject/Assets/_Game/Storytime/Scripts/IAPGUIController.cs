using UnityEngine;

public class IAPGUIController : MonoBehaviour
{	
	public IAPPurchaseSuccessWindow PurchaseSuccessfulWindow;
	public IAPPurchaseFailedWindow PurchaseFailedWindow;
	public IAPPurchaseProductWindow PurchaseProductWindow;
	public IAPProductWindow ProductWindow;
	public GUIWindow ReceiptWindow;
	public IAPProductBrowserWindow ProductBrowser;

	string productID = string.Empty;
	
	//=====  Public Methods  =====//
	/// <summary>
	/// Sets the label text of our successful purchase GUI and displays it on screen.
	/// </summary>
	public void SuccessfullyPurchasedProduct (string itemName)
	{
		if (PurchaseSuccessfulWindow != null) {
			PurchaseSuccessfulWindow.SuccessfulPurchase (itemName);
		}
	}
	
	/// <summary>
	/// Sets the label text of our failed purchase GUI and displays it on screen.
	/// </summary>
	public void FailedToPurchaseProduct (string productID, string errorCode)
	{
		if (PurchaseFailedWindow != null) {
			PurchaseFailedWindow.FailedToPurchaseItem (productID, errorCode);
		}
	}


	public void BuyProduct (string productID)
	{
		// Ignored while the buy prompt is already open.
		if (PurchaseProductWindow != null && !PurchaseProductWindow.isOpen) {
			PurchaseProductWindow.ShowBuyPrompt(productID, true, BuyProductEvent);
		}
	}


	void BuyProductEvent(string productID){
		// Kept in a field because the parent lock callback takes no arguments.
		this.productID = productID;
		ParentLockWindow lockWindow = StorytimeGUIController.instance.ParentLock;
		ParentLockWindow.ParentPromptChallenge challenge = ParentLockWindow.RandomChallenge();
		lockWindow.DisplayParentPrompt(challenge, ParentLockSuccess);
	}

	void OnPurchaseResult(string productID, RalvonexIAP.PurchaseResult result){
		PurchaseProductWindow.HideBuyPrompt();
	}

	void ParentLockSuccess(){
		// Opens with the stored ID and then clears it, so a later unlock opens without a product.
		GUIParentLayerController parents = StorytimeGUIController.instance.Parents;			// prepare the options menu
		parents.Open (productID);					//display gate to external parent window
		productID = string.Empty;
	}


}
