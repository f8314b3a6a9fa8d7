/*
 * Builds a story title from a text prefab under titleParent and lays out a grid of letter icons
 * under this transform; each icon is hidden until it is shown by index. The icon sprites come from
 * the GetSprite registry, and iconsPerRow, computed in Start from the screen width, must be set
 * before SetIcons lays them out. DestroyTitle removes both the title text and the icons.
 */
using UnityEngine;

public class StoryTitleController : MonoBehaviour {

    public class Letter
    {
        public Sprite letterSprite;
        public string letter;
    }

    GameObject[] iconList;

    public static StoryTitleController instance = null;

    public GameObject textPrefab; //store the text prefab
    public GUIObject titleParent;

    public GameObject iconPrefab;
    public Vector3 iconOffset;
    public float iconWidth;
    public float iconScale = 1.0f;
    private int iconsPerRow;

    void Start()
    {
        // A screen width of 1000 and an iconWidth of 120 give 8 icons per row; iconWidth must not
        // exceed the screen width, or the modulo and division in SetIcons get zero.
        iconsPerRow = Mathf.FloorToInt(GUIAnimation.GetScreenSize().x / iconWidth);
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void OnDestory()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
	
    public void SetTitle(string titleText, float fadeTime)
    {
        
        // Each call adds another text child, and earlier title text stays until DestroyTitle.
        GameObject textClone = Instantiate(textPrefab, titleParent.transform.position, titleParent.transform.rotation);
        textClone.transform.parent = titleParent.transform; // clone of the textmesh is childed to the sentence (so they move together when animated)
        textClone.transform.localScale = Vector3.one; // the text needs to be one to cascade properly
        RallanorTextMesh rallanorStartText = textClone.GetComponent<RallanorTextMesh>();
        rallanorStartText.text = titleText; // put the word into the rallanorTextMesh
        rallanorStartText.RegenerateMesh(); // force regenerate the mesh

        // fadeTime becomes the parent's animation time, so later ShowText and HideText transitions
        // use it.
        titleParent.animationTime = fadeTime;
        titleParent.Hide(false);
    }

    public void ShowText()
    {
        if(!titleParent.isShown)
        {
            titleParent.Show(true, false);
        }
    }

    public void HideText()
    {
        if(titleParent.isShown)
        {
            titleParent.Hide(true);
        }
    }

    public void SetIcons(string[] icons, float fadeTime)
    {
        iconList = new GameObject[icons.Length];

        for (int i = 0; i < icons.Length; i++)
        {
            GameObject iconClone = Instantiate(iconPrefab, transform.position, transform.localRotation);
            iconClone.transform.localScale = Vector3.one;

            SpriteRenderer spriteClone = iconClone.GetComponent<SpriteRenderer>();

            // Uses the full sprite for the icon string's first character in upper case, so "apple"
            // uses 'A'. Each string needs at least one character, and GetSprite.getSprite must be
            // registered.
            spriteClone.sprite = GetSprite.getSprite.GetFull(icons[i].ToUpper()[0]);
            EmptyGUIObject emptyGUIObject = iconClone.GetComponent<EmptyGUIObject>();

            emptyGUIObject.awakeScale = iconClone.transform.localScale * iconScale;
            emptyGUIObject.animationTime = fadeTime;

            emptyGUIObject.Hide(false);

            iconList[i] = iconClone;
        }

        for (int i = 0; i < iconList.Length; i++)
        {
            float ix = (float)(i % iconsPerRow);
            float iy = (float)(i / iconsPerRow);    // Deliberately integer division and then interpreted as a float

            // Fills each row left to right, then starts the next row above it, in iconWidth cells
            // centred at half a cell. With 8 per row, icon 10 sits at column 2, row 1, offset
            // (2.5, 1.5) × iconWidth from iconOffset.
            Vector3 newPos = iconOffset + new Vector3((ix + 0.5f) * iconWidth, (iy + 0.5f) * iconWidth, 0f);
            iconList[i].transform.parent = transform;
            iconList[i].transform.localScale = new Vector3(iconScale, iconScale, iconScale);
            iconList[i].transform.localPosition = newPos;
        }
    }

    public void ShowIcon(int index)
    {
        // index must lie within the array from the last SetIcons call.
        EmptyGUIObject emptyGUIObject = iconList[index].GetComponent<EmptyGUIObject>();

        if(!emptyGUIObject.isShown)
        {
            emptyGUIObject.Show(true, false);
        }
    }

    public void HideIcon(int index)
    {
        EmptyGUIObject emptyGUIObject = iconList[index].GetComponent<EmptyGUIObject>();
        if (emptyGUIObject.isShown)
        {
            emptyGUIObject.Hide(true);
        }
    }

    public void DestroyTitle()
    {
		// Destroy takes effect at the end of the frame, so childCount does not shrink while this
		// loop runs.
		for (int i = 0; i < titleParent.transform.childCount; i++)
		{
            Object.Destroy(titleParent.transform.GetChild(i).gameObject); // all children are destroyed
		}
		if(iconList != null)
		{
		    if(iconList.Length > 0)
		    {
			    foreach (GameObject clone in iconList)
			    {
				    Object.Destroy(clone.gameObject);
			    }
			    iconList = new GameObject[0];
		    }
		}
    }
}
