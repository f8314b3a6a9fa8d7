/*
 * Registers the first GetSprite to wake as a static instance and looks up per-letter sprites and
 * sounds in its letters array. Each lookup compares an entry's ID string with the character as a
 * string, so an ID must be exactly one character to match.
 */
using UnityEngine;
using System;


public class GetSprite : MonoBehaviour {

    public static GetSprite getSprite;
    public Letter[] letters;

    [Serializable]
    public class Letter
    {
        public Sprite spriteFull;
        public Sprite spriteEmpty;
        public Sprite spriteLetter;
        public AudioClip letterSound;
        public bool showLetterGlyphWhenComplete = false;
        public bool showLetterGlyphWhenNotComplete = true;
        public string ID;
    }

    void Awake()
    {
        // A second instance leaves the static reference unchanged, and OnDestroy clears it only
        // when this object is the registered one.
        if (getSprite == null)
        {
            getSprite = this;
        }
    }

    void OnDestroy()
    {
        if (getSprite == this)
        {
            getSprite = null;
        }
    }

    public static GetSprite Get()
    {
        return getSprite;
    }

    public bool LetterExists(char getID)
    {
        // Linear search in which the first entry with a duplicate ID wins; ID "a" does not match
        // 'A' because the comparison is case-sensitive.
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == getID.ToString())
            {
                return true;
            }
        }
        return false;
    }

    public Letter GetLetterInfo(char letter)
    {
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == letter.ToString())
            {
                return letters[i];
            }
        }

        // An unknown character returns null, and the sprite and sound lookups below do the same.
        return null;
    }

    public Sprite GetEmpty(char getID)
    {
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == getID.ToString())
            {
                return letters[i].spriteEmpty;
            }
        }

        return null;
    }

    public Sprite GetFull(char getID)
    {
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == getID.ToString())
            {
                return letters[i].spriteFull;
            }
        }
        return null;
    }

    public Sprite GetLetter(char getID)
    {
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == getID.ToString())
            {
                return letters[i].spriteLetter;
            }
        }

        return null;
    }

    public AudioClip GetLetterSound(char getID)
    {
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].ID == getID.ToString())
            {
                return letters[i].letterSound;
            }
        }

        return null;
    }
}
