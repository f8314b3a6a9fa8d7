/*
 * Turns letter and joker disk scans into interactions with the active word prompt. A joker scan is
 * first offered to the current area, which can consume it. Otherwise a scan only counts while a
 * word prompt has an unfinished word and the map is closed. A matching letter then interacts with
 * an already spawned Nemie, or else fakes an interaction on the area's spawner for that letter.
 */
using UnityEngine;
using Toys;
using System;

public class LetterNFC : RalvonexNFC
{
    private static string LetterPrefix = "LETTER_";

    protected override void OnNFCInput(ScanEvent ev)
    {
        ToyType toyType = ev.toyType;

        if(toyType == ToyType.unknown)
        {
            return;
        }

        bool skipProcessing = false;

        if(toyType == ToyType.joker)
        {
            PlayerActionArea area = Map.CurrentArea;

            if(area != null)
            {
                skipProcessing = area.JokerDiskScanned();
            }
        }

        if(skipProcessing)
        {
            return;
        }

        if(WordPromptStoryAction.IsAnyActive)
        {
            StoryActionArea.StageWord word = WordPromptStoryAction.ActiveWord;
            if(word == null)
            {
                return;
            }

            if(StorytimeGUIController.instance.Map.IsOpen)
            {
                return;
            }

            if(word.IsWordCompleted())
            {
                return;
            }

            // Joker scans, and letter toys with nothing after the prefix, keep this '!'
            // placeholder; a toy named LETTER_A yields 'A'.
            char letter = '!';

            if(toyType != ToyType.joker)
            {
                string toyString = toyType.ToString();
                if(toyString.Contains(LetterPrefix))
                {
                    string letterString = toyString.Substring(LetterPrefix.Length);
                    if(letterString.Length > 0)
                    {
                        letter = letterString[0];
                    }
                }
            }

            int index;

            if(word.ContainsLetter(letter, true, out index))
            {
                WordPromptStoryAction word_prompt = WordPromptStoryAction.ActiveWordPrompt;
                bool all_nemies_spawned = word_prompt.HasSpawnedAllNemies(letter);

                // An existing Nemie is looked up only once every Nemie for the letter has spawned;
                // otherwise, or if none is found, the spawner activator path below runs.
                Nemie nemie = all_nemies_spawned ? Nemie.GetNemie(letter, true, null) : null;

                if(nemie != null)
                {
                    nemie.DoInteract(true);
                }
                else
                {
                    StoryActionArea area = Map.CurrentArea as StoryActionArea;
                    if(area != null)
                    {
                        InteractableActivateCondition activator = area.GetSpawnerActivator(letter);
                        if(activator != null)
                        {
                            activator.FakeInteraction();
                        }
                    }
                }
            }
        }
    }

    FarmPlayer GetPlayer()
    {
        // Returns the active character's FarmPlayer component, or null when no character is
        // active.
        PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

        if(character == null)
        {
            return null;
        }

        return character.characterObject.GetComponent<FarmPlayer>();
    }
}
