/*
 * Shows one store product's name, description and price, with the first screenshot of its product
 * group. It switches between buy and play buttons according to the store purchase count.
 * currentProductID is kept so the buy and play buttons act on the displayed product. A finished
 * purchase, whatever its result, redraws the window, and play teleports to the group's first area.
 */
using UnityEngine;
using Storytime;

public class IAPProductWindow : GUIWindow
{
	public RallanorTextMesh productNameText;
	public RallanorTextMesh productDescText;
	public RallanorTextMesh priceText;
	
	public Button buyButton;
	public Button playButton;
	
	public SpriteRenderer productImage;
	
	private string currentProductID = string.Empty;
	
	public void DisplayProductWindow(string productID)
	{
		this.currentProductID = productID;
		this.Show(true, false);
		this.RefreshProductData(productID);
	}
	
	/// <summary>
	/// Returns without changing anything when there is no IAP instance. Text comes from the store's
	/// product info, and the image from the action-area product group.
	/// </summary>
	private void RefreshProductData(string productID)
	{
		RalvonexIAP iap = RalvonexIAP.instance;
		if (iap == null) return;
		
		RalvonexIAP.ProductInfo pro = iap.GetProductInfo(productID);
		
		string productName = pro.name;
		string productDesc  = pro.description;
		string price = pro.price;
		
		
		ActionAreaDatabase.ProductGroup actualGroup = GlobalFarmManagers.instance.actionAreaDB.GetProduct(productID);
		Sprite productSprite = actualGroup.productScreenshots[0];
		
		int purchasedCount = iap.GetPurchasedCount(productID);
		bool hasPurchasedProduct = purchasedCount > 0;
		
		// Once owned, a localized owned label replaces the price, the buy button is hidden and the
		// play button is shown.
		this.priceText.text = hasPurchasedProduct ? Localization.LT("IAP_OWNED_ALREADY") : price;
		this.priceText.RegenerateMesh();
		
		this.buyButton.isShown = !hasPurchasedProduct;
		this.playButton.isShown = hasPurchasedProduct;
		
		this.productNameText.text = productName;
		this.productNameText.RegenerateMesh();
		this.productDescText.text = productDesc;
		this.productDescText.RegenerateMesh();
		
		this.productImage.sprite = productSprite;
	}
	
	private void CloseButtonEvent()
	{
		this.currentProductID = string.Empty;
		this.Hide(true);
	}
	
	private void BuyButtonEvent()
	{
		RalvonexIAP iap = RalvonexIAP.instance;
		if (iap != null)
		{
			iap.BuyProduct(this.currentProductID, this.PurchaseFinished);
		}
	}
	
	private void PlayButtonEvent()
	{
		this.Hide(true);
		
		ActionAreaDatabase.ProductGroup group = GlobalFarmManagers.instance.actionAreaDB.GetProduct(this.currentProductID);
		// The window hides first. The teleport happens only when the group has at least one area.
		if (group.areaIDs.Length > 0)
		{
			GlobalFarmManagers.instance.map.TeleportID(group.areaIDs[0], false, false, true);
		}
	}
	
	private void PurchaseFinished(string productID, RalvonexIAP.PurchaseResult result)
	{
		this.RefreshProductData(productID);
	}
}
