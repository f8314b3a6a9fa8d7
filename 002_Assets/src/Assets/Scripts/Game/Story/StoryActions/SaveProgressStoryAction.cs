/*
 * Marks the story of the nearest parent StoryActionArea as completed and saves progression, but
 * only if it was not already completed.
 */
using UnityEngine;

public class SaveProgressStoryAction : SimpleStoryAction {

	public override void ExecuteAction()
	{
		base.ExecuteAction ();

        StoryActionArea action = transform.GetComponentInParent<StoryActionArea>();
        if (action != null) {
            ActionAreaID areaId = action.areaID;
            if (!PlayerProgression.HasCompletedStory(areaId.storyBook, areaId.ID)) {
                PlayerProgression.SetStoryCompleted(areaId.storyBook, areaId.ID);
                PlayerProgression.SaveProgression();
            }
        }
	}

}
