/*
 * Asks the player to confirm a purchase. It stores the product ID and a callback, and shows
 * nothing if there is no IAP instance or no store info. Buy passes the ID to the callback, then
 * clears both and hides. Cancel clears and hides, then optionally reopens the map.
 */
using UnityEngine;

using Storytime;

public class IAPPurchaseProductWindow : GUIWindow
{
	public Button buyButton;
	public Button cancelButton;
	
	public RallanorTextMesh productNameText;
	
	string productId = string.Empty;
	
	public delegate void BuyButton(string productID);
	
	private BuyButton buyCallback;
	
	private bool mapOnCancel;
	
	public void ShowBuyPrompt(string productId, bool mapOnCancel, BuyButton buyCallback)
	{
		RalvonexIAP iap = RalvonexIAP.instance;
		if (iap == null) { return; }
		
		this.productId = productId;
		this.buyCallback = buyCallback;
		
		RalvonexIAP.ProductInfo product = iap.GetProductInfo(productId);
		if (product == null) { return; }
		
		this.productNameText.text = product != null ? product.name : productId;
		this.productNameText.RegenerateMesh();
		
		this.mapOnCancel = mapOnCancel;
		
		this.Show(true, false);
	}
	
	public void StartProcessing()
	{
	}
	
	public void HideBuyPrompt()
	{
		this.buyCallback = null;
		this.productId = string.Empty;
		this.Hide(true);
	}
	
	private void BuyButtonEvent(Button.Event ev)
	{
		// With no stored callback the press is ignored and the prompt stays open.
		if (this.buyCallback != null)
		{
			this.buyCallback(this.productId);
			this.HideBuyPrompt();
		}
	}
	
	private void CancelButtonEvent(Button.Event ev)
	{
		this.HideBuyPrompt();

		// HideBuyPrompt leaves mapOnCancel untouched, so the flag is still valid here.
		if (this.mapOnCancel)
		{
			StorytimeGUIController.instance.Map.Show();
		}
	}
}
