/*
 * Puts the purchased item's name on the text mesh and shows the window. OK hides it.
 */
using UnityEngine;
using Storytime;

public class IAPPurchaseSuccessWindow : GUIWindow
{
	public RallanorTextMesh itemNameText;
	
	public void SuccessfulPurchase(string itemName)
	{
		this.itemNameText.text = itemName;
		this.itemNameText.RegenerateMesh();
		
		this.Show(true, false);
	}
	
	private void OkButton(Button.Event ev)
	{
		Hide(true);
	}
}
