/*
 * Shows a modal parent check that asks for a two-finger swipe in one of four directions before
 * running a caller's action. DisplayParentPrompt stores the challenge and callback, resets stroke
 * state and shows the localized instruction. LateUpdate then runs the matching evaluator each
 * frame, which calls OnSuccess to invoke the callback and hide the window. After three seconds
 * open, a short tap hides the window without the callback. The flag buttons switch the language,
 * which refreshes the instruction and which flag shows as selected.
 */
using System;
using UnityEngine;

public class ParentLockWindow : GUIWindow
{
    /// <summary>
    /// Action run once when the swipe succeeds, before the window hides.
    /// </summary>
    public delegate void SuccessfulCallback();

    /// <summary>
    /// The four swipe directions; RandomChallenge chooses among all of them.
    /// </summary>
    public enum ParentPromptChallenge
    {
        TWO_FINGERS_LEFT,
        TWO_FINGERS_RIGHT,
        TWO_FINGERS_UP,
        TWO_FINGERS_DOWN
    }

    public InternetWarningWindow internetWarningWindow;

    public RallanorTextMesh challengeText;

    /// <summary>
    /// Distance in screen pixels along the required direction that a stroke must pass to succeed.
    /// </summary>
    public float minimumDistance = 20f;

    /// <summary>
    /// Drift allowed on the other axis; reaching it cancels the stroke and blocks a new one until
    /// the number of touches changes.
    /// </summary>
    public float maximumFaultyDistance = 30f;

    /// <summary>
    /// Up is the challenge until DisplayParentPrompt sets one.
    /// </summary>
    private ParentLockWindow.ParentPromptChallenge challenge = ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_UP;

    private ParentLockWindow.SuccessfulCallback callback;

    /// <summary>
    /// Pointer position when the current two-finger stroke started; zero when no stroke is being
    /// recorded.
    /// </summary>
    private Vector3 startInput = Vector3.zero;

    private Vector3 totalInputMovement = Vector3.zero;

    /// <summary>
    /// Gates both swipe evaluation and tap dismissal; cleared on success or on tap dismissal.
    /// </summary>
    private bool promptActive;

    private bool recordingInput;

    /// <summary>
    /// Seconds since DisplayParentPrompt reset it; tap dismissal waits until it passes 3.
    /// </summary>
    private float openTime;

    /// <summary>
    /// Set when a stroke drifts too far. It clears only on a frame without exactly two touches, so
    /// the user has to lift or add a finger before retrying.
    /// </summary>
    private bool waitForReset;

    /// <summary>
    /// How long the current press has been held, compared with 0.2 seconds to tell a tap from a
    /// hold.
    /// </summary>
    private float tapTime;

    private bool tapActive;

    /// <summary>
    /// All Button children, gathered once in Awake; each buttonData holds a language that is
    /// compared with the current one.
    /// </summary>
    private Button[] flagButtons;

    public static ParentLockWindow.ParentPromptChallenge RandomChallenge()
    {
        // Enum.GetValues returns an array of the enum type, so the cast succeeds. Random.Range
        // with int bounds excludes the upper one, giving an index from 0 to 3.
        ParentLockWindow.ParentPromptChallenge[] challenges = Enum.GetValues(typeof(ParentLockWindow.ParentPromptChallenge)) as ParentLockWindow.ParentPromptChallenge[];
        return challenges[UnityEngine.Random.Range(0, challenges.Length)];
    }

    protected void Awake()
    {
        base.Awake();
        this.promptActive = this.isShown;
        // Flag buttons are collected once, so buttons added later are not updated by
        // UpdateFlagState.
        this.flagButtons = base.GetComponentsInChildren<Button>();
        this.UpdateFlagState();
    }

    private bool CheckUnibiller()
    {
        RalvonexIAP instance = RalvonexIAP.instance;
        // Passes when no RalvonexIAP instance exists or when the existing one reports Initialized.
        return instance == null || instance.Initialized();
    }

    public void DisplayParentPrompt(ParentLockWindow.ParentPromptChallenge challenge, ParentLockWindow.SuccessfulCallback onSuccessful)
    {
        // On failure only the internet warning is shown; the challenge, the callback and the
        // window state are left untouched.
        if (!this.CheckUnibiller())
        {
            this.internetWarningWindow.DisplayInternetWarning();
            return;
        }
        this.challenge = challenge;
        this.callback = onSuccessful;
        // Stroke state from an earlier opening is cleared; waitForReset and tap timing are not
        // touched here.
        this.startInput = Vector3.zero;
        this.totalInputMovement = Vector3.zero;
        this.recordingInput = false;
        string text = string.Empty;
        // Key numbers do not follow enum order: UP reads _04 and DOWN reads _03.
        // LanguageButtonPressed repeats this mapping, so both must change together.
        switch (challenge)
        {
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_LEFT:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_01", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_RIGHT:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_02", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_UP:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_04", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_DOWN:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_03", true);
                break;
        }
        this.challengeText.text = text;
        this.challengeText.RegenerateMesh();
        // Restarts the three-second wait before a tap can dismiss the window.
        this.openTime = 0f;
        this.promptActive = true;
        base.Show(true, false);
    }

    private void LateUpdate()
    {
        // Counts even while the prompt is inactive; only DisplayParentPrompt resets it.
        this.openTime += Time.deltaTime;
        if (this.promptActive)
        {
            // The evaluator's return value is ignored; success is handled inside it through
            // OnSuccess.
            switch (this.challenge)
            {
                case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_LEFT:
                    this.EvaluateTwoFingersLeft();
                    break;
                case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_RIGHT:
                    this.EvaluateTwoFingersRight();
                    break;
                case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_UP:
                    this.EvaluateTwoFingersUp();
                    break;
                case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_DOWN:
                    this.EvaluateTwoFingersDown();
                    break;
            }
            // Example: after three seconds open, a press released 0.15 seconds later hides the
            // window without the callback, while one held for 0.3 seconds only resets tapTime.
            if (this.openTime > 3f)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // tapTime starts adding up in the frame of the press itself.
                    this.tapActive = true;
                }
                if (this.tapActive)
                {
                    this.tapTime += Time.deltaTime;
                }
                if (Input.GetMouseButtonUp(0) && this.tapActive)
                {
                    this.tapActive = false;
                    if ((double)this.tapTime < 0.2)
                    {
                        this.promptActive = false;
                        Hide(true);
                    }
                    this.tapTime = 0f;
                }
            }
        }
    }

    private void OnSuccess()
    {
        // promptActive is cleared before the callback runs and Hide follows after it returns, so a
        // prompt reopened from inside the callback is hidden again.
        this.promptActive = false;
        if (this.callback != null)
        {
            this.callback();
        }
        Hide(true);
    }

    private bool Recording()
    {
        // Every listed challenge needs exactly two touches; the default of 1 applies only to a
        // value outside the enum.
        int num = 1;
        switch (this.challenge)
        {
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_LEFT:
                num = 2;
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_RIGHT:
                num = 2;
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_UP:
                num = 2;
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_DOWN:
                num = 2;
                break;
        }
        // touchCount counts touches only, so mouse input never satisfies this.
        int touchCount = Input.touchCount;
        return touchCount == num;
    }

    private bool EvaluateThreeFingersLeft()
    {
        bool flag = this.Recording();
        if (this.waitForReset && !flag)
        {
            this.waitForReset = false;
        }
        if (flag && !this.recordingInput && !this.waitForReset)
        {
            this.recordingInput = true;
            this.startInput = Input.mousePosition;
        }
        if (flag)
        {
            this.totalInputMovement = Input.mousePosition - this.startInput;
            float x = this.totalInputMovement.x;
            float y = this.totalInputMovement.y;
            bool movedFarEnough = x < -this.minimumDistance;
            bool flag2 = Mathf.Abs(y) < this.maximumFaultyDistance;
            if (!flag2)
            {
                this.waitForReset = true;
                this.startInput = Vector3.zero;
                this.totalInputMovement = Vector3.zero;
                this.recordingInput = false;
                return false;
            }
            bool flag3 = movedFarEnough && flag2 && !this.waitForReset;
            if (flag3)
            {
                this.OnSuccess();
                return true;
            }
        }
        if (this.recordingInput && !flag)
        {
            this.startInput = Vector3.zero;
            this.recordingInput = false;
        }
        return flag;
    }

    /// <summary>
    /// Swipe-down check, run each frame. While exactly two touches are down it measures pointer
    /// movement from the stroke start, and it succeeds once y falls below -minimumDistance with |x|
    /// under maximumFaultyDistance.
    /// </summary>
    private bool EvaluateTwoFingersDown()
    {
        bool flag = this.Recording();
        // Lifting or adding a finger ends the wait set by an earlier cancelled stroke.
        if (this.waitForReset && !flag)
        {
            this.waitForReset = false;
        }
        // A stroke begins on the first frame with two touches, which records the start position.
        if (flag && !this.recordingInput && !this.waitForReset)
        {
            this.recordingInput = true;
            this.startInput = Input.mousePosition;
        }
        if (flag)
        {
            this.totalInputMovement = Input.mousePosition - this.startInput;
            float x = this.totalInputMovement.x;
            float y = this.totalInputMovement.y;
            // Example with the defaults 20 and 30: moving from (100, 300) to (110, 270) gives y
            // -30 and |x| 10, which is a success; drifting x to 30 cancels instead.
            bool movedFarEnough = y < -this.minimumDistance;
            bool flag2 = Mathf.Abs(x) < this.maximumFaultyDistance;
            if (!flag2)
            {
                // Cancel: the stroke is dropped and waitForReset blocks a new one until the touch
                // count changes.
                this.waitForReset = true;
                this.startInput = Vector3.zero;
                this.totalInputMovement = Vector3.zero;
                this.recordingInput = false;
                return false;
            }
            // While waiting with the fingers still down, startInput is zero, so the movement
            // equals the absolute position; the !waitForReset term keeps that from counting as a
            // swipe.
            bool flag3 = movedFarEnough && flag2 && !this.waitForReset;
            if (flag3)
            {
                this.OnSuccess();
                return true;
            }
        }
        // The touch count changed mid-stroke without success, so the stroke is discarded and the
        // next two-touch frame starts a fresh one.
        if (this.recordingInput && !flag)
        {
            this.startInput = Vector3.zero;
            this.recordingInput = false;
        }
        // Returns whether exactly two touches are down, or true on success and false on cancel.
        return flag;
    }

    /// <summary>
    /// Same steps as EvaluateTwoFingersDown, with success when x falls below -minimumDistance and
    /// |y| stays under maximumFaultyDistance.
    /// </summary>
    private bool EvaluateTwoFingersLeft()
    {
        bool flag = this.Recording();
        if (this.waitForReset && !flag)
        {
            this.waitForReset = false;
        }
        if (flag && !this.recordingInput && !this.waitForReset)
        {
            this.recordingInput = true;
            this.startInput = Input.mousePosition;
        }
        if (flag)
        {
            this.totalInputMovement = Input.mousePosition - this.startInput;
            float x = this.totalInputMovement.x;
            float y = this.totalInputMovement.y;
            bool movedFarEnough = x < -this.minimumDistance;
            bool flag2 = Mathf.Abs(y) < this.maximumFaultyDistance;
            if (!flag2)
            {
                this.waitForReset = true;
                this.startInput = Vector3.zero;
                this.totalInputMovement = Vector3.zero;
                this.recordingInput = false;
                return false;
            }
            bool flag3 = movedFarEnough && flag2 && !this.waitForReset;
            if (flag3)
            {
                this.OnSuccess();
                return true;
            }
        }
        if (this.recordingInput && !flag)
        {
            this.startInput = Vector3.zero;
            this.recordingInput = false;
        }
        return flag;
    }

    /// <summary>
    /// Same steps as EvaluateTwoFingersDown, with success when x exceeds minimumDistance and |y|
    /// stays under maximumFaultyDistance.
    /// </summary>
    private bool EvaluateTwoFingersRight()
    {
        bool flag = this.Recording();
        if (this.waitForReset && !flag)
        {
            this.waitForReset = false;
        }
        if (flag && !this.recordingInput && !this.waitForReset)
        {
            this.recordingInput = true;
            this.startInput = Input.mousePosition;
        }
        if (flag)
        {
            this.totalInputMovement = Input.mousePosition - this.startInput;
            float x = this.totalInputMovement.x;
            float y = this.totalInputMovement.y;
            bool movedFarEnough = x > this.minimumDistance;
            bool flag2 = Mathf.Abs(y) < this.maximumFaultyDistance;
            if (!flag2)
            {
                this.waitForReset = true;
                this.startInput = Vector3.zero;
                this.totalInputMovement = Vector3.zero;
                this.recordingInput = false;
                return false;
            }
            bool flag3 = movedFarEnough && flag2 && !this.waitForReset;
            if (flag3)
            {
                this.OnSuccess();
                return true;
            }
        }
        if (this.recordingInput && !flag)
        {
            this.startInput = Vector3.zero;
            this.recordingInput = false;
        }
        return flag;
    }

    /// <summary>
    /// Same steps as EvaluateTwoFingersDown, with success when y exceeds minimumDistance and |x|
    /// stays under maximumFaultyDistance.
    /// </summary>
    private bool EvaluateTwoFingersUp()
    {
        bool flag = this.Recording();
        if (this.waitForReset && !flag)
        {
            this.waitForReset = false;
        }
        if (flag && !this.recordingInput && !this.waitForReset)
        {
            this.recordingInput = true;
            this.startInput = Input.mousePosition;
        }
        if (flag)
        {
            this.totalInputMovement = Input.mousePosition - this.startInput;
            float x = this.totalInputMovement.x;
            float y = this.totalInputMovement.y;
            bool movedFarEnough = y > this.minimumDistance;
            bool flag2 = Mathf.Abs(x) < this.maximumFaultyDistance;
            if (!flag2)
            {
                this.waitForReset = true;
                this.startInput = Vector3.zero;
                this.totalInputMovement = Vector3.zero;
                this.recordingInput = false;
                return false;
            }
            bool flag3 = movedFarEnough && flag2 && !this.waitForReset;
            if (flag3)
            {
                this.OnSuccess();
                return true;
            }
        }
        if (this.recordingInput && !flag)
        {
            this.startInput = Vector3.zero;
            this.recordingInput = false;
        }
        return flag;
    }

    /// <summary>
    /// Handles a flag button: ev.data names the language, the instruction is reloaded with the same
    /// key mapping as DisplayParentPrompt, and the flag states are refreshed.
    /// </summary>
    private void LanguageButtonPressed(Button.Event ev)
    {
        LocalizationHelper.SetLanguage(ev.data);
        string text = string.Empty;
        switch (this.challenge)
        {
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_LEFT:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_01", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_RIGHT:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_02", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_UP:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_04", true);
                break;
            case ParentLockWindow.ParentPromptChallenge.TWO_FINGERS_DOWN:
                text = Localization.LT("PARENT_LOCK_CHALLENGE_03", true);
                break;
        }
        this.challengeText.text = text;
        this.challengeText.RegenerateMesh();
        // Any press being timed is dropped, so it cannot finish as a dismissing tap.
        this.tapActive = false;
        this.tapTime = 0f;
        this.UpdateFlagState();
    }

    /// <summary>
    /// Shows the children of each flag whose buttonData matches the current language, ignoring
    /// case, and hides the children of every other flag. For example, with current language en, a
    /// button with EN shows its children and one with DE hides them.
    /// </summary>
    private void UpdateFlagState()
    {
        string currentLanguage = LocalizationHelper.CurrentLanguage;
        for (int i = 0; i < this.flagButtons.Length; i++)
        {
            if (this.flagButtons[i].buttonData.ToLower() == currentLanguage.ToLower())
            {
                for (int j = 0; j < this.flagButtons[i].transform.childCount; j++)
                {
                    Transform child = this.flagButtons[i].transform.GetChild(j);
                    child.gameObject.SetActive(true);
                }
            }
            else
            {
                for (int k = 0; k < this.flagButtons[i].transform.childCount; k++)
                {
                    Transform child2 = this.flagButtons[i].transform.GetChild(k);
                    child2.gameObject.SetActive(false);
                }
            }
        }
    }
}
