/*
 * Swaps between an inactive and an active icon object and plays the active icon's animation;
 * Deactivate does not stop that animation.
 */
using UnityEngine;

public class ProductActivateLetterIcon : MonoBehaviour
{
	[SerializeField] private GameObject inactiveIcon;
	[SerializeField] private GameObject activeIcon;
	[SerializeField] private Animation activeIconAnimation;

	public void Activate()
	{
		inactiveIcon.SetActive( false );
		activeIcon.SetActive( true );
		activeIconAnimation.Play();
	}

	public void Deactivate()
	{
		inactiveIcon.SetActive( true );
		activeIcon.SetActive( false );
	}
}
