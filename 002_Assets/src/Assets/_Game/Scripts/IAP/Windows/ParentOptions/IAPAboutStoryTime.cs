/*
 * Runs a tabbed about panel. Each time it is enabled it opens tab 0. Tab buttons pass their index
 * in the event data, and data that is not an integer is ignored. The open tab's button loses its
 * collider and is drawn at sorting order 4 above the others at 0. Only that tab's page is active.
 */
using UnityEngine;

public class IAPAboutStoryTime : MonoBehaviour
{
	public GUIWindow aboutWindow;
	
	public Button[] tabButtons;
	public GameObject[] tabPages;
	
	void OnEnable()
	{
		this.OpenTab(0);
	}
	
	private void OnPressedTab(Button.Event ev)
	{
		int tabIndex = 0;
		if (!int.TryParse(ev.data, out tabIndex))
		{
			return;
		}
		
		this.OpenTab(tabIndex);
	}
	
	private void OpenTab(int tabIndex)
	{
		for (int i = 0; i < this.tabButtons.Length; i++)
		{
			Collider tabCollider = this.tabButtons[i].GetComponent<Collider>();
			SpriteRenderer rend = this.tabButtons[i].GetComponent<SpriteRenderer>();
			
			// Button i pairs with page i. An index past both arrays closes every page and enables
			// every button.
			tabCollider.enabled = i != tabIndex;
			rend.sortingOrder = i == tabIndex ? 4 : 0;
		}
		
		for (int i = 0; i < this.tabPages.Length; i++)
		{
			this.tabPages[i].SetActive(i == tabIndex);
		}
	}
	
	private void OnClickCloseButton(Button.Event ev)
	{
		this.aboutWindow.Hide(true);
	}
}
