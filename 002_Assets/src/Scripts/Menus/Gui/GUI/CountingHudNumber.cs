/*
 * Briefly shows a number as a sprite and then fades it out. ShowNumber picks the sprite and raises
 * the target alpha, Update drops the target after a fixed visible time, and SmoothDamp eases the
 * material's alpha toward whichever target is current.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CountingHudNumber : MonoBehaviour
{
    #region Constant Fields

    private const float maxAlpha = 1f;
    private const float visibleTime = 0.6f;

    #endregion

    #region Fields
    public float smoothTime = 0.4f;
    private float maxSmoothSpeed = 5f;
    private float minAlpha = 0f;

    private float currentAlpha;
    private float desiredAlpha;
    private float alphaVelocity;

    private bool visible = false;
    private float timer = 0f;

    private SpriteRenderer spriteRenderer = null;
    public Sprite[] numberSprites = null;

    #endregion
    #region UnityCallbacks
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        // currentAlpha starts at 0, so the sprite is invisible until a number is shown.
        SetCurrentColor();
    }

	public void ShowNumber( int number )
    {
        // Safeguard against bad passes to the function.
        if( numberSprites != null && 
            number >= 0 && number < numberSprites.Length )
        {
            Sprite sprite = numberSprites[number];
            spriteRenderer.sprite = sprite;

            desiredAlpha = maxAlpha;

            visible = true;
            // Restarting the timer means repeated calls keep the number up for 0.6 seconds after
            // the last one.
            timer = 0f;
        }
        else
        {
            // With no sprite array, or an index outside it, the sprite is left unchanged and fades
            // out instead.
            desiredAlpha = minAlpha;
        }
    }
    #endregion
    #region PrivateMethods
    void Update()
    {
        if( visible )
        {
            timer += Time.deltaTime;

            if( timer >= visibleTime )
            {
                desiredAlpha = minAlpha;
                visible = false;
            }
        }

        // If smoothing is necessary, set the current colour
        // to the smoothed color.
        if( currentAlpha != desiredAlpha )
        {
            currentAlpha = Mathf.SmoothDamp( currentAlpha, desiredAlpha, ref alphaVelocity, smoothTime, maxSmoothSpeed, Time.deltaTime );
            SetCurrentColor();
        }
    }

    private void SetCurrentColor()
    {
        // Reading material gives this renderer its own material instance, so only this sprite's
        // alpha changes.
        Color currentColor = spriteRenderer.material.GetColor("_Color");
        spriteRenderer.material.SetColor("_Color", new Color( currentColor.r, currentColor.g, currentColor.b, currentAlpha ));
    }
    #endregion
}
