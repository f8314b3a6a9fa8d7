/*
 * When executed, shows, resumes or hides the storytime progress bar, and completes at once through
 * SimpleStoryAction.
 */
using UnityEngine;

public class ShowStoryProgressStoryAction : SimpleStoryAction
{
    public enum ShowType
    {
        Show,
        Hide,
        Resume,
    }

    [Tooltip("If the progress should be shown or hidden.")]
    [SerializeField]
    private ShowType showType;

    [Tooltip("The maximum value for the story progress bar. Only used when showing.")]
    [SerializeField]
    private int progressMaxValue = 10;

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        if (showType == ShowType.Show)
        {
            // Reset the progress bar value and max value
            StorytimeGUIController.instance.ProgressBar.ResetValue();
            // Show starts from a cleared bar with the configured maximum. Resume leaves both the
            // value and the maximum untouched.
            StorytimeGUIController.instance.ProgressBar.SetCurrentToTarget();
            StorytimeGUIController.instance.ProgressBar.SetMaxValue(progressMaxValue);
            StorytimeGUIController.instance.ProgressBar.Show();
        }
        else if (showType == ShowType.Resume)
        {
            // Let it keep it's value, and show it!
            StorytimeGUIController.instance.ProgressBar.Show();
        }
        else
        {
            // AAAND BEGONE!
            StorytimeGUIController.instance.ProgressBar.Hide();
        }
    }
}
