/*
 * Pages through every product group in the action-area database using a fixed set of info boxes.
 * pageIndex is a product offset, not a page number, so each next or previous step moves by one
 * product. Opening and paging fill the boxes, update the range text and show or hide the arrow
 * buttons at the ends. Each info button opens the product window for the product in its box.
 */
using UnityEngine;
using Storytime;

//Visual Browser for purchasabls available to a player
public class IAPProductBrowserWindow : GUIWindow
{
	public Button previousPageButton;
	public Button nextPageButton;
	public IAPProductInfo[] infoBoxes;
	public RallanorTextMesh CurrentPageText;

	/// <summary>
	/// Index into productGroups of the product shown in the first info box.
	/// </summary>
	private int pageIndex = 0;
	
	/// <summary>
	/// Shows the range currently in view. For example, with 3 boxes, 7 products and pageIndex 5,
	/// endPage is 8, clamped to 7, giving "Displaying 6-7 / 7". The text is hidden only when the
	/// product count exactly equals the box count.
	/// </summary>
	private void UpdatePageText(int totalElementCount)
	{
		int startPage = this.pageIndex;
		int endPage = this.pageIndex + this.infoBoxes.Length;
		
		endPage = Mathf.Clamp(endPage, 0, totalElementCount);
		
		if (totalElementCount == infoBoxes.Length)
		{
			this.CurrentPageText.enabled = false;
		}
		else
		{
			this.CurrentPageText.enabled = true;
			this.CurrentPageText.text = string.Format("Displaying {0}-{1} / {2}",
													startPage + 1, endPage, totalElementCount);
			this.CurrentPageText.RegenerateMesh();
		}
	}
	
	/// <summary>
	/// The arrow visibility is worked out from the current offset. For example, at pageIndex 0 with
	/// 3 boxes and 5 products, previous is hidden and next is shown because 0+3 &lt; 5.
	/// </summary>
	public void DisplayWindow()
	{
		this.UpdatePageData();
		
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		int totalProductsCount = actionAreaDB.productGroups.Length;
		if (this.pageIndex == 0)
		{
			this.previousPageButton.Hide(true);
		}
		else
		{
			this.previousPageButton.Show(true, false);
		}
		
		if (this.pageIndex + this.infoBoxes.Length < totalProductsCount)
		{
			this.nextPageButton.Show(true, false);
		}
		else
		{
			this.nextPageButton.Hide(true);
		}

		this.Show(true, false);
	}
	
	private void UpdatePageData()
	{
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		
		 
		ActionAreaDatabase.ProductGroup[] products = actionAreaDB.productGroups;
		
		for(int i = 0; i < this.infoBoxes.Length; i++)
		{
			int boxIndex = i + this.pageIndex;
			
			if (boxIndex < products.Length)
			{
				this.infoBoxes[i].SetProduct(products[boxIndex]);
			}
			else
			{
				// Boxes past the last product are disabled rather than given a product.
				this.infoBoxes[i].enabled = false;
			}
		}
		
		this.UpdatePageText(products.Length);
	}
	
	/// <summary>
	/// After stepping back, next is shown again if products lie beyond the last box. Previous hides
	/// at offset 0.
	/// </summary>
	private void PreviousPage()
	{
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		int totalProductsCount = actionAreaDB.productGroups.Length;
		
		this.pageIndex--;
		
		this.pageIndex = this.ClampPage(this.pageIndex, totalProductsCount);
		
		if (this.pageIndex == 0)
		{
			this.previousPageButton.Hide(true);
		}
		if (this.pageIndex + this.infoBoxes.Length < totalProductsCount)
		{
			this.nextPageButton.Show(true, false);
		}
		
		this.UpdatePageData();
	}
	
	/// <summary>
	/// Steps forward one product. Next hides once the last product is in view, e.g. at offset 2
	/// with 3 boxes and 5 products.
	/// </summary>
	private void NextPage()
	{
		ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		int totalProductsCount = actionAreaDB.productGroups.Length;
		
		this.pageIndex++;
		
		this.pageIndex = this.ClampPage(this.pageIndex, totalProductsCount);
		

		if (this.pageIndex > 0)
		{
			this.previousPageButton.Show(true, false);
		}
		if (this.pageIndex + this.infoBoxes.Length >= totalProductsCount)
		{
			this.nextPageButton.Hide(true);
		}
		
		this.UpdatePageData();
	}
	
	/// <summary>
	/// Keeps the offset within 0 to the product count inclusive.
	/// </summary>
	private int ClampPage(int page, int totalElementCount)
	{
		return Mathf.Clamp(page, 0, totalElementCount);
	}
	
	private void NextPageButton(Button.Event ev)
	{
		NextPage();
	}
	
	private void PrevPageButton(Button.Event ev)
	{
		PreviousPage();
	}
	
	private void CloseButton(Button.Event ev)
	{
		Hide(true);
	}
	
	/// <summary>
	/// The first box shows products[pageIndex], so its button reads that index. The second and
	/// third buttons add 1 and 2.
	/// </summary>
	private void ProductInfoOneButton(Button.Event ev)
	{
		int page = this.pageIndex;
		
		ActionAreaDatabase.ProductGroup[] products = GlobalFarmManagers.instance.actionAreaDB.productGroups;
		
		ActionAreaDatabase.ProductGroup pro = products[page];
		
		StorytimeGUIController.instance.IAP.ProductWindow.DisplayProductWindow(pro.productID);
	}
	
	private void ProductInfoTwoButton(Button.Event ev)
	{
		int page = this.pageIndex + 1;
		
		ActionAreaDatabase.ProductGroup[] products = GlobalFarmManagers.instance.actionAreaDB.productGroups;
		
		ActionAreaDatabase.ProductGroup pro = products[page];
		
		StorytimeGUIController.instance.IAP.ProductWindow.DisplayProductWindow(pro.productID);
		
	}
	
	private void ProductInfoThreeButton(Button.Event ev)
	{
		int page = this.pageIndex + 2;
		
		ActionAreaDatabase.ProductGroup[] products = GlobalFarmManagers.instance.actionAreaDB.productGroups;
		
		ActionAreaDatabase.ProductGroup pro = products[page];
		
		StorytimeGUIController.instance.IAP.ProductWindow.DisplayProductWindow(pro.productID);
	}
}
