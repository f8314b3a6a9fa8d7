/*
 * Turns GUIObject into a window with open and close sounds, optional close on tap, and a static
 * stack of open windows. Showing and hiding go through SetOpen, which plays the sound and calls
 * the GUIObject versions. When an animation finishes, OnShown pushes the window onto the stack if
 * it is stackable and OnHidden removes it, and each raises an Event to the receivers. Static
 * helpers let other code close the top window or all windows, query the top, and count open ones.
 * Show and Hide here hide rather than override the base methods, so calls through a GUIObject
 * reference skip the sounds.
 */
using UnityEngine;

/// <summary>
/// A GUI object which works as a window with open/close functionality
/// </summary>
public class GUIWindow : GUIObject
{
    public bool closeOnTouch = false;
    public AudioClip openingSound;
    public AudioClip closingSound;

    [SerializeField]
    private bool stackableWindow = true;

    [SerializeField]
    private bool backCloseWindow = true;


    /// <summary>
    /// Top node of a singly linked stack; each node points to the window that was opened before it.
    /// </summary>
    private static GUIWindowStack OpenWindowsStackTop = null;

    public static void CloseAllWindows()
    {
        while (OpenWindowsStackTop != null)
        {
            // Each window is hidden with animation and its node is popped at once, so the later
            // removal in OnHidden finds nothing.
            if (OpenWindowsStackTop.window != null)
                OpenWindowsStackTop.window.Hide(true);

            OpenWindowsStackTop = OpenWindowsStackTop.previous;
        }
    }

    public static void CloseTopWindow()
    {
        if (OpenWindowsStackTop != null)
        {
            // If Hide finishes immediately, OnHidden has already removed this node and moved the
            // top, so the reference check avoids popping a second window.
            GUIWindowStack UsedWindow = OpenWindowsStackTop;
            if (OpenWindowsStackTop.window != null)
                OpenWindowsStackTop.window.Hide(true);

            if (object.ReferenceEquals(OpenWindowsStackTop, UsedWindow))
                OpenWindowsStackTop = OpenWindowsStackTop.previous;
        }
    }

    /// <summary>
    /// Returns the top window's backCloseWindow flag, or false when the stack is empty or the top
    /// window has been destroyed.
    /// </summary>
    public static bool TopWindowClosedByBack()
    {
        bool result = false;

        if (OpenWindowsStackTop != null && OpenWindowsStackTop.window != null)
            result = OpenWindowsStackTop.window.backCloseWindow;

        return result;
    }

    public static bool IsWindowTop(GUIWindow window)
    {
        if (OpenWindowsStackTop != null)
            return window == OpenWindowsStackTop.window;

        return false;
    }


    /// <summary>
    /// Unlinks the first node from the top that holds this window; if no node does, the stack is
    /// unchanged.
    /// </summary>
    public static void RemoveWindowFromStack(GUIWindow window)
    {
        GUIWindowStack previousWindow = null;
        for (GUIWindowStack windowStack = OpenWindowsStackTop; windowStack != null; windowStack = windowStack.previous)
        {
            if (windowStack.window == window)
            {
                if (previousWindow != null)
                {
                    previousWindow.previous = windowStack.previous;
                }
                else
                {
                    OpenWindowsStackTop = windowStack.previous;
                }
                return;
            }

            previousWindow = windowStack;
        }
    }

    /// <summary>
    /// No duplicate check is made before pushing.
    /// </summary>
    public static void AddWindowToStack(GUIWindow window)
    {
        GUIWindowStack windowStack = new GUIWindowStack();
        windowStack.window = window;
        windowStack.previous = OpenWindowsStackTop;
        OpenWindowsStackTop = windowStack;
    }

    public static int OpenWindowCount()
    {
        int num = 0;
        for (GUIWindowStack windowStack = OpenWindowsStackTop; windowStack != null; windowStack = windowStack.previous)
        {
            // Counts only nodes whose window still exists and is open, skipping nodes of destroyed
            // or hidden windows.
            if (windowStack.window != null && windowStack.window.isOpen)
                ++num;
        }
        return num;
    }

    public class Event
    {
        public GUIWindow window;
        public EventPhase phase;

        public Event(GUIWindow window, EventPhase phase)
        {
            this.window = window;
            this.phase = phase;
        }
    }

    public enum EventPhase
    {
        OpenedWindow,
        ClosedWindow
    }

    private class GUIWindowStack
    {
        public GUIWindowStack previous;
        public GUIWindow window;
    }


    /// <returns>Whether this window is currently opened and the animations are completed</returns>
    public bool isOpen
    {
        get
        {
            return gameObject.activeSelf && !isHiding;
        }
    }

    /// <returns>Whether this window is currently visible. This is generally true whenever the window is animating</returns>
    public bool isVisible
    {
        get
        {
            return gameObject.activeInHierarchy;
        }
    }

    void OnTouch(TouchEvent ev)
    {
        if (isHiding || isShowing)
            return;

        if(ev.tap && closeOnTouch)
        {
            SetOpen(false);
        }
    }

    /// <summary>
    /// Sets the window open
    /// </summary>
    /// <param name="showAnimations">Whether to show the animations</param>
    public void Show(bool showAnimations = true, bool forced = false)
    {
        SetOpen(true, showAnimations);
    }

    /// <summary>
    /// Sets the window closed
    /// </summary>
    /// <param name="showAnimations">Whether to show the animations</param>
    public void Hide(bool showAnimations = true)
    {
        SetOpen(false, showAnimations);
    }

    /// <summary>
    /// Opens or closes the window, and plays associated sounds
    /// </summary>
    /// <param name="open">Whether to open or close the window</param>
    /// <param name="showAnimations">Whether to show the animations</param>
    public void SetOpen(bool open, bool showAnimations = true)
    {
        // isOpen is true during a show animation, so opening a window that is still animating in
        // does nothing, while closing it reverses the show.
        if (open == isOpen)
            return;

        if(open)
        {
            if (openingSound != null)
                GlobalCustomSound.Play2DClip(openingSound, Vector3.zero, 1, "global");

            // forced bypasses GUIObject.Show's isShown check; the isOpen guard above already
            // covers the same condition.
            base.Show(showAnimations, true);
        }
        else
        {
            if (closingSound != null)
                GlobalCustomSound.Play2DClip(closingSound, Vector3.zero, 1, "global");

            base.Hide(showAnimations);
        }
    }

    protected override void OnShown()
    {
        // The window is pushed only after its show animation finishes, so IsWindowTop and
        // CloseTopWindow do not see a window that is still animating in.
        if (stackableWindow)
            AddWindowToStack(this);

        RaiseEvent(new Event(this, EventPhase.OpenedWindow), false);
    }

    protected override void OnHidden()
    {
        // The event is raised before the removal, so receivers still see this window on the stack.
        RaiseEvent(new Event(this, EventPhase.ClosedWindow), false);

        if (stackableWindow)
            RemoveWindowFromStack(this);
    }
}
