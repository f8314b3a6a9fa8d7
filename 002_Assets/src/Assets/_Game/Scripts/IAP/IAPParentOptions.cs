/*
 * Runs the parent-facing store window: a row of product boxes, a detail panel for the selected
 * box, and a buy-all button that offers the first bundle not yet owned. Static helpers decide
 * ownership and purchase order, and the product boxes and the info panel call them as well.
 * Ownership comes from the store's purchase count, or else from every area of the product's group
 * being purchased in the action-area database. The window keeps the selected box index. Opening,
 * box presses and purchase callbacks each refresh the info panel first and then the buy-all
 * button, because the button reads the panel's buy-button visibility.
 */
using UnityEngine;
using Storytime;

public class IAPParentOptions : GUIWindow
{
	/// <summary>
	/// Rows whose first entry is a product ID. GroupIsExtra matches only that first entry, and a
	/// matching group is shown as free and never gets the buy-all button.
	/// </summary>
	public static string[][] extraProductInfo = new string[][] {
		new string[] {
			"free-stories",
			"Chapter 1 to 3",
			"Description text here."
		}
	};
	
	/// <summary>
	/// Set by the first window to run Awake and cleared only by that same window in OnDestroy, so
	/// the static helpers can reach the live window.
	/// </summary>
	private static IAPParentOptions instance = null;
	
	/// <summary>
	/// A product counts as owned if the store reports at least one purchase of it, or else if every
	/// area in its product group is purchased.
	/// </summary>
	static public bool PlayerOwnProduct(string productID)
	{	
		RalvonexIAP iap = RalvonexIAP.instance;
		// With no IAP instance every product counts as owned, so nothing is offered for sale.
		bool playerOwnsProduct = (iap == null) || (RalvonexIAP.instance.GetPurchasedCount(productID) > 0);
		if(!playerOwnsProduct) {
			bool actionAreasPurchased = true;
			ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			ActionAreaDatabase.ProductGroup iapProduct = actionAreaDB.GetProduct (productID);
			
			// An ID with no product group stays unowned. A group with an empty area list passes
			// the loop untouched and counts as owned.
			if (iapProduct != null) {
				for (int i = 0; i < iapProduct.areaIDs.Length; i++) {
					if (!actionAreaDB.IsAreaPurchased (iapProduct.areaIDs [i])) {
						actionAreasPurchased = false;
						break;
					}
				}
				
				if (actionAreasPurchased) {
					playerOwnsProduct = true;
				}
			}
		}
		return playerOwnsProduct;
	}
	
	/// <summary>
	/// A product may be bought only when every box before it in the row, apart from box 0, is
	/// owned. With no live window every product is buyable.
	/// </summary>
	static public bool PlayerCanBuyProduct(string productID)
	{
		IAPParentOptions instance = IAPParentOptions.instance;
		if (instance == null) return true;
		
		int productBoxIndex = 0;
		
		
		// If the ID matches no box the index stays 0, the prerequisite loop below never runs, and
		// the product is buyable.
		for(int i = 0; i < instance.productBoxes.Length; i++)
		{
			if (instance.productBoxes[i].productID == productID)
			{
				productBoxIndex = i;
				break;
			}
		}
		
		// Box 0 is never checked. For example, the product in box 3 needs the products in boxes 1
		// and 2 to be owned.
		bool prereqMet = true;
		//Player must own all product IDs earlier in the list
		for(int i = 1; i < productBoxIndex; i++)
		{
			if (!IAPParentOptions.PlayerOwnProduct(instance.productBoxes[i].productID))
			{
				prereqMet = false;
				break;
			}
		}
		
		return prereqMet;
	}
	
	static public bool GroupIsExtra(string productID)
	{
		for(int i = 0; i < IAPParentOptions.extraProductInfo.Length; i++)
		{
			if (IAPParentOptions.extraProductInfo[i][0] == productID)
			{
				return true;
			}
		}
		return false;
	}
	
	public GameObject languageParent;
	
	public IAPParentProductBox[] productBoxes;
	
	public IAPParentProductInfo productInfo;
	
	public Button buyAllButton;
	public RallanorTextMesh buyAllButtonPrice;
	
	public GUIWindow privacyPolicyWindow;
	public GUIWindow aboutWindow;
	
	public GUIWindow resetProductsWindow;
	
	/// <summary>
	/// Product boxes use the active color for free and bought products and the inactive grey for
	/// locked ones.
	/// </summary>
	public static Color inactiveColor = new Color32(142, 142, 142, 255);
	public static Color activeColor = new Color32(47, 169, 255, 255);
	
	/// <summary>
	/// Position in buyAllProducts of the first bundle found unowned. UpdateBuyAllButton sets it,
	/// and BuyAllButton buys that entry. It keeps its old value when every bundle is owned.
	/// </summary>
	private int buyAllProductIndex;
	
	/// <summary>
	/// Selected box. It starts at 0 and is read every frame by Update, so it must stay within
	/// productBoxes.
	/// </summary>
	private int currentProductBoxIndex;
	
	/// <summary>
	/// Tried in this order. The buy-all button offers the first entry whose group is not yet owned.
	/// </summary>
	public string[] buyAllProducts = new string[]{
			"com.solvovex.storytime.storybook2_dlc_all",
			"com.solvovex.storytime.storybook2_dlc_all_first",
			"com.solvovex.storytime.storybook2_dlc_all_last"
		};
	
	public enum ProductStatus
	{
		FREE,
		BOUGHT,
		LOCKED
	}
	
	/// <summary>
	/// Box statuses are refreshed before the info panel, and the info panel before the buy-all
	/// button, because UpdateBuyAllButton reads the panel's BuyProductButtonVisible, which
	/// DisplayInfo sets.
	/// </summary>
	public void DisplayWindow(string productID = "")
	{
		this.Show(true, false);
		
		//update the status of the product boxes
		for(int i = 0; i < this.productBoxes.Length; i++)
		{
			this.productBoxes[i].UpdateStatus();
		}
		
		// An empty ID, or one that matches no box, keeps the previously selected box.
		if (productID.Length > 0)
		{
			for(int i = 0; i < this.productBoxes.Length; i++)
			{
				if (this.productBoxes[i].productID == productID)
				{
					this.currentProductBoxIndex = i;
					break;
				}
			}
		}
		
		IAPParentProductBox currentProductBox = this.productBoxes[currentProductBoxIndex];
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		ActionAreaDatabase.ProductGroup productGroup = actionAreaDB.GetProduct(currentProductBox.productID);

		this.productInfo.DisplayInfo(productGroup, currentProductBox.productID);
		this.productInfo.SetPagePointer(currentProductBox.transform.position.x);
		
		this.UpdateBuyAllButton();
	}
	
	/// <summary>
	/// Only the first instance becomes the static instance. Later copies still work but are not
	/// seen by the static helpers.
	/// </summary>
	void Awake()
	{
		base.Awake();
		if (instance == null)
		{
			instance = this;
		}
	}
	
	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
	
	/// <summary>
	/// Re-sends the selected box's x position every frame. The info panel eases its pointer toward
	/// it, so the pointer follows the box if the box moves.
	/// </summary>
	void Update()
	{
		IAPParentProductBox currentProductBox = this.productBoxes[currentProductBoxIndex];
		
		if (this.productInfo != null && currentProductBox != null)
		{
			this.productInfo.SetPagePointer(currentProductBox.gameObject.transform.position.x); 
		}
	}
	
	private void CloseButton()
	{
		this.Hide(true);
	}
	
	/// <summary>
	/// The farm camera is switched off while this window is shown and back on in OnHidden.
	/// </summary>
	protected override void OnShown()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		if (farmCamera != null)
		{
			farmCamera.camera.enabled = false;
		}
		
		base.OnShown();
	}
	
	protected override void OnHidden()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		if (farmCamera != null)
		{
			farmCamera.camera.enabled = true;
		}
		
		base.OnHidden();
	}
	
	private void PrivacyPolicyButton()
	{
		this.privacyPolicyWindow.Show(true, false);
	}
	
	private void PrivacyPolicyCloseButton()
	{
		this.privacyPolicyWindow.Hide(true);
	}
	
	/// <summary>
	/// The button's data string holds the box index. int.Parse throws if it is not an integer. The
	/// pointer target is taken from the pressed button rather than the box.
	/// </summary>
	private void ProductBoxButton(Button.Event ev)
	{
		int boxIndex = int.Parse(ev.data);
		this.currentProductBoxIndex = boxIndex;
		
		IAPParentProductBox currentProductBox = this.productBoxes[boxIndex];
		
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		
		ActionAreaDatabase.ProductGroup productGroup = actionAreaDB.GetProduct(currentProductBox.productID);
		
		this.productInfo.DisplayInfo(productGroup, currentProductBox.productID);
        this.productInfo.SetPagePointer(ev.button.gameObject.transform.position.x);

		this.UpdateBuyAllButton();
	}
	
	private void AboutButton(Button.Event ev)
	{
		aboutWindow.Show(true, false);
	}
	
	/// <summary>
	/// Buys the product of the group shown in the info panel. Nothing happens when no group is
	/// shown or there is no IAP instance.
	/// </summary>
	private void InfoBuyButton(Button.Event ev)
	{
		if (this.productInfo.Current == null) { return; }
		
		RalvonexIAP iap = RalvonexIAP.instance;
		if (iap != null)
		{
			iap.BuyProduct(this.productInfo.Current.productID, this.BoughtProductCallback);
		}
	}
	
	/// <summary>
	/// Buys whichever bundle UpdateBuyAllButton last picked.
	/// </summary>
	private void BuyAllButton()
	{
		RalvonexIAP iap = RalvonexIAP.instance;
		if (iap != null)
		{
			iap.BuyProduct(this.buyAllProducts[this.buyAllProductIndex], this.BoughtProductCallback);
		}
	}
	
	/// <summary>
	/// Used after purchases, restores and clears. The steps run in this order because the buy-all
	/// button depends on the panel's reloaded state.
	/// </summary>
	private void Reload()
	{
		for (int i = 0; i < this.productBoxes.Length; i++)
		{
			this.productBoxes[i].UpdateStatus();
		}
		
		this.productInfo.ReloadData();
		this.UpdateBuyAllButton();
	}
	
	/// <summary>
	/// Walks buyAllProducts and picks the first bundle whose group has no purchased area. It shows
	/// that bundle's store price on the button.
	/// </summary>
	private void UpdateBuyAllButton()
	{
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		
		int buyAllIndex = 0;
		bool foundUnownedIndex = false;
		
		while (!foundUnownedIndex && buyAllIndex < this.buyAllProducts.Length)
		{
			string id = this.buyAllProducts[buyAllIndex];
			ActionAreaDatabase.ProductGroup productGroup = actionAreaDB.GetProduct(id);
			
			bool fullyOwnedProductGroup = false;
			if (productGroup != null)
			{
				for (int i = 0; i < productGroup.areaIDs.Length; i++)
				{
					// The group counts as owned as soon as any one of its areas is purchased, and
					// the walk moves on to the next bundle.
					if (actionAreaDB.IsAreaPurchased(productGroup.areaIDs[i]))
					{
						fullyOwnedProductGroup = true;
						break;
					}
				}
			}
			else
			{
				// A bundle with no product group is logged and skipped as if owned.
				Debug.LogWarning("Product " + id + " is null");
				fullyOwnedProductGroup = true;
			}
			
			if (fullyOwnedProductGroup)
			{
				buyAllIndex++;
			}
			else
			{
				foundUnownedIndex = true;
				this.buyAllProductIndex = buyAllIndex;
			}
		}
		
		bool foundSomethingToBuy = false;
		if (foundUnownedIndex)
		{
			string productID = this.buyAllProducts[buyAllProductIndex];
			
			if (RalvonexIAP.instance != null)
			{
				// Without store info for the bundle nothing counts as buyable, and the price text
				// keeps its last value.
				RalvonexIAP.ProductInfo storeProduct = RalvonexIAP.instance.GetProductInfo(productID);
				if (storeProduct != null)
				{
					string price = string.Format("{0}", storeProduct.price);
					RallanorTextMesh buyAllButtonPriceRef = this.buyAllButtonPrice;
					if (buyAllButtonPriceRef != null)
					{
						buyAllButtonPriceRef.text = price;
						buyAllButtonPriceRef.RegenerateMesh();
					}
					
					foundSomethingToBuy = true;
				}
			}
		}
		
		// Extra groups never show the buy-all button, whatever the result above.
		if (IAPParentOptions.GroupIsExtra(this.productBoxes[currentProductBoxIndex].productID))
		{
			foundSomethingToBuy = false;
		}

		// The buy-all button appears only while the panel's own buy button is hidden. For example,
		// a locked product whose earlier boxes are owned shows its buy button, so buy-all stays
		// hidden.
		if (!this.productInfo.BuyProductButtonVisible && foundSomethingToBuy)
		{
			buyAllButton.Show(true, false);
		}
		else
		{
			buyAllButton.Hide(true);
		}
	}

	/// <summary>
	/// Runs for every purchase result, not just success, so the window and an open map always show
	/// the store's latest state.
	/// </summary>
	private void BoughtProductCallback(string productID, RalvonexIAP.PurchaseResult result)
	{
		this.Reload();

		MapGUIController map = MapGUIController.GetInstance();
		if (map.IsOpen)
		{
			map.ReloadVisuals(true);
		}
	}
	
	/// <summary>
	/// Clears stored transactions and resets the area database, then redraws the window from that
	/// empty state.
	/// </summary>
	private void DebugClearButton(Button.Event ev)
	{
		RalvonexIAP.ClearTransactions();
		GlobalFarmManagers.instance.actionAreaDB.Initialize();
		this.Reload();
	}
	
	private void RestorePopupButton()
	{
		if (resetProductsWindow != null)
		{
			resetProductsWindow.Show(true, false);
		}
	}
	
	/// <summary>
	/// The area database is reinitialized before Reload, so the redrawn boxes reflect the restored
	/// transactions.
	/// </summary>
	private void RestoreProductsButton()
	{
		RalvonexIAP.RestoreTransactions();
		GlobalFarmManagers.instance.actionAreaDB.Initialize();
		this.Reload();
		if (resetProductsWindow != null)
		{
			resetProductsWindow.Hide(true);
		}
	}
	
	/// <summary>
	/// Does nothing if the scene has no ExitMenu.
	/// </summary>
	private void OnStorytimeIcon(Button.Event ev)
	{
		ExitMenu exitMenu = FindObjectOfType<ExitMenu>();
		if (exitMenu == null)
		{
			return;
		}
		
		exitMenu.DisplayDialog(true);
	}
}
