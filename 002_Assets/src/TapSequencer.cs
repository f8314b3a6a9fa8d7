/*
 * Singleton that reads the mouse each frame into a shared TouchInfo and routes it to one
 * TapHandler at a time. With no current handler and the button down, handlers are tried in
 * descending tapPriority. The first active one whose CheckTaps returns true captures input and
 * alone is called each frame until it returns false with the button up. The focused collider lives
 * here and is passed by reference, so the handler sets and clears it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TapSequencer : MonoBehaviour
{
    private Collider focusedCollider;
    private TapHandler currentHandler;
    private static TapSequencer mInstance;
    public static bool exiting;
    private List<TapHandler> handlers = new List<TapHandler>();
    private List<TapHandler> toBeRemoved = new List<TapHandler>();

    public TapHandler focusedHandler { get; private set; }

    public static TouchInfo touch { get; private set; }

    public static TapSequencer instance
    {
        get
        {
            // Created on first access, so handlers registering in Awake need no sequencer placed
            // in the scene.
            if (mInstance == null)
            {
                GameObject go = new GameObject("Tap Sequencer");
                mInstance = go.AddComponent<TapSequencer>();
            }
            return mInstance;
        }
    }

    public void ChangeFocusedCollider(Collider focus)
    {
        if (focus == null || currentHandler == null || focusedCollider == null)
        {
            Debug.Log("No collider!");
            return;
        }

        // Fakes a release on the current focus so the handler sends its end event, then a fresh
        // press on the new collider. The shared touch object is replaced, and the next Update
        // overwrites it.
        touch = new TouchInfo(false, false, true, Input.mousePosition);
        currentHandler.CheckTaps(ref focusedCollider);
        focusedCollider = focus;
        touch = new TouchInfo(true, true, false, Input.mousePosition);
        currentHandler.CheckTaps(ref focusedCollider);
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        touch = new TouchInfo();
    }

    private void Update()
    {
        bool pointerOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        if (!pointerOverUI)
        {
            touch.down = Input.GetMouseButton(0);
            touch.first = Input.GetMouseButtonDown(0);
            touch.last = Input.GetMouseButtonUp(0);
        }
        else
        {
            // Over UI the press is reported as just released, so an ongoing interaction ends when
            // the pointer moves onto UI.
            touch.last = touch.down;
            touch.down = false;
            touch.first = false;
        }
        touch.position = Input.mousePosition;

        if (touch.first)
            touch.ResetTouch();

        // Removals queued by Remove are applied here, before dispatch.
        for (int i = 0; i < toBeRemoved.Count; i++)
            handlers.Remove(toBeRemoved[i]);
        toBeRemoved.Clear();

        if (currentHandler == null)
        {
            if (Input.GetMouseButton(0))
            {
                // Highest priority first; for example, a camera handler at depth 1 is asked before
                // a TapLayer at -1000.
                foreach (TapHandler handler in handlers.OrderBy(h => -h.tapPriority))
                {
                    if (handler.gameObject.activeInHierarchy && handler.CheckTaps(ref focusedCollider))
                    {
                        currentHandler = handler;
                        focusedHandler = handler;
                        break;
                    }
                }
            }
        }
        else if (currentHandler.gameObject.activeInHierarchy)
        {
            // Release needs both conditions, so a handler keeps input while the button is still
            // down even if it declines.
            if (!currentHandler.CheckTaps(ref focusedCollider) && !Input.GetMouseButton(0))
                currentHandler = null;
        }
        else if (!Input.GetMouseButton(0))
        {
            currentHandler = null;
        }
    }

    public void Add(TapHandler handler)
    {
        // Re-adding cancels a pending removal, and duplicates are ignored.
        if (toBeRemoved.Contains(handler))
            toBeRemoved.Remove(handler);
        if (!handlers.Contains(handler))
            handlers.Add(handler);
    }

    public void Remove(TapHandler handler)
    {
        toBeRemoved.Add(handler);
    }

    protected void OnApplicationQuit()
    {
        exiting = true;
    }
}
