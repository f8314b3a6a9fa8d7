/*
 * Drives a progress window. SetProgress sets a clamped target and the percentage label, and Update
 * eases the bar's x scale toward that target with SmoothDamp.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private GUIWindow progressWindow;

    [SerializeField]
    private GameObject progressBar;

    [SerializeField]
    private RallanorTextMesh progressText;

    private float currentProgress = 0;
    private float targetProgress = 0;
    private float progressVelocity = 0;

    [SerializeField]
    private float progressSmoothTime = 0.8f;

    /// <summary>
    /// -1 matches no real percentage, so the first SetProgress always writes the label.
    /// </summary>
    private int lastProgressInt = -1;

    void Awake()
    {
        ResetProgress();
    }

    void Update()
    {
        currentProgress = Mathf.SmoothDamp(currentProgress, targetProgress, ref progressVelocity, progressSmoothTime);
        progressBar.transform.localScale = new Vector3(currentProgress, 1, 1);
    }

    public void ResetProgress()
    {
        SetProgress(0);

        // Snaps the bar to empty instead of letting it ease down from its old value.
        currentProgress = 0;
        progressVelocity = 0;
        progressBar.transform.localScale = new Vector3(0, 1, 1);
    }

    public void SetProgress(float percentage)
    {
        percentage = Mathf.Clamp01(percentage);
        targetProgress = percentage;

        // The label is rebuilt only when the whole percentage changes; 0.456 and 0.459 both show
        // "45 %".
        int progressInt = Mathf.FloorToInt(percentage * 100);
        if(progressInt != lastProgressInt)
        {
            lastProgressInt = progressInt;
            progressText.text = string.Format("{0} %", progressInt);
            progressText.RegenerateMesh();
        }
    }

    public void SetCurrentToTarget()
    {
        currentProgress = targetProgress;
        progressVelocity = 0;
        // Calling Update here makes the scale match the target in this frame; with velocity 0 and
        // equal values, SmoothDamp keeps it there.
        Update();
    }

    public void Show()
    {
        progressWindow.SetOpen(true);
    }

    public void Hide()
    {
        progressWindow.SetOpen(false);
    }

}
