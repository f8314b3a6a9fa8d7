using UnityEngine;

/// <summary>
/// Base class for all GUI controls in the game
/// </summary>
public abstract class GUIBehaviour : MonoBehaviour
{
    private GUIAnimation _guiAnimation;

    /// <returns>GUI component animation container</returns>
    public GUIAnimation guiAnimation
    {
        get
        {
            // Resolved lazily and cached: an existing GUIAnimation on this object is reused, and
            // one is added only when none is attached.
            if(_guiAnimation == null)
            {
                _guiAnimation = GetComponent<GUIAnimation>();

                if(_guiAnimation == null)
                {
                    _guiAnimation = gameObject.AddComponent<GUIAnimation>();
                }
            }

            return _guiAnimation;
        }
    }
}
