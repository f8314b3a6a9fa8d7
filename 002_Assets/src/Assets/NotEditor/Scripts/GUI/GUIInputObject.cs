/*
 * Focus and tab-order manager for input controls. Every enabled instance joins a shared static
 * list, kept sorted so tab stops come first in tabIndex order, and a single static reference
 * tracks the current input. A touch that starts a tap, touch or drag focuses the control and
 * unfocuses the previous one. The focused control then gets UpdateInput calls from Update, except
 * on the first frame after focus. TabToNextInputObject walks the sorted list to move focus, and
 * DeactivateFocusOnAll clears focus on every listed object.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base class for all input gathering GUI components
/// </summary>
abstract public class GUIInputObject : GUIObject
{
    public bool allowTouchOnStandalone = true;
    public bool tabStop = false;
    public int tabIndex = 0;

    private static GUIInputObject currentInput = null;
    private static List<GUIInputObject> inputList = new List<GUIInputObject>();
    /// <summary>
    /// Puts tab stops before non-tab-stops and orders tab stops by ascending tabIndex; two
    /// non-tab-stops compare equal. Example: A(tab stop, index 2), B(no stop), C(tab stop, index 0)
    /// sort to C, A, B.
    /// </summary>
    private static System.Comparison<GUIInputObject> ci = delegate (GUIInputObject x, GUIInputObject y) 
        {
            if (!x.tabStop)
                return y.tabStop ? 1 : 0;
            if (!y.tabStop)
                return -1;
            return x.tabIndex.CompareTo(y.tabIndex);
        };

    /// <returns>Whether this is the current input object that receives input events</returns>
    public bool isFocused { get; private set; }

    /// <summary>
    /// Both focus methods set this when focus is gained, and the next Update clears it and returns
    /// without calling UpdateInput.
    /// </summary>
    private bool ignoreFirstUpdate;

    protected void OnEnable()
    {
        base.OnEnable();

        isFocused = false;
        inputList.Add(this);

        // The list is re-sorted only here, so later changes to tabStop or tabIndex take effect the
        // next time any input object is enabled.
        SortByTabIndex();
    }

    protected void OnDisable()
    {
        base.OnDisable();

        inputList.Remove(this);

        // Focus is dropped only when this object itself was deactivated, not when it is disabled
        // through a parent or by disabling the component.
        if(isFocused && !gameObject.activeSelf)
            SetFocus(false);
    }

    /// <summary>
    /// Separates input gathering from event receiving
    /// </summary>
    protected void Update()
    {
        //Ignore one frame to ensure that the focusing click doesn't affect input
        if (ignoreFirstUpdate)
        {
            ignoreFirstUpdate = false;
            return;
        }

        if (isFocused)
            UpdateInput();
    }

    void OnTouch(TouchEvent ev)
    {
        // The event is ignored only when TouchHelper.AllowTouch and allowTouchOnStandalone are
        // both false.
        if (!TouchHelper.AllowTouch && !allowTouchOnStandalone)
            return;

        if (isHiding || isShowing)
            return;

        if (ev.tap || ev.beginTouch || ev.beginDrag)
        {
            SetFocus(true);
        }

        // OnPressed receives every event that passes the checks above, including ones that did not
        // change focus.
        OnPressed(ev);
    }

    protected virtual void OnPressed(TouchEvent ev)
    {

    }

    /// <summary>
    /// Changes whether this is the input object that receives input from UpdateInput
    /// </summary>
    /// <param name="focused">Whether to be the current active input</param>
    public void SetFocus(bool focused)
    {
        // Unlike SetFocusInternal, gaining focus here first unfocuses the previous current input,
        // so its OnFocusLost runs before this object's OnFocusGained.
        if (isFocused == focused)
            return;

        isFocused = focused;

        if (isFocused)
        {
            if (currentInput != null)
                currentInput.SetFocusInternal(false);

            currentInput = this;
            ignoreFirstUpdate = true;
            OnFocusGained();
        }
        else
        {
            if (currentInput == this)
                currentInput = null;

            OnFocusLost();
        }
    }

    /// <summary>
    /// Same as SetFocus but without unfocusing the previous current input; TabToNextInputObject
    /// clears the old input itself before calling this with true.
    /// </summary>
    private void SetFocusInternal(bool focused)
    {
        if (isFocused == focused)
            return;

        isFocused = focused;

        if (isFocused)
        {
            currentInput = this;
            ignoreFirstUpdate = true;
            OnFocusGained();
        }
        else
        {
            if (currentInput == this)
                currentInput = null;

            OnFocusLost();
        }
    }

    protected virtual void OnFocusGained()
    {

    }

    protected virtual void OnFocusLost()
    {

    }

    protected virtual void UpdateInput()
    {

    }

    /// <summary>
    /// Sets all input objects to unfocused
    /// </summary>
    public static void DeactivateFocusOnAll()
    {
        foreach(GUIInputObject o in inputList)
        {
            o.SetFocusInternal(false);
        }
    }

    private static void SortByTabIndex()
    {
        inputList.Sort(ci);
    }

    /// <summary>
    /// Moves focus to the next entry of the sorted list, wrapping to index 0. With C, A (tab stops)
    /// then B: from A the next entry is B, which is not a tab stop, so focus wraps to C. With no
    /// current input, C is focused if it is a tab stop.
    /// </summary>
    public static void TabToNextInputObject()
    {
        if(currentInput == null)
        {
            if (inputList.Count > 0 && inputList[0].tabStop)
                inputList[0].SetFocusInternal(true);
        }
        else
        {
            int index = inputList.IndexOf(currentInput);

            // The old input is unfocused before the next one is chosen, so if it is not in the
            // list (index -1) focus is simply cleared.
            currentInput.SetFocusInternal(false);

            if (index == -1)
                return;

            int nextIndex = (index + 1) % inputList.Count;

            GUIInputObject nextInput = inputList[nextIndex];
            if (nextInput != null)
            {
                if (nextInput.tabStop)
                {
                    currentInput = nextInput;
                    currentInput.SetFocusInternal(true);
                }
                else if (nextIndex != 0 && inputList[0] != null && inputList[0].tabStop) //If index == 0 then first element couldn't have been checked for tabStop, so double-check here
                {
                    currentInput = inputList[0];
                    currentInput.SetFocusInternal(true);
                }
            }
        }
    }
}
