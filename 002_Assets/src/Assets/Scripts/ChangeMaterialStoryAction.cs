using UnityEngine;

/// <summary>
/// This allows you to change the object's material in a story mode.
/// </summary>
public class ChangeMaterialStoryAction : SimpleStoryAction
{
	public GameObject actor; // If you don't want to hook up the renderer, you can just pass in a game object and again, good for anything with a single renderer.
	public Renderer renderer; // the renderer we'll use to change materials
	public Material[] newMaterials; // We're gonna pass in the array of materials that will be put onto that renderer's material array.
	public bool isShared = true; // this will default to shared materials, so if it's not set to that in the story action it will still work!
	
	public override void ExecuteAction(){
		base.ExecuteAction();
		
		// The looked-up renderer is stored in the field, so later executions reuse it and skip the
		// actor lookup.
		if(renderer == null && actor != null){ // in case we forget and just set the actor
			renderer = actor.GetComponentInChildren<Renderer>();
		}

		// With no renderer and no actor, or an actor with no renderer anywhere below it, nothing
		// changes.
		if(renderer != null){
			if(isShared){ // if the materials are shared we want to change each individual material in the array
				renderer.sharedMaterials = newMaterials;
			}
			else{ 
				renderer.materials = newMaterials;
			}
		}
	}
}
