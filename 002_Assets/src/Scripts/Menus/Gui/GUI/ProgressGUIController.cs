/*
 * Shows progress as a bar whose x scale eases toward currentValue divided by maxValue, clamped to
 * 0..1. The setters only move the target. Update smooths the bar toward it each frame, and
 * SetCurrentToTarget snaps it there.
 */
using UnityEngine;

public class ProgressGUIController : MonoBehaviour {

    [SerializeField]
    private GUIWindow window;

    [SerializeField]
    private ProgressBarSteps progressBarSteps;

    [SerializeField]
    private Transform progressBar;

    private int currentValue;
    /// <summary>
    /// Starts at 1 so the division has a non-zero divisor before SetMaxValue is called.
    /// </summary>
    private int maxValue = 1;

    private float currentPercentage;
    private float targetPercentage;
    private float percentageVel;

    [SerializeField]
    private float progressSmoothTime = 1.0f;

    private void Awake() {
        SetCurrentToTarget();
    }

    public void Show() {
        window.SetOpen( true, true );
    }

    public void Hide() {
        window.SetOpen( false, true );
    }

    public void ResetValue() {
        SetCurrentValue(0);
    }

    public void IncreaseValue() {
        if( currentValue < maxValue ) {
            int newValue = currentValue + 1;
            SetCurrentValue( newValue );
        }
    }

    public void SetCurrentValue(int currentValue) {
        this.currentValue = currentValue;
        // For example, 3 of 4 gives 0.75, and values above maxValue clamp to a full bar.
        float rawPercent = currentValue / (float)maxValue;
        targetPercentage = Mathf.Clamp01(rawPercent);
    }

    public void SetMaxValue(int maxValue) {
        // The target is not recomputed here, so the bar keeps its old fraction until the next
        // SetCurrentValue.
        this.maxValue = maxValue;
        progressBarSteps.GenerateSteps(maxValue);
    }

    public void SetCurrentToTarget () {
        currentPercentage = targetPercentage;
        progressBar.localScale = new Vector3(currentPercentage, 1f, 1f);
    }

    private void Update () {
        currentPercentage = Mathf.SmoothDamp( currentPercentage, targetPercentage, ref percentageVel, progressSmoothTime );
        progressBar.localScale = new Vector3( currentPercentage, 1f, 1f);
    }
}
