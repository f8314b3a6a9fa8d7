/*
 * Shows one product box's status as exactly one of the free, bought or locked icons. It tints the
 * outline and both texts with the active color unless the product is locked. An empty ID or an
 * extra group counts as free. Otherwise ownership comes from IAPParentOptions.PlayerOwnProduct.
 * Without the global managers or the area database it returns early and leaves the box as it was.
 */
using UnityEngine;

public class IAPParentProductBox : MonoBehaviour
{
	public string productID;
	
	public GameObject FreeIcon;
	public GameObject BoughtIcon;
	public GameObject LockedIcon;
	
	public Renderer outlineRenderer;
	
	public RallanorTextMesh headerText;
	public RallanorTextMesh indexText;
	
	public void UpdateStatus()
	{
		bool free = false;
		bool bought = false;
		bool locked = false;
		
		if (GlobalFarmManagers.instance == null) return;
		if (GlobalFarmManagers.instance.actionAreaDB == null) return;
		
		IAPParentOptions.ProductStatus status = IAPParentOptions.ProductStatus.FREE;
		
		
		// A box with no product ID, or an extra group, never asks the store.
		if (this.productID == null || this.productID.Length == 0 || IAPParentOptions.GroupIsExtra(productID))
		{
			//dummy product, free by definition
			status = IAPParentOptions.ProductStatus.FREE;
		}
		else
		{
			//dlcbox has a product ID, check the IAP table to verify if the player has bought it
			bool playerOwns = IAPParentOptions.PlayerOwnProduct(this.productID);
			
			status = playerOwns ? IAPParentOptions.ProductStatus.BOUGHT : IAPParentOptions.ProductStatus.LOCKED;
		}
		
		switch (status)
		{
			case IAPParentOptions.ProductStatus.BOUGHT:
				bought = true;
				break;
				
			case IAPParentOptions.ProductStatus.FREE:
				free = true;
				break;
				
			case IAPParentOptions.ProductStatus.LOCKED:
				locked = true;
				break;
		}
		
		this.FreeIcon.SetActive(free);
		this.BoughtIcon.SetActive(bought);
		this.LockedIcon.SetActive(locked);
		
		
		Color activeCol = IAPParentOptions.activeColor;
		Color inactiveCol = IAPParentOptions.inactiveColor;
		// Free and bought boxes share the active color. Only locked ones are greyed.
		Color colToUse = status != IAPParentOptions.ProductStatus.LOCKED ? activeCol : inactiveCol;
		
		if (outlineRenderer != null)
		{
			// Renderer.material gives this renderer its own material copy, so tinting one box
			// leaves other boxes sharing the material unchanged.
			outlineRenderer.material.SetColor("_Color", colToUse);
		}
		
		if (headerText != null)
		{
			headerText.textColor = colToUse;
		}
		if (indexText != null)
		{
			indexText.textColor = colToUse;
		}
		
	}
}
