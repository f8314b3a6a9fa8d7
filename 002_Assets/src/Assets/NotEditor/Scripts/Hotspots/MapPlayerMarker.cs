/*
 * Map marker button that shows the current character's sprite and moves to a given position. While
 * it is enabled, InvokeRepeating bounces its arrow every two seconds, and disabling cancels that.
 */
using UnityEngine;

public class MapPlayerMarker : Button
{
	public GUIAnimation arrowAnim;

    public CharacterMarker[] characterSprites;

    [System.Serializable]
    public class CharacterMarker
    {
        public string id;
        public Sprite sprite;
    }

	/// <summary>
	/// The arrow's rest local position, captured in Start; each bump rises 20 units above it and
	/// comes back.
	/// </summary>
	Vector3 arrowStartPosition = Vector3.zero;

	protected void Start()
	{
		if (arrowAnim != null)
			arrowStartPosition = arrowAnim.transform.localPosition;
	}

    protected void OnEnable()
    {
        base.OnEnable();
        InvokeRepeating("BumpArrow", 0.1f, 2);
    }

    protected void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
    }

    void BumpArrow()
	{
		if (arrowAnim != null && arrowAnim.gameObject.activeInHierarchy)
		{
			Vector3 currentPos = arrowAnim.transform.localPosition;
			Vector3 endPos = arrowStartPosition + new Vector3(0, 20,0);
			
			// Five-point path: from the current position to 70% of the way up, then the peak, then
			// 30% above rest, then rest. Starting from the current position matters because a 2.1
			// s bump can still be running when the 2 s repeat fires.
			Vector3[] animPos = new Vector3[5];
			animPos[0] = currentPos;
			animPos[1] = Vector3.Lerp(currentPos, endPos, 0.7f);
			animPos[2] = endPos;
			animPos[3] = Vector3.Lerp(arrowStartPosition, endPos, 0.3f);
			animPos[4] = arrowStartPosition;
			
			arrowAnim.PlayTranslation(animPos, 2.1f, true, true, null);
		}
	}

    private Sprite GetIcon(string id)
    {
        // Returns the first sprite whose id matches, or null if none does.
        for(int i = 0; i < characterSprites.Length; ++i)
        {
            if (characterSprites[i].id == id)
                return characterSprites[i].sprite;
        }
        return null;
    }

    public void SetCurrentCharacter(string character)
    {
        var sprite = gameObject.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            var icon = GetIcon(character);
            // An unknown id sets the sprite to null, which leaves the renderer blank.
            sprite.sprite = icon;
        }
    }

    public void SetCurrentLocation(Vector3 position)
    {
        transform.position = position;
    }
}
