/*
 * The detail panel for the selected product. It fills icon and name slots and two screenshots from
 * the product group. When there is no group, it uses the database's free product for the ID, or
 * else default screenshots. It shows a buy button with the store price only when the product is
 * unowned and its earlier boxes are owned. That choice is stored in BuyProductButtonVisible, which
 * the parent window reads afterwards. A page pointer eases each frame toward the x position set by
 * SetPagePointer.
 */
using UnityEngine;

public class IAPParentProductInfo : MonoBehaviour
{
	private string currentProductID;
	
	private ActionAreaDatabase.ProductGroup currentProductGroup;
	
	[System.Serializable]
	public class ProductIconText
	{
		public SpriteRenderer icon;
		public RallanorTextMesh text;
	}
	
	public ProductIconText[] iconNameSlots;
	
	public Button buyButton;
	public RallanorTextMesh buyButtonPriceText;
	
	public SpriteRenderer screenShot1;
	public SpriteRenderer screenShot2;
	
	public GameObject productPagePointer;
	
	/// <summary>
	/// Captured in Awake. Its y and z are put back every frame so the pointer moves only along x.
	/// </summary>
	private Vector3 productPagePointerLocalPosition = Vector3.zero;
	
	/// <summary>
	/// desiredPagePointer is a world-space x target. The velocity must persist between frames for
	/// SmoothDamp to ease correctly.
	/// </summary>
	private float desiredPagePointer;
	private float desiredPagePointerVelocity;
	
	/// <summary>
	/// Used only when there is no product group and the database has no free product for the ID.
	/// </summary>
	public Sprite[] defaultProductScreenshots;

	public ActionAreaDatabase.ProductGroup Current
	{
		get { return this.currentProductGroup; }
	}
	
	void Awake()
	{
		this.productPagePointerLocalPosition = this.productPagePointer.transform.localPosition;
	}
	
	void OnEnabled()
	{
		this.productPagePointer.transform.localPosition = this.productPagePointerLocalPosition;
	}
	
	/// <summary>
	/// The group may be null for free or placeholder boxes. In that case the stored ID is used to
	/// look up a free product instead.
	/// </summary>
	public void DisplayInfo(ActionAreaDatabase.ProductGroup product, string productID)
	{
		this.currentProductGroup = product;
		this.currentProductID = productID;
		this.ReloadData();
	}
	
	public void SetPagePointer(float x)
	{
		this.desiredPagePointer = x;
	}
	
	public void ReloadData()
	{
		bool showBuyProductButton = false;
		string sendPrice = string.Empty;
		if (this.currentProductGroup != null)
		{
			// Slots beyond the group's icons are hidden. For example, 4 slots and 2 icons fill
			// slots 0 and 1 and hide slots 2 and 3.
			for(int i = 0; i < this.iconNameSlots.Length; i++)
			{
				if (i < this.currentProductGroup.productIcons.Length)
				{
					this.iconNameSlots[i].icon.sprite = this.currentProductGroup.productIcons[i].icon;
					this.iconNameSlots[i].text.text = Localization.LT(this.currentProductGroup.productIcons[i].name);
					
					this.iconNameSlots[i].text.textColor = this.currentProductGroup.productIcons[i].color;
					
					this.iconNameSlots[i].icon.enabled = true;
					this.iconNameSlots[i].text.enabled = true;
				}
				else
				{
					this.iconNameSlots[i].icon.enabled = false;
					this.iconNameSlots[i].text.enabled = false;
				}
			}
			
			// Screenshots change only when the group has at least two. Otherwise the previous
			// sprites stay.
			if (this.currentProductGroup.productScreenshots.Length > 1)
			{
				this.screenShot1.sprite = this.currentProductGroup.productScreenshots[0];
				this.screenShot2.sprite = this.currentProductGroup.productScreenshots[1];
			}
		}
		else
		{
			ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			ActionAreaDatabase.ProductGroup freePro = actionAreaDB.GetFreeProduct(this.currentProductID);
			
			if (freePro != null)
			{
				for(int i = 0; i < this.iconNameSlots.Length; i++)
				{
					if (i < freePro.productIcons.Length)
					{
						this.iconNameSlots[i].icon.sprite = freePro.productIcons[i].icon;
						this.iconNameSlots[i].text.text = Localization.LT(freePro.productIcons[i].name);
						
						this.iconNameSlots[i].text.textColor = freePro.productIcons[i].color;
						
						this.iconNameSlots[i].icon.enabled = true;
						this.iconNameSlots[i].text.enabled = true;
					}
					else
					{
						this.iconNameSlots[i].icon.enabled = false;
						this.iconNameSlots[i].text.enabled = false;
					}
				}
				
				if (freePro.productScreenshots.Length > 1)
				{
					this.screenShot1.sprite = freePro.productScreenshots[0];
					this.screenShot2.sprite = freePro.productScreenshots[1];
				}
			}
			else if (this.defaultProductScreenshots.Length > 1)
			{
				this.screenShot1.sprite = this.defaultProductScreenshots[0];
				this.screenShot2.sprite = this.defaultProductScreenshots[1];
			}
		}

		// The price stays empty and the buy button stays hidden when there is no IAP instance, no
		// product group or no store info.
		RalvonexIAP iap = RalvonexIAP.instance;
		
		if (iap != null)
		{
			if (this.currentProductGroup != null)
			{
				bool playerOwnsProduct = IAPParentOptions.PlayerOwnProduct (this.currentProductGroup.productID);
				
				RalvonexIAP.ProductInfo product = iap.GetProductInfo(this.currentProductGroup.productID);
				if (product != null)
				{
					bool playerCanBuyProduct = false;
					// Purchase order is checked only for unowned products.
					if (!playerOwnsProduct)
					{
						playerCanBuyProduct = IAPParentOptions.PlayerCanBuyProduct(this.currentProductGroup.productID);
					}
					
					showBuyProductButton = !playerOwnsProduct && (playerCanBuyProduct);

					string price = product.price;
					sendPrice = string.Format("{0}", price);
				}
			}
		}
		
		RallanorTextMesh buyButtonPriceTextRef = this.buyButtonPriceText;
		if (buyButtonPriceTextRef != null)
		{
			buyButtonPriceTextRef.text = sendPrice;
			buyButtonPriceTextRef.RegenerateMesh();
		}
		
		if (showBuyProductButton)
		{
			this.buyButton.Show(true, false);
		}
		else
		{
			this.buyButton.Hide(true);
		}
		
		// Only visible name texts are rebuilt. Hidden slots are skipped.
		for(int i = 0; i < this.iconNameSlots.Length; i++)
		{
			if (this.iconNameSlots[i].text.enabled)
			{
				this.iconNameSlots[i].text.RegenerateMesh();
			}
		}
		// Set last so that UpdateBuyAllButton, called after this method, sees the current value.
		this.BuyProductButtonVisible = showBuyProductButton;
	}
	
	void Update()
	{
		float magDelta = Mathf.Abs(this.productPagePointer.transform.position.x - this.desiredPagePointer);
		// Once the pointer is within 0.0001 of the target it stops being moved. SmoothDamp eases
		// with a 0.05 second smooth time, capped at 1500 units per second.
		if (magDelta > 0.0001f)
		{
			float projectedX = Mathf.SmoothDamp(	this.productPagePointer.transform.position.x,
													this.desiredPagePointer,
													ref this.desiredPagePointerVelocity,
													0.05f,
													1500,
													Time.deltaTime	);
			
			Vector3 eventualPos = this.productPagePointer.transform.position;
			eventualPos.x = projectedX;
			this.productPagePointer.transform.position = eventualPos;
			
			// The move happens in world x, then local y and z are restored to their Awake values
			// so the pointer keeps its vertical place within its parent.
			Vector3 localEventual = this.productPagePointer.transform.localPosition;
			localEventual.y = this.productPagePointerLocalPosition.y;
			localEventual.z = this.productPagePointerLocalPosition.z;
			this.productPagePointer.transform.localPosition = localEventual;
		}
	}

	public bool BuyProductButtonVisible
	{
		get
		{
			return this.buyProductButtonVisible;
		}
		// Within the shown code only ReloadData sets this.
		internal set
		{
			buyProductButtonVisible = value;
		}
	}

	private bool buyProductButtonVisible;
}
