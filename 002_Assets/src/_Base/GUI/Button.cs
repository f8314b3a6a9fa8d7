/*
 * A GUI button that turns touch, focus and NFC-toy input into click events. Touch and focus
 * handlers set a pressed flag and switch which state object is active. OnClick plays the
 * configured effect and sound, then raises a Button.Event that carries buttonData. While
 * actionNFCEnabled is set, the button adds its GameObject as a listener on the global
 * ActionButtonNFC when shown or enabled, and removes it when hidden or disabled.
 */
using UnityEngine;
using Toys;

[AddComponentMenu("Ralvonex GUI/Button")]
public class Button : GUIInputObject {
	public enum ButtonEffect {
		None,
		Bounce,
		Shake
	}
	
	public enum ButtonHoverEffect {
		None,
		ScaleDownAndUp,
		ScaleUpAndDown
	}
	
	public struct Event {
		public Button	button ;
		public string	data ;
		public TouchEvent	touch ;
		
		public Event(Button b, string d, TouchEvent touchEvent) {
			button = b ;
			data = d ;
			touch = touchEvent ;
		}
	} ;
	
	public ButtonEffect	clickEffect ;
	public ButtonHoverEffect	touchEffect ;
	public bool	noNormalState ;
	public GameObject	stateNormal ;
	public GameObject	stateOn ;
	public GameObject	stateInactive ;
	public AudioClip	clickSound ;
	public float	effectScale = 0.2f ;
	public string	analyticEventName = string.Empty ;
	public string	buttonData = string.Empty ;
	public float	volume = 1f ;
	public bool	pressOnFocus ;
	public bool	onlyRegisterTap = true ;
	public bool	actionNFCEnabled ;
	public ToyType	actionNFC = ToyType.DISK ;
	public bool	extendedAction ;
	public ToyType additionalNFC ;
	
	private bool	mDown ;
	private bool	mEnabled = true ;
	
	public bool	pressed { get { return mDown ; } }
	
	/// <summary>
	/// Acts only on a real change, and goes through Enable or Disable so that NFC registration and
	/// the visual state follow.
	/// </summary>
	public bool	enabled {
		get { return mEnabled ; }
		set {
			if (value ^ mEnabled) {
				if (value)	Enable() ;
				else	Disable() ;
			}
		}
	}
	
	protected void	Awake() {
		base.Awake() ;
		// The normal-state object is required unless noNormalState is set, because StateChanged
		// uses it without a null check.
		if (!noNormalState && stateNormal == null) {
			throw new System.Exception("No object to represent button's normal (enabled/unpressed) state") ;
		}
		StateChanged() ;
	}
	
	/// <summary>
	/// A press shows the On state and starts the hover effect. A release restores the state and,
	/// when onlyRegisterTap is set, clicks only for a Tap. The hover is undone here only for
	/// non-tap releases; for a tap, OnClick undoes it when no click effect is set. With
	/// onlyRegisterTap cleared, every event received while enabled calls OnClick, begin and end
	/// touches included.
	/// </summary>
	protected override void	OnPressed(TouchEvent ev) {
		if (mEnabled) {
			if (ev.beginTouch) {
				mDown = true ;
				StateChanged() ;
				PerformHoverEffect(touchEffect, true) ;
			} else if (ev.endTouch) {
				mDown = false ;
				StateChanged() ;
				if (onlyRegisterTap && ev.flag == TouchFlag.Tap) {
					OnClick(ev) ;
				}
				if (ev.flag != TouchFlag.Tap) {
					PerformHoverEffect(touchEffect, false) ;
				}
			} if (!onlyRegisterTap) {
				OnClick(ev) ;
			}
		}
	}
	
	protected override void	OnFocusGained() {
		mDown = true ;
		StateChanged() ;
		// Focus counts as a press, and with pressOnFocus it also clicks at once, with no touch
		// event.
		if (pressOnFocus) {
			OnClick(null) ;
		}
	}
	
	protected override void	OnFocusLost() {
		mDown = false ;
		StateChanged() ;
	}
	
	protected override void	OnHidden() {
		base.OnHidden() ;
		if (actionNFCEnabled) {
			GlobalFarmManagers global = GlobalFarmManagers.instance ;
			if (global != null) {
				ActionButtonNFC actionButton = global.actionButtonNFC ;
				if (actionButton != null) {
					actionButton.RemoveListener(gameObject) ;
				}
			}
		}
	}
	
	protected override void	OnShown() {
		base.OnShown() ;
		if (actionNFCEnabled) {
			GlobalFarmManagers global = GlobalFarmManagers.instance ;
			if (global != null) {
				ActionButtonNFC actionButton = global.actionButtonNFC ;
				if (actionButton != null) {
					actionButton.AddListener(gameObject, extendedAction) ;
				}
			}
		}
	}
	
	public void	Enable() {
		if (!mEnabled) {
			if (actionNFCEnabled) {
				RegisterActionButton() ;
			}
			mEnabled = true ;
			StateChanged() ;
		}
	}
	
	public void	Disable() {
		if (mEnabled) {
			if (actionNFCEnabled) {
				UnregisterActionButton() ;
			}
			mEnabled = false ;
			StateChanged() ;
		}
	}
	
	public void	RegisterActionButton() {
		GlobalFarmManagers global = GlobalFarmManagers.instance ;
		if (global != null) {
			ActionButtonNFC actionButton = global.actionButtonNFC ;
			if (actionButton != null) {
				actionButton.AddListener(gameObject, extendedAction) ;
			}
		}
	}
	
	public void	UnregisterActionButton() {
		GlobalFarmManagers global = GlobalFarmManagers.instance ;
		if (global != null) {
			ActionButtonNFC actionButton = global.actionButtonNFC ;
			if (actionButton != null) {
				actionButton.RemoveListener(gameObject) ;
			}
		}
	}
	
	private void NFCAction(Toys.ToyType type) {
		if (actionNFCEnabled) {
			// Clicks when the toy type equals actionNFC, or equals additionalNFC unless that is
			// UNKNOWN.
			if (type == actionNFC || (additionalNFC != ToyType.UNKNOWN && type == additionalNFC)) {
				SimulateClick() ;
			}
		}
	}
	
	protected override void	UpdateInput() {
		//None, just here to override parent function because of NFC
	}
	
	public void	SimulateClick() {
		OnClick(null) ;
	}
	
	void	OnClick(TouchEvent touchEvent) {
		if (mEnabled) {
			// With no click effect, the hover scale is reset to awakeScale instead, so a
			// pressed-down scale does not stay.
			if (!PerformEffect(clickEffect)) {
				PerformHoverEffect(touchEffect, false) ;
			}
			if (clickSound != null) {
				AudioSource.PlayClipAtPoint(clickSound, Vector3.zero, volume) ;
			}
			// Raised with the button's data string; ChoicesHudGUIController parses that string as
			// a choice index.
			Event ev = new Event(this, buttonData, touchEvent) ;
			RaiseEvent(ev, true) ;
			if (!string.IsNullOrEmpty(analyticEventName)) {
			}
		}
	}
	
	void	StateChanged() {
		// With noNormalState set, nothing is toggled. Otherwise every state object is switched off
		// and then one is switched on. While enabled, or when no Inactive object exists, that is
		// On if pressed and present, else Normal. When disabled with an Inactive object, it is
		// Inactive.
		if (!noNormalState) {
			stateNormal.SetActive(false) ;
			if (stateOn != null) {
				stateOn.SetActive(false) ;
			}
			if (stateInactive != null) {
				stateInactive.SetActive(false) ;
			}
			if (mEnabled || stateInactive == null) {
				if (mDown && stateOn != null) {
					stateOn.SetActive(true) ;
				} else if (!noNormalState) {
					stateNormal.SetActive(true) ;
				}
			} else {
				stateNormal.SetActive(false) ;
				if (stateOn != null) {
					stateOn.SetActive(false) ;
				}
				stateInactive.SetActive(true) ;
			}
		}
	}
	
	#region	effects
	bool	PerformEffect(ButtonEffect effect) {
		switch (effect) {
		case ButtonEffect.Bounce :
			// Starts a bump only if none is playing, and always queues a return to awakeScale over
			// 0.1 seconds.
			if (!guiAnimation.IsPlaying(GUIAnimation.AnimationTypes.BumpScaling)) {
				guiAnimation.PlayBump(0.1f, animationTime) ;
			}
			guiAnimation.QueueScale(awakeScale, 0.1f) ;
			return true ;
		case ButtonEffect.Shake :
			if (!guiAnimation.IsPlaying(GUIAnimation.AnimationTypes.ShakeTranslation)) {
				guiAnimation.PlayShake(4, animationTime) ;
			}
			return true ;
		}
		return false ;
	}
	
	bool	PerformHoverEffect(ButtonHoverEffect effect, bool hover) {
		switch (effect) {
		// With the default effectScale of 0.2, ScaleDownAndUp shrinks the button to 0.8 of
		// awakeScale while held and ScaleUpAndDown grows it to 1.2. Releasing returns it to
		// awakeScale.
		case ButtonHoverEffect.ScaleDownAndUp :
			if (hover) {
				guiAnimation.PlayScaleKeepCollision(awakeScale * (1 - effectScale), 0.1f) ;
			} else {
				guiAnimation.PlayScaleKeepCollision(awakeScale, 0.1f) ;
			}
			return true ;
		case ButtonHoverEffect.ScaleUpAndDown :
			if (hover) {
				guiAnimation.PlayScaleKeepCollision(awakeScale * (1 + effectScale), 0.1f) ;
			} else {
				guiAnimation.PlayScaleKeepCollision(awakeScale, 0.1f) ;
			}
			return true ;
		}
		return false ;
	}
	#endregion
}
