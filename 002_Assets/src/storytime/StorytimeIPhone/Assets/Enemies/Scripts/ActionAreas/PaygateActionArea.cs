/*
 * Gates story progress behind an in-app purchase. On entry the area checks the product and either
 * opens the store or moves on. While the player is inside, Update keeps polling the purchase.
 * Leaving forward cancels the exit until the product is owned. The playerInArea flag is set on
 * entry and cleared on exit or forced leave, and it lets Update call EnterNextArea once a purchase
 * lands.
 */
using UnityEngine;
using System.Collections; 
using Storytime;

/// <summary>
/// An in-app purchase store gate.
/// </summary>
public class PaygateActionArea : PlayerActionArea
{
	public string productID;
	private bool playerOwnProduct = false;
	private bool playerInArea = false;

	/// <summary>
	/// If the product has already been purchased.
	/// </summary>
	public bool IsPurchased
	{
		get { return GlobalFarmManagers.instance.actionAreaDB.IsProductPurchased(productID); }
	}

	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		playerInArea = true;
		var actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		playerOwnProduct = actionAreaDB.IsProductPurchased(productID);

		if (!playerOwnProduct)
		{
			Debug.Log("Paygate for: " + productID);            
            var storytimeGUIController = StorytimeGUIController.instance;
            storytimeGUIController.IAP.BuyProduct(productID);
		}
		else
		{
			EnterNextArea();
		}

	}

	void ParentalLockComplete()
	{
		StorytimeGUIController.instance.Parents.parentOptions.DisplayWindow(string.Empty);
	}

	protected override IEnumerator OnExitArea(bool toNext)
	{
		if (toNext)
		{
			var actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			playerOwnProduct = actionAreaDB.IsProductPurchased(productID);

			if (!playerOwnProduct)
			{
				Debug.Log("Paygate for: " + productID);
                var storytimeGUIController = StorytimeGUIController.instance;
                storytimeGUIController.IAP.BuyProduct(productID);

				// Raises the base cancel flag, so the calling routine stops right after this exit
				// and the player stays in the gate while the store is shown.
				CancelLeaveArea();
				yield break;
			}
		}

		playerInArea = false;
		yield break;
	}	    

    void Update()
    {
        if (playerInArea)
        {
			var actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			bool isUnlocked = actionAreaDB.IsProductPurchased(productID);
            if (isUnlocked)
            {
                // Exiting forward with the product owned clears playerInArea, which stops this
                // polling from starting the move again.
                EnterNextArea();
            }
		}
    }

	protected override void OnForceLeaveArea (bool toNext, bool reset)
	{
		playerInArea = false;
		base.OnForceLeaveArea (toNext, reset);
	}

}
