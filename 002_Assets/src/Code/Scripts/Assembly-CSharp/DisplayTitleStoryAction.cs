using UnityEngine;

/// <summary>
/// Shows a title and reveals letter icons one at a time. After titleDisplayTime it hides them and
/// waits titleFadeTime before finishing.
/// </summary>
public class DisplayTitleStoryAction : StoryAction
{ 
    // Letters used in the story to be displayed at title
    [Tooltip("Letters used in the story to be displayed at title")]
    public string[] letterIcons;

    // If the story is using letter icons (in addition to the title)
    private bool usingIcons = false;
    // The letter icon being displayed
    private int displayIcon = 0; 
    // The time the title text will be displayed for.
    [Tooltip("The time the title text will be displayed for.")]
    public float titleDisplayTime = 3f;
    // Time that has passed since the story action was executed.
    private float textDisplayTimer = 0.0f;
    // Time that has passed since a letter icon was revealed
    private float iconTimer = 0.0f;
    // If the action is running the timer to destroy the title display.
    private bool runningTimer = false;
    // The timer when exiting this story action.
    private float exitTimer = 0f;
    // The localization text ID.
    [Tooltip("The localization text ID.")]
    public string textID = string.Empty;
    // Localized title text.
    private string text = string.Empty;

    // Time to fade the title in and out.
    [Tooltip("Time it takes for the title text to fade in and out.")]
    public float titleFadeTime = 0.3f;

    // Time from when the text is shown until the letter icons start displaying
    [Tooltip("Time from when text is shown until icons appear.")]
    public float iconRevealDelay = 1f;
    // Time that the letter icons will be faded in and out for
    [Tooltip("Time it takes for a letter icon to fade in and out.")]
    public float iconFadeTime = 0.2f;
    // Time between letter icons being revealed
    [Tooltip("The time between icons being revealed.")]
    public float timeBetweenIcons = 0.2f;
   
    // Used to count up from 0 for iconRevealDelay
    private float iconRevealTimer = 0.0f;
    // The total time required to display all icons
    private float totalTimeForIcons = 0f;


    public override Color SchemeColor
    {
        get
        {
            return new Color(0.3f, 0.5f, 1f);
        }
    }

    public override void InitializeAction(bool repeated)
    {
        usingIcons = false;
        displayIcon = 0;
        textDisplayTimer = 0f;
        iconTimer = 0f;
        runningTimer = false;
        exitTimer = 0f;
        iconRevealTimer = 0f;

        if (letterIcons.Length > 0) {
            usingIcons = true;
        }

        // For example, a delay of 1, 0.2 between icons, a 0.2 fade and 5 icons give 1 + 0.4 × 5 =
        // 3. This only warns and does not shorten anything.
        totalTimeForIcons = iconRevealDelay + (timeBetweenIcons + iconFadeTime) * letterIcons.Length;
        if (totalTimeForIcons > titleDisplayTime) {
            Debug.LogWarning("The total time to reveal all icons is longer than the title is displayed for!", this);
        }
    }

    public override void ExecuteAction()
    {
        text = Localization.LT(textID, false);

        // Destroy the title if it was already on screen
        StoryTitleController.instance.DestroyTitle();

        // Set the title text and fade time
        StoryTitleController.instance.SetTitle(text, titleFadeTime);
        if (usingIcons) {
            // Create the icon array
            StoryTitleController.instance.SetIcons(letterIcons, iconFadeTime);
        }

        // The icon timer starts full, so the first icon shows as soon as the reveal delay passes.
        iconTimer = timeBetweenIcons;

        StoryTitleController.instance.ShowText();

        runningTimer = true;
    }

    private void Update()
    {
        if (ActionActive) {
            if (runningTimer) {
                // Destroy title after a specified length of time
                if (textDisplayTimer >= titleDisplayTime) {
                    runningTimer = false;

                    StoryTitleController.instance.HideText();
                    for (int i = 0; i < letterIcons.Length; i++) {
                        StoryTitleController.instance.HideIcon(i);
                    }
                } else {
                    if (usingIcons) {
                        // At most one icon is revealed per frame. All timing advances only while
                        // the title is running.
                        if (iconRevealTimer > iconRevealDelay) {
                            if (letterIcons.Length > displayIcon) {
                                // Reveal icon after a specified length of time, and increment the displayIcon
                                if (iconTimer >= timeBetweenIcons) {
                                    StoryTitleController.instance.ShowIcon(displayIcon);
                                    iconTimer = 0f;
                                    displayIcon += 1;
                                }

                                iconTimer += Time.deltaTime;
                            }
                        } else {
                            iconRevealTimer += Time.deltaTime;
                        }
                    }

                    textDisplayTimer += Time.deltaTime;
                }
            } else {
                exitTimer += Time.deltaTime;
            }
        }
    }

    public override bool IsActionDone()
    {
        // exitTimer lets the hide fade finish before the title is destroyed here, as a side effect
        // of this check.
        if (!runningTimer && exitTimer >= titleFadeTime) {
            StoryTitleController.instance.DestroyTitle();
            return true;
        }
        return false;
    }

    public override void DeinitializeAction(bool reset)
    {
        base.DeinitializeAction(reset);

        iconTimer = 0f;
        displayIcon = 0;

        // When ended early, the title and icons are hidden and destroyed at once.
        if (runningTimer) {
            StoryTitleController.instance.HideText();
            for (int i = 0; i < letterIcons.Length; i++) {
                StoryTitleController.instance.HideIcon(i);
            }

            StoryTitleController.instance.DestroyTitle();
        }
    }
}
