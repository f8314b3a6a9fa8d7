/*
 * Shows a localized failure message for a purchase and keeps the product ID, so the continue
 * button can retry buying that product through the IAP GUI controller.
 */
using UnityEngine;

using Storytime;

public class IAPPurchaseFailedWindow : GUIWindow
{
	public LocalizedText errorMessage;
	
	private string productID = string.Empty;
	
	public void FailedToPurchaseItem(string productID, string errorCode)
	{
		this.errorMessage.SourceText = errorCode;
		
		this.errorMessage.ForceRefetchCache();
		
		this.productID = productID;
		
		this.Show(true, false);
	}
	
	private void CancelButtonEvent(Button.Event ev)
	{
		this.Hide(true);
	}
	
	private void ContinueButtonEvent(Button.Event ev)
	{
		StorytimeGUIController.instance.IAP.BuyProduct(this.productID);
	}
}
