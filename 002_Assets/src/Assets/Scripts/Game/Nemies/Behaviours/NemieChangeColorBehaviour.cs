/*
 * Tints the nemie over time. It picks a random destination colour, optionally gives it to the
 * particle systems and plays them, and may swap in a random material. UpdateBehaviour then fades
 * the material colour from the original to the destination over changeColorTime, holds it, and
 * fades back in the last changeBackTime seconds of activeTime. Abort puts back the original
 * material.
 */
using UnityEngine;

public class NemieChangeColorBehaviour : NemieBehaviour
{
	protected override bool RequireOtherNemie {
		get {
			return false;
		}
	}

	protected override bool UsePhysics {
		get {
			return false;
		}
	}

	public Material [] changeMaterials;
	public Color [] changeColors;
	public bool changeParticleColor;
	public ParticleSystem [] particleSystems;

	public float changeColorTime = 3.0f;
	public float changeBackTime = 1.0f;
	public bool changeBackToOriginal = true;

	private SkinnedMeshRenderer meshRenderer;
	private Material originalMaterial;
	private bool changedMaterial;
	private Color originalColor = Color.white;
	private Color destinationColor = Color.white;
	private float elapsedTime;
	private float changeBackDelay;

	public override void Initialize( Nemie nemie, Nemie[] nemies )
	{
		this.Initialize( nemie, null, activeTime );
	}

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		destinationColor = changeColors.Random();

		// particle color change
		foreach ( ParticleSystem particle in particleSystems )
		{
			if ( changeParticleColor )
			{
				ParticleSystem.MainModule main =  particle.main;
				main.startColor = destinationColor;
			}
			particle.Play();
		}

		// material change
		meshRenderer = me.GetComponentInChildren< SkinnedMeshRenderer >();
		if ( meshRenderer != null )
		{
			originalMaterial = meshRenderer.material;
			// The colour is read before any material swap, so the fade starts from the old
			// material's colour even on the new material.
			originalColor = originalMaterial.color;
			if ( changeMaterials.Length > 0 )
			{
				Material changeMaterial = changeMaterials.Random();
				meshRenderer.material = changeMaterial;
				changedMaterial = true;
			}
		}

		// With activeTime 6 and changeBackTime 1, the fade back starts at 5 s.
		changeBackDelay = activeTime - changeBackTime;
		elapsedTime = 0.0f;

		base.Initialize( me, other, activeTime );
	}

	public override void Abort()
	{
		if ( changedMaterial )
		{
			meshRenderer.material = originalMaterial;
		}

		elapsedTime = 0.0f;
		changedMaterial = false;

		base.Abort();
	}

	protected override void UpdateBehaviour( float dt )
	{
		elapsedTime += dt;
		if ( meshRenderer == null )
		{
			return;
		}

		// change color
		if ( !destinationColor.Equals( originalColor ) )
		{
			if ( elapsedTime <= changeColorTime )
			{
				InterpolateColor( originalColor, destinationColor, changeColorTime, elapsedTime );
			}
			else if ( (elapsedTime < changeBackDelay) && (elapsedTime > changeColorTime) )
			{
				if ( !meshRenderer.material.color.Equals( destinationColor ) )
				{
					meshRenderer.material.color = destinationColor;
				}
			}
			else if ( (elapsedTime > changeBackDelay) && changeBackToOriginal )
			{
				// Time is measured from the start of the fade back, so that fade also runs from 0
				// to 1.
				float elapsedTimeBack = elapsedTime - changeBackDelay;
				InterpolateColor( destinationColor, originalColor, changeBackTime, elapsedTimeBack );
			}
		}
		else if ( !originalColor.Equals( Color.white ) && elapsedTime <= changeColorTime )
		{
			Color destColor = Color.white;
			destColor.a = 0.0f;
			InterpolateColor( originalColor, destColor, changeColorTime, elapsedTime );
		}
	}

	private void InterpolateColor( Color from, Color to, float changeTime, float elapsedTime )
	{
		// Clamping keeps the colour at the target once the change time has passed.
		float t = elapsedTime / changeTime;
		t = Mathf.Clamp01( t );
		Color nextColor = Color.Lerp( from, to, t );
		meshRenderer.material.color = nextColor;
	}
}
