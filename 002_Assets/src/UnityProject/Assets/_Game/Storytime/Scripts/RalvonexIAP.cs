/*
 * Purchases here complete immediately. BuyProduct updates the product in the action-area database
 * and reports Success to the optional callback, with no store round trip. GetPurchasedCount always
 * returns 1, Initialized always returns true and GetProductInfo returns null.
 */
using UnityEngine;
using System.Globalization;

/// <summary>
/// SKU handler
/// </summary>
public class RalvonexIAP : MonoBehaviour {
	public static RalvonexIAP instance;

	public class ProductInfo {
		public string name;
		public string description;
		public string price;
	}

	private class Purchase {
		public string productID;
		public PurchaseResultDelegate callback;
		
		public Purchase(string productID, PurchaseResultDelegate callback) {
			this.productID = productID;
			this.callback = callback;
		}
	}

	public enum PurchaseResult {
		Success,
		Cancelled,
		Failed,
		Error
	}
	public delegate void PurchaseResultDelegate(string productID, PurchaseResult result);

	void Awake () {
		
	}
	
	void Initialize () {
		
	}

	void AnalysticLogPurchase(string purchasedItemName, string isoCurrencySymbol, decimal localCurrency){

	}

	/// <summary>
	/// Returns the first specific culture whose region currency matches the code, either as its ISO
	/// symbol (such as USD) or as its local symbol (such as $), or null if none matches.
	/// </summary>
	CultureInfo CultureInfoFromCurrencyISO(string isoCode)
	{
		CultureInfo[] getCultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
		
		foreach (CultureInfo item in getCultureInfo)
		{
			RegionInfo ri = new RegionInfo(item.LCID);
			if (ri.ISOCurrencySymbol == isoCode || ri.CurrencySymbol == isoCode)
				return item;       
		}
		return null;
	}

	public bool Initialized() {
		return true;
	}

	public void BuyProduct(string productID, PurchaseResultDelegate resultCallback = null) {
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		actionAreaDB.UpdateProduct (productID, true, true);
		Debug.Log("[RalvonexIAP] Purchase complete: " + productID);
		
		// The callback is optional; without one, the product is still updated in the database.
		if (resultCallback != null) {
			resultCallback(productID, RalvonexIAP.PurchaseResult.Success);
		}

	}

		
	public int GetPurchasedCount(string itemID) {
		return 1;	// always have bought products in this version
	}
	
	public ProductInfo GetProductInfo(string productID) {
		return null;
	}
	
	public static void ClearTransactions() {
		
	}
	
	public static void RestoreTransactions() {

	}
}
