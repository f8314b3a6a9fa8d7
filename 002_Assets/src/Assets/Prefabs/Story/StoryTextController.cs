using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a sentence from one text-mesh clone per word. The words are laid out left to right and
/// centred under sentenceParent.
/// </summary>
public class StoryTextController : MonoBehaviour {

    public static StoryTextController instance = null;

    public GameObject textPrefab; //store the text prefab
    public GUIObject sentenceParent;
    public float noWordPromptYoffset;

    private bool wordPromptMoveDown = false;
    private bool wordPromptMoveUp = false;

    // Store the sentence seperation parameters
    public string   blacklistCharacters = "%!@#$%^&*()?/>.<,:;\\|}]{[_~`+=-\""; //the characters we dont want to display
    public string[] separators; // split the sentence into their words

    // Store our sentence words and mesh clones
    private string[] words;
    private GameObject[] textMeshClones;
    private TextMeshModifier[] textMeshModifiers;
	private float totalWordsWidth;

    private List<GameObject> textMeshSpecCharClones = new List<GameObject>();

    // Sentence parameters
    public float wordSeparation; // the amount of space separating the words

    private bool textReady = false;

    public float wordColorationTime = 0.1f;
    public bool colorOneWord = true;

    DisplayTextStoryAction activeTextStoryAction;

    private bool isWordPromptShown = false;
    Vector3 sentenceWakePos = Vector3.zero;
    private float wordPromptAnimTime = 1f;

    void Start()
    {
        sentenceParent.gameObject.SetActive(false);
        // The world position is captured before any prompt offset. It is the base for every offset
        // used later.
        sentenceWakePos = sentenceParent.transform.position;
    }

    void Awake()
    {
        // The first instance is kept. Later ones do not take over.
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


    //separate letters from text because we need it to be in a separate gameobject.
    // Problem: Textmesh add space after the text renderer, 

    string SeparateLettersFromText(string text, out string specialChars)
    {
        // Splits off the trailing run of non-alphanumeric characters, e.g. "dog!?" becomes "dog"
        // and "!?". Leading punctuation stays in the word.
        int seperateIndex = -1;

        for (int i = text.Length - 1; i >= 0 ; i--)
        {
            if(char.IsLetterOrDigit(text[i]))
            {
                seperateIndex = i;
                break;
            }
        }

        // -1 means the word has no letter or digit at all, so it is returned whole with no special
        // characters.
        if (seperateIndex < text.Length - 1 && seperateIndex != -1)
        {
            specialChars = text.Substring(seperateIndex + 1);
            string letterOnly = "";
            letterOnly = text.Substring(0, seperateIndex + 1);
            return letterOnly;
        }
        else
        {
            specialChars = null;
            return text;
        }
    }

    

    // Sets the text of the textmesh
    public void SetText(string displayText)
    {
        // Does nothing unless a previous sentence finished building.
        DestroyOldWord();

        //First we seperate the words
        words = displayText.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
        textMeshClones = new GameObject[words.Length];
        textMeshModifiers = new TextMeshModifier[words.Length];

		totalWordsWidth = 0;

		// create the words
		for (int i = 0; i < words.Length; i++)
		{
            string specialChars;

            string onlyLetters = SeparateLettersFromText(words[i], out specialChars);


			GameObject wordClone = Instantiate(textPrefab, transform.position, transform.rotation);
            
            textMeshClones[i] = wordClone;    //save a clone of the textmesh

            //the text needs to be one to cascade properly
            textMeshClones[i].transform.localScale = Vector3.one; 

            //lets put the text into the textmesh clone
            RallanorTextMesh rallanorTextMesh = textMeshClones[i].GetComponent<RallanorTextMesh>();
            rallanorTextMesh.text = onlyLetters;
            rallanorTextMesh.RegenerateMesh();

			// Bounds are recalculated so the renderer bounds read below match the new text.
			textMeshClones[i].GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();

            //cache the modifier (for the event toucheded and touchEnded)
			textMeshModifiers[i] = textMeshClones[i].GetComponent<TextMeshModifier>();
            //assign the hitbox
			textMeshModifiers[i].hitbox.center = transform.InverseTransformPoint(textMeshClones[i].GetComponent<Renderer>().bounds.center);
			textMeshModifiers[i].hitbox.size = textMeshClones[i].GetComponent<Renderer>().bounds.size + new Vector3(wordSeparation, wordSeparation, 0);


            //get the text mesh X width
            float xWidth = textMeshClones[i].GetComponent<Renderer>().bounds.size.x;
            //We get the position of the word
			Vector3 newPos = new Vector3(totalWordsWidth + xWidth * 0.5f, 0f, -5f);
            //add to the totalWordsWidth the x width so the next one is pushed
			totalWordsWidth += xWidth;


            textMeshClones[i].transform.parent = sentenceParent.transform; //each  clone of the textmesh is childed to the sentence (so they move together when animated)
            textMeshClones[i].transform.localScale = Vector3.one; //the text needs to be one to cascade properly
            textMeshClones[i].transform.localPosition = newPos; // use the new pos to spread out the text


            //for special chars
            //-------------------
            if(specialChars != null)
            {
                GameObject specCharClone = Instantiate(textPrefab, transform.position, transform.rotation);
                specCharClone.transform.localScale = Vector3.one;
                    //Setup
                RallanorTextMesh rallanorTextMeshSpecChar = specCharClone.GetComponent<RallanorTextMesh>();
                rallanorTextMeshSpecChar.text = specialChars;
                // Anchored MiddleLeft, so newPos is its left edge.
                rallanorTextMeshSpecChar.anchor = TextAnchor.MiddleLeft;
                rallanorTextMeshSpecChar.RegenerateMesh();

                    //getWidth
                xWidth = specCharClone.GetComponent<Renderer>().bounds.size.x;
                    //We get the position of the word
                newPos = new Vector3(totalWordsWidth - 6.5f, 0f, -5f);
                    //add to the totalWordsWidth the x width so the next one is pushed
                totalWordsWidth += xWidth - 13f;

                textMeshSpecCharClones.Add(specCharClone);
                specCharClone.transform.parent = sentenceParent.transform; //each  clone of the textmesh is childed to the sentence (so they move together when animated)
                specCharClone.transform.localScale = Vector3.one; //the text needs to be one to cascade properly
                specCharClone.transform.localPosition = newPos; // use the new pos to spread out the text
            }
            totalWordsWidth += wordSeparation;
		}
        
		//to make the words centered around origin, we move every child back half of the width of the sentence
		totalWordsWidth -= wordSeparation;
		for (int i = 0; i < textMeshClones.Length; i++)
		{
			textMeshClones[i].transform.localPosition += new Vector3(totalWordsWidth * -.5f, 0f, 0f);
		}


        for (int i = 0; i < textMeshSpecCharClones.Count; i++)
        {
            textMeshSpecCharClones[i].transform.localPosition += new Vector3(totalWordsWidth * -.5f, 0f, 0f); 
        }
        // The sentence stays hidden until ShowAll.
        sentenceParent.gameObject.SetActive(false);
        textReady = true;
    }

    public void SetWordPromptMoving(bool enabledDown, bool enabledUp, float animTime)
    {
        wordPromptMoveDown = enabledDown;
        wordPromptMoveUp = enabledUp;
        wordPromptAnimTime = animTime;
    }


    public void HighlightIndex(int index, bool activate)
    {
        if (textMeshClones != null)
        {
            // Out-of-range indices and calls before the sentence is ready are ignored.
            if (index >= 0 && index < textMeshClones.Length && textReady)
            {
                textMeshModifiers[index].Highlighted = activate;
            }
        }
    }

    public void PlaySparkels(int index)
    {
        if (textMeshClones != null)
        {
            if (index >= 0 && index < textMeshClones.Length)
            {
                textMeshModifiers[index].TriggerParticle();
            }
        }
    }

    public void DestroyOldWord()
    {
        // The textMeshClones array is not cleared. textReady being false is what makes the later
        // calls ignore it.
        if (textReady)
        {
            if (textMeshClones != null)
            {
                foreach (GameObject clone in textMeshClones)
                {
                    Destroy(clone);
                }
            }

            if (textMeshSpecCharClones != null)
            {
                foreach (GameObject clone in textMeshSpecCharClones)
                {
                    Destroy(clone);
                }
                textMeshSpecCharClones.Clear();
            }

            textReady = false;
        }
    }

    // The Display text story action is the component that asks for the text to be displayed at that given time
    public void SetActiveTextStory(DisplayTextStoryAction currentAction)
    {
        activeTextStoryAction = currentAction;
    }

    public DisplayTextStoryAction GetActiveTextStory()
    {
        return activeTextStoryAction;
    }

    public void ColorWordIndex(int index)
    {
        if (textMeshModifiers != null)
        {
            if (textReady && index < textMeshModifiers.Length)
            {
                // In one-word mode, colouring a word reverts every other word that is not
                // highlighted.
                if (colorOneWord)
                {
                    for (int i = 0; i < textMeshModifiers.Length; i++)
                    {
                        if (i == index)
                        {
                            StartCoroutine(textMeshModifiers[i].ColorWord(wordColorationTime));
                        }
                        else
                        {
                            if (!textMeshClones[i].GetComponent<TextMeshModifier>().Highlighted)
                            {
                                StartCoroutine(textMeshModifiers[i].RevertColorWord(wordColorationTime));
                            }
                        }
                    }
                }
                else
                {
                    StartCoroutine(textMeshModifiers[index].ColorWord(wordColorationTime));
                }
            }
        }
    }

    public void RevertColorIndex(int index)
    {
        if (textMeshModifiers != null)
        {
            if (index >= 0 && index < textMeshModifiers.Length)
            {
                if (!textMeshModifiers[index].Highlighted)
                {
                    StartCoroutine(textMeshModifiers[index].RevertColorWord(wordColorationTime));
                }
            }
        }
    }

    public void ShowAll()
    {
        // The sentence sits at its wake position when the prompt is shown or move-up is off.
        // Otherwise it is offset by noWordPromptYoffset, so OnWordPromptShown can slide it up.
        if(!wordPromptMoveUp || isWordPromptShown)
        {
            sentenceParent.awakePosition = sentenceWakePos;
            
        }
        else
        {
            sentenceParent.awakePosition = sentenceWakePos + new Vector3(0, noWordPromptYoffset, 0);
        }

        sentenceParent.Show(true, true);
    }

    public void HideAll()
    {
        sentenceParent.Hide(true);
    }

    public void OnWordPromptShown()
    {
        isWordPromptShown = true;
        if (sentenceParent.isShown && wordPromptMoveUp)
        {
            Vector3 startPos = sentenceParent.transform.position;
            Vector3 destPos = sentenceWakePos;
            // A four-point path with intermediate points at 20% and 80% of the way.
            Vector3[] animPositions = new Vector3[]{ startPos, Vector3.Lerp(startPos, destPos, 0.2f), Vector3.Lerp(startPos, destPos, 0.8f), destPos };
            sentenceParent.guiAnimation.PlayTranslation(animPositions, wordPromptAnimTime, false, true, null);
        }
    }

    public void OnWordPromptHidden()
    {
        isWordPromptShown = false;
        if (sentenceParent.isShown && wordPromptMoveDown)
        {
            Vector3 startPos = sentenceParent.transform.position;
            Vector3 destPos = sentenceWakePos + new Vector3(0, noWordPromptYoffset, 0);
            Vector3[] animPositions = new Vector3[] { startPos, Vector3.Lerp(startPos, destPos, 0.2f), Vector3.Lerp(startPos, destPos, 0.8f), destPos };
            sentenceParent.guiAnimation.PlayTranslation(animPositions, wordPromptAnimTime, false, true, null);
        }	
    }
}
