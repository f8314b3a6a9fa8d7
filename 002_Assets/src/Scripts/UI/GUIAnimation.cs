/*
 * Runs tweens on this object's own transform, covering position, rotation, scale and alpha. Each
 * tween is a BaseAnimation subclass. The Play methods build one and start it through AddAnimation,
 * which refuses to start it while an unfinished animation of the same category runs, unless
 * forced. The Queue methods park at most one animation per category, and Update starts it once the
 * running animation of that category finishes and is removed. Update advances every running
 * animation by Time.deltaTime. The collider values recorded in Awake let a collision-keeping scale
 * counter-scale the collider and restore it later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class GUIAnimation : MonoBehaviour
{
	#region Animation Interface
	
	/// <summary>
	/// Categories act as exclusion groups: AddAnimation and the queue both match on Category, so a
	/// move and a spin can run together but two translations cannot.
	/// </summary>
	public enum AnimationCategory
	{
		Translation = 0,
		Rotation,
		Scaling,
		Alpha
	};
	
	/// <summary>
	/// Values are grouped in tens per category; IsPlaying(AnimationTypes) matches these exact
	/// values.
	/// </summary>
	public enum AnimationTypes
	{
		LinearTranslation = 0,
		SmoothTranslation,
		ShakeTranslation,
		SpinRotation = 10,
		Scaling = 20,
		BumpScaling,
		AlphaBlend = 30,
	};
	
	/// <summary>
	/// A Play method returns an instance of this class to its caller, who can keep it to call
	/// Cancel or Finish, read IsFinished, or run WaitUntilFinished as a coroutine.
	/// </summary>
	public abstract class BaseAnimation : YieldInstruction
	{
		/// <summary>
		/// Receives the animated transform, so one handler can serve several objects.
		/// </summary>
		public delegate void CompleteAnimationCallback(Transform completedAnimationTransform);
		
		protected Transform transform;
		/// <summary>
		/// Seconds elapsed so far. Update accumulates it and clamps it to duration on completion.
		/// </summary>
		private float time;
		private float duration;
		private bool isFinished;
		private bool wasCancelled;

		public abstract AnimationCategory Category { get; }
		public abstract AnimationTypes AnimType { get; }
		
		/// <summary>
		/// Called when the animation actually starts, not at construction, so subclasses capture
		/// start values such as position or scale at that moment, including when a queued animation
		/// is started later.
		/// </summary>
		public abstract void Init();
		/// <summary>
		/// t is normalized progress in [0,1]; subclasses map it to transform changes.
		/// </summary>
		protected abstract void UpdateAnim(float t);

		protected BaseAnimation(Transform transform, float duration)
		{
			this.transform = transform;
			this.time = 0.0f;
			// The floor keeps time / duration finite. With a duration of 0 it becomes 0.0001, so
			// the initial Update(0) still applies t = 0, and the first frame with a positive dt
			// finishes the animation.
			this.duration = Mathf.Max(duration, 0.0001f);
		}

		public bool IsFinished
		{
			get { return isFinished; }	
		}
		
		public bool WasCancelled
		{
			get { return wasCancelled; }	
		}
		
		public CompleteAnimationCallback FinishedCallback { get; set; }
		
		/// <summary>
		/// Marks the animation done without calling OnFinished or the callback, so the transform
		/// stays wherever the last update left it. The manager drops it from its list on the next
		/// Update.
		/// </summary>
		public virtual void Cancel()
		{
			this.isFinished = true;
			this.wasCancelled = true;
		}

		/// <summary>
		/// Jumps to the end by feeding an oversized delta. This runs OnFinished and the callback
		/// exactly as a normal completion would, and does nothing if the animation has already
		/// finished or been cancelled.
		/// </summary>
		public void Finish()
		{
			Update(100000.0f);
		}

		public void Update(float dt)
		{
			if(!isFinished)
			{
				time += dt;
				// The test is strictly greater, so landing exactly on duration still takes the
				// else branch with t = 1 and completes on the next call.
				if(time > duration)
				{
					isFinished = true;
					time = duration;
					// The final pose is applied before the callback runs, so the callback sees the
					// end state.
					OnFinished();
					if(FinishedCallback != null)
					{
						// Exceptions from the callback are logged rather than thrown, so the
						// manager's Update loop over the other animations keeps going.
						try
						{
							FinishedCallback(transform);
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}
					}
				}
				else
				{
					float t = Mathf.Clamp01(time / duration);
					UpdateAnim(t);
				}
			}
		}
		
		protected virtual void OnFinished()
		{
			UpdateAnim(1.0f);
		}
	
		/// <summary>
		/// Polls once per frame and ends on both normal completion and Cancel, because both set
		/// isFinished.
		/// </summary>
		public IEnumerator WaitUntilFinished()
		{
			while(!isFinished)
			{
				yield return null;
			}
		}
	};
	
	#endregion
	
	private BoxCollider boxCollider;
	/// <summary>
	/// Set when a collision-keeping scale starts. The next scaling animation clears it and restores
	/// the recorded collider before it starts.
	/// </summary>
	private bool boxColliderChanged;
	private List<BaseAnimation> runningAnimations = new List<BaseAnimation>();
	/// <summary>
	/// Holds one pending animation per category. A forced queue call overwrites the entry.
	/// </summary>
	private Dictionary<AnimationCategory, BaseAnimation> queuedAnimations = new Dictionary<AnimationCategory, BaseAnimation>();
	/// <summary>
	/// A reusable buffer that lets Update collect finished animations first and remove them after
	/// the loop, so runningAnimations is not modified while it is being indexed.
	/// </summary>
	private List<BaseAnimation> removeList = new List<BaseAnimation>();
	/// <summary>
	/// Scale used to convert the recorded collider center and size into scaled values for the
	/// collision-keeping scale.
	/// </summary>
	private Vector3 awakeScale = Vector3.zero;
	private Vector3 boxColliderCenter = Vector3.zero;
	private Vector3 boxColliderSize = Vector3.zero;
	
	public bool isRunning
	{
		get { return (runningAnimations.Count > 0); }
	}

	public Vector3 AwakeBoxColliderCenter
	{
		get { return boxColliderCenter; }	
	}

	public Vector3 AwakeBoxColliderSize
	{
		get { return boxColliderSize; }	
	}

	/// <summary>
	/// Multiplies component-wise. For example, a center of (0,1,0) with an awakeScale of (2,2,1)
	/// gives (0,2,0).
	/// </summary>
	public Vector3 AwakeBoxColliderCenterScaled
	{
		get { return new Vector3(boxColliderCenter.x * awakeScale.x, boxColliderCenter.y * awakeScale.y, boxColliderCenter.z * awakeScale.z); }	
	}

	public Vector3 AwakeBoxColliderSizeScaled
	{
		get { return new Vector3(boxColliderSize.x * awakeScale.x, boxColliderSize.y * awakeScale.y, boxColliderSize.z * awakeScale.z); }	
	}

	/// <summary>
	/// Prefers the scale stored on a GUIObject, if one is attached, over the current localScale,
	/// and records the collider's center and size so they can be restored later.
	/// </summary>
	private void Awake()
	{
		GUIObject guiObject = GetComponent<GUIObject>();
		if(guiObject != null)
		{
			awakeScale = guiObject.awakeScale;
		}
		else
		{
			awakeScale = transform.localScale;
		}
		
		boxCollider = GetComponent<BoxCollider>();
		if(boxCollider != null)
		{
			boxColliderCenter = boxCollider.center;
			boxColliderSize = boxCollider.size;
		}
	}
	
	/// <summary>
	/// Running animations jump to their end pose and fire their callbacks, queued ones are
	/// cancelled, and the lists are emptied so nothing resumes when the object is re-enabled.
	/// </summary>
	private void OnDisable()
	{
		Finish();
		
		runningAnimations.Clear();
		removeList.Clear();
	}
	
	private void Update()
	{
		float dt = Time.deltaTime;
		
		// Cancelled animations stay IsFinished, so they are collected here too.
		for(int i=0; i<runningAnimations.Count; ++i)
		{
			BaseAnimation anim = runningAnimations[i];
			anim.Update(dt);
			if(anim.IsFinished)
			{
				removeList.Add(anim);
			}
		}
		
		if(removeList.Count > 0)
		{
			for(int r=0; r<removeList.Count; ++r)
			{
				BaseAnimation anim = removeList[r];
				runningAnimations.Remove(anim);
				
				BaseAnimation queuedAnim;
				// When a finished animation leaves, the queued animation of its category starts.
				// Init captures the transform as it is now, and Update(0) applies its first pose,
				// so it gets no dt this frame.
				if(queuedAnimations.TryGetValue(anim.Category, out queuedAnim))
				{
					runningAnimations.Add(queuedAnim);
					queuedAnimations.Remove(anim.Category);
					
					queuedAnim.Init();
					queuedAnim.Update(0.0f);
				}
			}
			
			removeList.Clear();
		}
	}
	
	/// <summary>
	/// Finds the first unfinished running animation of the same category. Without force it returns
	/// false and starts nothing. With force it cancels that animation, removes it and also discards
	/// any queued animation of the category. After that it starts the new one.
	/// </summary>
	private bool AddAnimation(BaseAnimation animation, bool forced)
	{
		AnimationCategory animCategory = animation.Category;
		BaseAnimation replacedAnim = null;
		
		// Search running animation list for same category animation
		for(int i=0; i<runningAnimations.Count; ++i)
		{
			BaseAnimation anim = runningAnimations[i];
			if(anim.Category == animCategory && !anim.IsFinished)
			{
				replacedAnim = anim;
				break;
			}
		}
		
		// Already running same category animation
		if(replacedAnim != null)
		{
			if(forced)
			{
				replacedAnim.Cancel();
				runningAnimations.Remove(replacedAnim);
				queuedAnimations.Remove(animCategory);
			}
			else
			{
				return false;
			}
		}
		
		// Restores the collider recorded in Awake before another scaling starts, so counter-scaled
		// collider values from an earlier collision-keeping scale do not linger.
		if(animCategory == AnimationCategory.Scaling && boxColliderChanged)
		{
			boxColliderChanged = false;
			ResetBoxCollider();
		}
		
		// Add animation to running animation list
		runningAnimations.Add(animation);
		// Init and then Update(0) apply the start pose at once, before the next frame.
		animation.Init();
		animation.Update(0.0f);
		return true;
	}
	
	/// <summary>
	/// Starts the animation immediately if its category is free. Otherwise it stores the animation
	/// as the pending one for that category. Here forced only decides whether an existing pending
	/// entry is overwritten; it never interrupts the running animation.
	/// </summary>
	private bool QueueAnimation(BaseAnimation animation, bool forced)
	{
		if(AddAnimation(animation, false))
			return true;
		
		if(!forced && queuedAnimations.ContainsKey(animation.Category))
		{
			return false;
		}
		else
		{
			queuedAnimations[animation.Category] = animation;
			return true;
		}
	}
	
	private void ResetBoxCollider()
	{
		if(boxCollider != null)
		{
			boxCollider.center = boxColliderCenter;
			boxCollider.size = boxColliderSize;
		}
	}
	
	#region Animation Run-time Control
	
	/// <summary>
	/// Cancels everything, so transforms stay mid-tween and no callbacks fire. Queued animations
	/// are cancelled as well, which sets IsFinished for anyone waiting on them.
	/// </summary>
	public void Reset()
	{
		for(int a=0; a<runningAnimations.Count; ++a)
		{
			runningAnimations[a].Cancel();
		}
		runningAnimations.Clear();
		
		BaseAnimation[] queuedAnims = new BaseAnimation[queuedAnimations.Count];
		queuedAnimations.Values.CopyTo(queuedAnims, 0);
		for(int a=0; a<queuedAnims.Length; ++a)
		{
			queuedAnims[a].Cancel();
		}
		queuedAnimations.Clear();
	}
	
	/// <summary>
	/// Same as Reset but for a single category. The local removeList hides the field, and matches
	/// are removed after the scan so the list is not changed while indexed.
	/// </summary>
	public void Reset(AnimationCategory animCategory)
	{
		List<BaseAnimation> removeList = new List<BaseAnimation>();
		
		for(int a=0; a<runningAnimations.Count; ++a)
		{
			BaseAnimation anim = runningAnimations[a];
			if(anim.Category == animCategory)
			{
				anim.Cancel();
				removeList.Add(anim);
			}
		}
		
		BaseAnimation queuedAnim;
		if(queuedAnimations.TryGetValue(animCategory, out queuedAnim))
		{
			queuedAnim.Cancel();
			queuedAnimations.Remove(animCategory);
		}
		
		for(int a=0; a<removeList.Count; ++a)
		{
			runningAnimations.Remove(removeList[a]);
		}
	}

	/// <summary>
	/// Every running animation jumps to its end pose with its callback, and queued ones are
	/// cancelled rather than started, so a finish never chains into queued work.
	/// </summary>
	public void Finish()
	{
		for(int a=0; a<runningAnimations.Count; ++a)
		{
			runningAnimations[a].Finish();
		}
		runningAnimations.Clear();
		
		foreach(KeyValuePair<AnimationCategory, BaseAnimation> pair in queuedAnimations)
		{
			pair.Value.Cancel();
		}
		queuedAnimations.Clear();
	}
	
	/// <summary>
	/// Category version of Finish. Running matches complete with callbacks, and the pending one of
	/// that category is cancelled.
	/// </summary>
	public void Finish(AnimationCategory animCategory)
	{
		List<BaseAnimation> removeList = new List<BaseAnimation>();
		
		for(int a=0; a<runningAnimations.Count; ++a)
		{
			BaseAnimation anim = runningAnimations[a];
			if(anim.Category == animCategory)
			{
				anim.Finish();
				removeList.Add(anim);
			}
		}
		
		BaseAnimation queuedAnim;
		if(queuedAnimations.TryGetValue(animCategory, out queuedAnim))
		{
			queuedAnim.Cancel();
			queuedAnimations.Remove(animCategory);
		}
		
		for(int a=0; a<removeList.Count; ++a)
		{
			runningAnimations.Remove(removeList[a]);
		}
	}
	#endregion
	
	#region Animation Play Interface
	
	/// <summary>
	/// Each Play and Queue method follows the same pattern. It returns null when the object is
	/// inactive in the hierarchy or the animation is refused. Otherwise it returns the started or
	/// queued animation, with the callback attached after the animation has already started.
	/// </summary>
	public BaseAnimation PlayLinearTranslation(Vector3 targetPos, float duration, bool local=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		LinearTranslationAnim linearAnim = new LinearTranslationAnim(transform, targetPos, local, duration);
		if(AddAnimation(linearAnim, forced))
		{
			linearAnim.FinishedCallback = callback;
			return linearAnim;
		}
		return null;
	}
	
	/// <summary>
	/// Starts now if no translation is running. Otherwise it waits in the queue until the running
	/// translation finishes.
	/// </summary>
	public BaseAnimation QueueLinearTranslation(Vector3 targetPos, float duration, bool local=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}

		LinearTranslationAnim linearAnim = new LinearTranslationAnim(transform, targetPos, local, duration);
		if(QueueAnimation(linearAnim, forced))
		{
			linearAnim.FinishedCallback = callback;
			return linearAnim;
		}
		return null;
	}
	
	/// <summary>
	/// Moves along a spline through animPath; GetAnimPath can build a four-point path for this.
	/// </summary>
	public BaseAnimation PlayTranslation(Vector3[] animPath, float duration, bool local=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}

		SmoothTranslationAnim translationAnim = new SmoothTranslationAnim(transform, animPath, local, duration);
		if(AddAnimation(translationAnim, forced))
		{
			translationAnim.FinishedCallback = callback;
			return translationAnim;
		}
		return null;
	}
	
	public BaseAnimation QueueTranslation(Vector3[] animPath, float duration, bool local=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		SmoothTranslationAnim translationAnim = new SmoothTranslationAnim(transform, animPath, local, duration);
		if(QueueAnimation(translationAnim, forced))
		{
			translationAnim.FinishedCallback = callback;
			return translationAnim;
		}
		return null;
	}
	
	/// <summary>
	/// Turns about local z by spinCount full turns, clockwise or counter-clockwise depending on
	/// reversed.
	/// </summary>
	public BaseAnimation PlaySpin(int spinCount, float duration, bool reversed=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		SpinAnim spinAnim = new SpinAnim(transform, spinCount, reversed, duration);
		if(AddAnimation(spinAnim, forced))
		{
			spinAnim.FinishedCallback = callback;
			return spinAnim;
		}
		return null;
	}

	/// <summary>
	/// Pulses the scale around the current scale. It shares the Scaling category, so it excludes
	/// other scale animations.
	/// </summary>
	public BaseAnimation PlayBump(float bumpScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		BumpAnim bumpWaveAnim = new BumpAnim(transform, bumpScale, duration);
		if(AddAnimation(bumpWaveAnim, forced))
		{
			bumpWaveAnim.FinishedCallback = callback;
			return bumpWaveAnim;
		}
		return null;
	}
	
	public BaseAnimation PlayScale(Vector3 targetScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		ScaleAnim scaleAnim = new ScaleAnim(transform, targetScale, duration);
		if(AddAnimation(scaleAnim, forced))
		{
			scaleAnim.FinishedCallback = callback;
			return scaleAnim;
		}
		return null;
	}

	/// <summary>
	/// Starts from an explicit scale instead of reading localScale when the animation begins.
	/// </summary>
	public BaseAnimation PlayScale(Vector3 startScale, Vector3 targetScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		ScaleAnim scaleAnim = new ScaleAnim(transform, startScale, targetScale, duration);
		if(AddAnimation(scaleAnim, forced))
		{
			scaleAnim.FinishedCallback = callback;
			return scaleAnim;
		}
		return null;
	}

	/// <summary>
	/// Scales the visual while the collider is counter-scaled to keep its recorded scaled size.
	/// </summary>
	public BaseAnimation PlayScaleKeepCollision(Vector3 targetScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		ScaleAnim scaleAnim = new ScaleAnim(transform, targetScale, duration, true);
		if(AddAnimation(scaleAnim, forced))
		{
			// Set after the start, so the next scaling animation resets the collider rather than
			// this one.
			this.boxColliderChanged = true;
			scaleAnim.FinishedCallback = callback;
			return scaleAnim;
		}
		return null;
	}

	public BaseAnimation QueueScale(Vector3 targetScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		ScaleAnim scaleAnim = new ScaleAnim(transform, targetScale, duration);
		if(QueueAnimation(scaleAnim, forced))
		{
			scaleAnim.FinishedCallback = callback;
			return scaleAnim;
		}
		return null;
	}
	
	public BaseAnimation QueueBump(float bumpScale, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		BumpAnim bumpWaveAnim = new BumpAnim(transform, bumpScale, duration);
		if(QueueAnimation(bumpWaveAnim, forced))
		{
			bumpWaveAnim.FinishedCallback = callback;
			return bumpWaveAnim;
		}
		return null;
	}
	
	/// <summary>
	/// Wobbles around the position held when the shake starts and returns there at the end.
	/// </summary>
	public BaseAnimation PlayShake(float intensity, float duration, bool local=false, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		ShakeAnim shakeAnim = new ShakeAnim(transform, intensity, local, duration);
		if(AddAnimation(shakeAnim, forced))
		{
			shakeAnim.FinishedCallback = callback;
			return shakeAnim;
		}
		return null;
	}
	
	/// <summary>
	/// Fades every SpriteRenderer and RallanorTextMesh under this transform from the alpha they
	/// hold at start.
	/// </summary>
	public BaseAnimation PlayAlphaBlend(float targetAlpha, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		AlphaAnim alphaAnim = new AlphaAnim(transform, targetAlpha, duration);
		if(AddAnimation(alphaAnim, forced))
		{
			alphaAnim.FinishedCallback = callback;
			return alphaAnim;
		}
		return null;
	}

	/// <summary>
	/// Uses startAlpha as given instead of reading it from the first renderer found.
	/// </summary>
	public BaseAnimation PlayAlphaBlend(float startAlpha, float targetAlpha, float duration, bool forced=false, BaseAnimation.CompleteAnimationCallback callback=null)
	{
		if(gameObject.activeInHierarchy == false)
		{
			Debug.LogError("Unable to play GUI animations on inactive game object.");
			return null;
		}
		
		AlphaAnim alphaAnim = new AlphaAnim(transform, startAlpha, targetAlpha, duration);
		if(AddAnimation(alphaAnim, forced))
		{
			alphaAnim.FinishedCallback = callback;
			return alphaAnim;
		}
		return null;
	}

	#endregion
	
	#region Animation Convenience
	
	/// <summary>
	/// Checks list membership, not IsFinished, so an animation cancelled through its handle still
	/// counts until the next Update removes it.
	/// </summary>
	public bool IsPlaying(AnimationCategory category)
	{
		for(int i=0; i<runningAnimations.Count; ++i)
		{
			BaseAnimation anim = runningAnimations[i];
			if(anim.Category == category)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool IsPlaying(AnimationTypes animType)
	{
		for(int i=0; i<runningAnimations.Count; ++i)
		{
			BaseAnimation anim = runningAnimations[i];
			if(anim.AnimType == animType)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns a unit direction per side, with diagonals as (±1, ±1, 0) and unlisted values as
	/// zero.
	/// </summary>
	public static Vector3 GetSideOffset(GUIAnimSide side)
	{
		switch(side)
		{
		case GUIAnimSide.Center:
			return Vector3.zero;
		case GUIAnimSide.Left:
			return new Vector3(-1.0f, 0.0f, 0.0f);
		case GUIAnimSide.Right:
			return new Vector3(1.0f, 0.0f, 0.0f);
		case GUIAnimSide.Top:
			return new Vector3(0.0f, 1.0f, 0.0f);
		case GUIAnimSide.Bottom:
			return new Vector3(0.0f, -1.0f, 0.0f);
		case GUIAnimSide.TopLeft:
			return new Vector3(-1.0f, 1.0f, 0.0f);
		case GUIAnimSide.TopRight:
			return new Vector3(1.0f, 1.0f, 0.0f);
		case GUIAnimSide.BottomLeft:
			return new Vector3(-1.0f, -1.0f, 0.0f);
		case GUIAnimSide.BottomRight:
			return new Vector3(1.0f, -1.0f, 0.0f);
	}
		return Vector3.zero;
	}
	
	/// <summary>
	/// The height is twice the orthographic size and the width is height times ratio. For example,
	/// orthoSize 5 and ratio 1.5 give (15, 10).
	/// </summary>
	public static Vector2 GetScreenSize()
	{
		float ratio = CameraRatioSelector.ratio;
		float size = CameraRatioSelector.orthoSize * 2.0f;
		
		return new Vector2(size * ratio, size);
	}
	
	/// <summary>
	/// Returns the point on the screen edge for a side, relative to the origin. With the example
	/// above, Left gives (-7.5, 0, 0) and TopRight gives (7.5, 5, 0).
	/// </summary>
	public static Vector3 GetSidePosition(GUIAnimSide side)
	{
		Vector2 screenHalfSize = GetScreenSize() * 0.5f;
		
		switch(side)
		{
		case GUIAnimSide.Center:
			return Vector3.zero;
		case GUIAnimSide.Left:
			return new Vector3(-screenHalfSize.x, 0.0f, 0.0f);
		case GUIAnimSide.Right:
			return new Vector3(screenHalfSize.x, 0.0f, 0.0f);
		case GUIAnimSide.Top:
			return new Vector3(0.0f, screenHalfSize.y, 0.0f);
		case GUIAnimSide.Bottom:
			return new Vector3(0.0f, -screenHalfSize.y, 0.0f);
		case GUIAnimSide.TopLeft:
			return new Vector3(-screenHalfSize.x, screenHalfSize.y, 0.0f);
		case GUIAnimSide.TopRight:
			return new Vector3(screenHalfSize.x, screenHalfSize.y, 0.0f);
		case GUIAnimSide.BottomLeft:
			return new Vector3(-screenHalfSize.x, -screenHalfSize.y, 0.0f);
		case GUIAnimSide.BottomRight:
			return new Vector3(screenHalfSize.x, -screenHalfSize.y, 0.0f);
		}
		return Vector3.zero;
	}
	
	public static Vector3[] GetAnimPath(GUIAnimSide srcSide, Vector3 dstPos)
	{
		return GUIAnimation.GetAnimPath(GUIAnimation.GetSidePosition(srcSide), dstPos);
	}
	
	public static Vector3[] GetAnimPath(Vector3 srcPos, GUIAnimSide dstSide)
	{
		return GUIAnimation.GetAnimPath(srcPos, GUIAnimation.GetSidePosition(dstSide));
	}
	
	/// <summary>
	/// Builds four points. The second sits at the mid height, 10% of the way across. The third sits
	/// at the destination height, 90% of the way across. From (-10,0) to (0,4), the path is
	/// (-10,0), (-9,2,0), (-1,4,0), (0,4). Middle points get z = 0; the smooth translation
	/// overrides z anyway.
	/// </summary>
	public static Vector3[] GetAnimPath(Vector3 srcPos, Vector3 dstPos)
	{
		Vector3[] animPath = new Vector3[4];
		animPath[0] = srcPos;
		animPath[1] = new Vector3((srcPos.x * 0.9f) + (dstPos.x * 0.1f), (srcPos.y + dstPos.y) * 0.5f, 0.0f);
		animPath[2] = new Vector3((dstPos.x * 0.9f) + (srcPos.x * 0.1f), dstPos.y, 0.0f);
		animPath[3] = dstPos;
		return animPath;
	}
	
	#endregion
	
	#region Animation Classes
	
	/// <summary>
	/// Straight-line move from the position at start to targetPos, in local or world space.
	/// </summary>
	class LinearTranslationAnim : BaseAnimation
	{
		private bool local;
		private Vector3 startPos = Vector3.zero;
		private Vector3 targetPos = Vector3.zero;
		
		public LinearTranslationAnim(Transform transform, Vector3 targetPos, bool local, float duration)
		: base(transform, duration)
		{
			this.targetPos = targetPos;
			this.local = local;
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Translation; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.LinearTranslation; }
		}
		
		public override void Init()
		{
			startPos = local ? transform.localPosition : transform.position;
			// Copies the start depth into the target so the move stays in its plane whatever z was
			// passed.
			targetPos.z = startPos.z;
		}
		
		protected override void UpdateAnim(float t)
		{
			if(local)
			{
				transform.localPosition = Vector3.Lerp(startPos, targetPos, t);
			}
			else
			{
				transform.position = Vector3.Lerp(startPos, targetPos, t);
			}
		}
	}
	
	class SmoothTranslationAnim : BaseAnimation
	{
		private Spline spline;
		private float splineLength;
		private float depth;
		private bool local;
		
		public SmoothTranslationAnim(Transform transform, Vector3[] animPath, bool local, float duration)
		: base(transform, duration)
		{
			// t times PathLength is passed to GetPosition, so progress maps to a distance along
			// the path.
			this.spline = new Spline(animPath, false);
			this.splineLength = spline.PathLength;
			this.local = local;
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Translation; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.SmoothTranslation; }
		}
		
		public override void Init()
		{
			// Keeps the depth from the start, because each spline point's z is replaced with it.
			depth = local ? transform.localPosition.z : transform.position.z;
		}
		
		protected override void UpdateAnim(float t)
		{
			Vector3 pos = spline.GetPosition(t * splineLength);
			pos.z = depth;
			if(local)
			{
				transform.localPosition = pos;
			}
			else
			{
				transform.position = pos;
			}
		}
	}
	
	class ShakeAnim : BaseAnimation
	{
		private const float BaseShakeCount = 4.0f;
		
		private Vector3 originPosition = Vector3.zero;
		private float intensity;
		private bool local;

		public ShakeAnim(Transform transform, float intensity, bool local, float duration)
		: base(transform, duration)
		{
			this.intensity = intensity;
			this.local = local;
		}

		public override AnimationCategory Category
		{
			get { return AnimationCategory.Translation; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.ShakeTranslation; }
		}

		public override void Init()
		{
			originPosition = local ? transform.localPosition : transform.position;
		}
		
		protected override void UpdateAnim(float t)
		{
			// The y offset makes four sine cycles at full intensity. The x offset uses half the
			// angle, so it makes two cycles at half intensity. At t = 1 both sines are back at
			// zero, so the shake ends at the origin.
			float angle = t * Mathf.PI * 2.0f * BaseShakeCount;
			float sin = Mathf.Sin(angle) * intensity;
			float cos = Mathf.Sin(angle * 0.5f) * intensity * 0.5f;
			Vector3 changedPos = originPosition + new Vector3(cos, sin, 0.0f);

			if(local)
			{
				transform.localPosition = changedPos;
			}
			else
			{
				transform.position = changedPos;
			}
		}
	}
	
	/// <summary>
	/// The rotation is applied on top of the local rotation captured at start.
	/// </summary>
	class SpinAnim : BaseAnimation
	{
		private Quaternion startRotation = Quaternion.identity;
		private int spinCount;
		private bool reversed;
		
		public SpinAnim(Transform transform, int spinCount, bool reversed, float duration)
		: base(transform, duration)
		{
			this.spinCount = spinCount;
			this.reversed = reversed;
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Rotation; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.SpinRotation; }
		}
		
		public override void Init()
		{
			startRotation = transform.localRotation;
		}
		
		protected override void UpdateAnim(float t)
		{
			// Whole turns end at the start orientation. The final frame sets it directly instead
			// of composing a large angle.
			if(t < 1.0f)
			{
				float angle = (360.0f * spinCount) * t;
				if(reversed)
					angle = -angle;
				transform.localRotation = startRotation * Quaternion.Euler(0.0f, 0.0f, angle);
			}
			else
			{
				transform.localRotation = startRotation;
			}
		}
	}
	
	/// <summary>
	/// The constructors differ in whether the start scale is fixed now or read from localScale when
	/// the animation begins, and in whether the collider is counter-scaled.
	/// </summary>
	class ScaleAnim : BaseAnimation
	{
		private bool startScaleSet;
		private Vector3 startScale = Vector3.zero;
		private Vector3 targetScale = Vector3.zero;
		private bool keepColliderSize;
		private BoxCollider collider;
		private Vector3 colliderCenter = Vector3.zero;
		private Vector3 colliderSize = Vector3.zero;
		
		public ScaleAnim(Transform transform, Vector3 startScale, Vector3 targetScale, float duration)
		: base(transform, duration)
		{
			startScaleSet = true;
			this.startScale = startScale;
			this.targetScale = targetScale;
			keepColliderSize = false;
		}

		public ScaleAnim(Transform transform, Vector3 startScale, Vector3 targetScale, float duration, bool keepColliderSize)
		: base(transform, duration)
		{
			startScaleSet = true;
			this.startScale = startScale;
			this.targetScale = targetScale;
			this.keepColliderSize = keepColliderSize;
		}

		public ScaleAnim(Transform transform, Vector3 targetScale, float animTime)
		: base(transform, animTime)
		{
			this.targetScale = targetScale;
			keepColliderSize = false;
		}

		/// <summary>
		/// Fetches the collider here as well, but Init looks it up again, and that lookup is the
		/// one used.
		/// </summary>
		public ScaleAnim(Transform transform, Vector3 targetScale, float animTime, bool keepColliderSize)
		: base(transform, animTime)
		{
			this.targetScale = targetScale;
			this.keepColliderSize = keepColliderSize;
			
			if(keepColliderSize)
			{
				collider = transform.GetComponent<BoxCollider>();
			}
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Scaling; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.Scaling; }
		}
		
		public override void Init()
		{
			if(!startScaleSet)
			{
				this.startScale = transform.localScale;
			}
			// The targets are the recorded collider values times awakeScale, taken from the
			// GUIAnimation on the same object.
			if(keepColliderSize)
			{
				collider = transform.GetComponent<BoxCollider>();
				if(collider != null)
				{
					GUIAnimation guiAnim = transform.GetComponent<GUIAnimation>();
					colliderCenter = guiAnim.AwakeBoxColliderCenterScaled;
					colliderSize = guiAnim.AwakeBoxColliderSizeScaled;
				}
			}
		}
		
		/// <summary>
		/// When collision is kept, the collider is restored to its recorded values before the
		/// animation is marked cancelled, so an interrupted scale does not leave it counter-scaled.
		/// </summary>
		public override void Cancel()
		{
			if(keepColliderSize && collider != null)
			{
				GUIAnimation guiAnim = transform.GetComponent<GUIAnimation>();
				guiAnim.ResetBoxCollider();
			}
			base.Cancel();
		}
		
		protected override void UpdateAnim(float t)
		{
			transform.localScale = Vector3.Lerp(startScale, targetScale, t);
			
			// Divides the targets by the current scale so that scale times collider size stays
			// fixed. With a target size of (2,2,1) at a localScale of (2,2,1), the collider size
			// becomes (1,1,1).
			if(keepColliderSize && collider != null)
			{
				Vector3 center = colliderCenter;
				center.x /= transform.localScale.x;
				center.y /= transform.localScale.y;
				center.z /= transform.localScale.z;
				collider.center = center;
				
				Vector3 size = colliderSize;
				size.x /= transform.localScale.x;
				size.y /= transform.localScale.y;
				size.z /= transform.localScale.z;
				collider.size = size;
			}
		}
	}
	
	/// <summary>
	/// The scale follows 1 + sin(2πt) * bumpScale, with bumpScale clamped to [0,1]. With 0.2 it
	/// reaches 1.2 at t = 0.25, 0.8 at t = 0.75, and 1 at the end.
	/// </summary>
	class BumpAnim : BaseAnimation
	{
		private float bumpScale;
		private Vector3 startScale = Vector3.zero;
		
		public BumpAnim(Transform transform, float bumpScale, float duration)
		: base(transform, duration)
		{
			this.bumpScale = Mathf.Clamp01(bumpScale);
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Scaling; }
		}

		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.BumpScaling; }
		}
		
		public override void Init()
		{
			startScale = transform.localScale;
		}
		
		protected override void UpdateAnim(float t)
		{
			float scale = 1.0f + (Mathf.Sin(t * Mathf.PI * 2.0f) * bumpScale);
			transform.localScale = startScale * scale;
		}
	}
	
	/// <summary>
	/// Targets are gathered from all children at start, so objects added later are not faded.
	/// </summary>
	class AlphaAnim : BaseAnimation
	{
		private bool startAlphaSet;
		private float startAlpha = 0.0f;
		private float targetAlpha = 1.0f;
		private SpriteRenderer[] renderers;
		private RallanorTextMesh[] rallanorTexts;
		
		public AlphaAnim(Transform transform, float startAlpha, float targetAlpha, float duration)
		: base(transform, duration)
		{
			this.startAlphaSet = true;
			this.startAlpha = startAlpha;
			this.targetAlpha = targetAlpha;
		}
		
		public AlphaAnim(Transform transform, float targetAlpha, float duration)
		: base(transform, duration)
		{
			this.targetAlpha = targetAlpha;
		}
		
		public override AnimationCategory Category
		{
			get { return AnimationCategory.Alpha; }
		}
		
		public override AnimationTypes AnimType
		{
			get { return AnimationTypes.AlphaBlend; }
		}
		
		public override void Init()
		{
			renderers = transform.GetComponentsInChildren<SpriteRenderer>();
			rallanorTexts = transform.GetComponentsInChildren<RallanorTextMesh>();

			// Start alpha comes from the first sprite, or else from the first text's textColor, or
			// else 0. The flag is then set so a repeated Init keeps that value.
			if(!startAlphaSet)
			{
				startAlphaSet = true;
				if(renderers.Length>0)
				{
					startAlpha = renderers[0].color.a;
				}
				else if(rallanorTexts.Length>0)
				{
					startAlpha = rallanorTexts[0].textColor.a;
				}
				else
				{
					startAlpha = 0.0f;
				}
			}
		}
		
		protected override void UpdateAnim(float t)
		{
			float alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
			for(int i=0; i<renderers.Length; ++i)
			{
				// Null checks skip renderers destroyed since Init.
				if(renderers[i] != null)
				{
					Color color = renderers[i].color;
					color.a = alpha;
					renderers[i].color = color;
				}
			}
			for(int i=0; i<rallanorTexts.Length; ++i)
			{
				if(rallanorTexts[i] != null)
				{
					// Text, outline and glow all receive the same alpha, so the fade applies to
					// each layer alike.
					Color textColor = rallanorTexts[i].textColor;
					Color outlineColor = rallanorTexts[i].outlineColor;
					Color glowColor = rallanorTexts[i].glowColor;
					textColor.a = alpha;
					outlineColor.a = alpha;
					glowColor.a = alpha;
					rallanorTexts[i].textColor = textColor;
					rallanorTexts[i].outlineColor = outlineColor;
					rallanorTexts[i].glowColor = glowColor;
				}
			}
		}
		
		/// <summary>
		/// Applies the final alpha through the base class, then releases the gathered component
		/// arrays.
		/// </summary>
		protected override void OnFinished()
		{
			base.OnFinished();
			renderers = null;
			rallanorTexts = null;
		}
	}
	
	#endregion
};
