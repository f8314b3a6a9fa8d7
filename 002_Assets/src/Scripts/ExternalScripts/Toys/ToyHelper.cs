/*
 * Lists the character toys and maps a ToyType to its character index and display name.
 * GetCharacterIndex and IsToyCharacter consult only PlayableCharacters, so the two extra entries
 * in AllPlayableCharacters don't count as characters there.
 */
using UnityEngine;
using Toys;

public static class ToyHelper
{

    public static readonly Toys.ToyType[] PlayableCharacters =  {
        Toys.ToyType.kodu,
        Toys.ToyType.bee,
        Toys.ToyType.pup,
        Toys.ToyType.friend4, //Monochro
        Toys.ToyType.friend5, //Noseo
        Toys.ToyType.friend6  // Flutter
    };

    public static readonly Toys.ToyType[] AllPlayableCharacters =  {
        Toys.ToyType.kodu,
        Toys.ToyType.bee,
        Toys.ToyType.pup,
        Toys.ToyType.friend4, //Monochro
        Toys.ToyType.friend5, //Noseo
        Toys.ToyType.friend6, //Flutter

        Toys.ToyType.badamuna,  //Badamuna
        Toys.ToyType.batty, //Batty
    };


    /// <summary>
    /// All the non-playable character toys we have. 2015-08-15.
    /// </summary>
    public static readonly string[] ExtraToyTypes =  {
        "BUD", "MEG", "TED", "ZIG", "ROX", "TAM"
    };

    public static string GetCharacterName(Toys.ToyType toyType)
    {
        string name = toyType.ToString();
        // Capitalises the first letter of the enum name and lowercases the rest, so friend4
        // becomes Friend4.
        name = char.ToUpper(name[0]) + name.Substring(1).ToLower();

        return name;
    }
    /// <summary>
    /// Return the integral character index. Returns -1 if invalid
    /// </summary>
    /// <param name="toyType"></param>
    /// <returns></returns>
    public static int GetCharacterIndex(Toys.ToyType toyType)
    {
        // The index follows PlayableCharacters order, so kodu is 0 and friend6 is 5; reordering
        // that array changes every index.
        for (int j = 0; j < ToyHelper.PlayableCharacters.Length; j++)
        {
            if (ToyHelper.PlayableCharacters[j] == toyType)
                return j;
        }

        return -1;
    }

    public static bool IsToyCharacter(Toys.ToyType toyType)
    {
        return !(ToyHelper.GetCharacterIndex(toyType) == -1);
    }
}
