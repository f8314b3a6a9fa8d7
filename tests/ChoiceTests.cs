/*
 * Checks the choose-condition and choose-equipment story actions against a choice HUD of three
 * buttons. In Scene, one stage shows the prompt and then sets the condition of the picked fruit,
 * which lets the matching optional show action enable that fruit. The pick is written to Fruit and
 * removed from the Offered mask. Choices are made either by tapping a button or by scanning an NFC
 * disc that matches a choice's actionDisk. AssertPlumPicked checks the end state that both paths
 * share.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class ChoiceTests
    {
        static string Button(int i)
        {
            // Button i sends ChoiceButtonPressed to the HUD with buttonData i, so the HUD can tell
            // which slot was pressed. Its Icon child shows the choice's sprite, and Back i is its
            // background.
            return $$"""
            { "name": "Choice{{i}}", "parent": "GUI/Choices/Window", "components": [ { "type": "BoxCollider", "fields": { "size": [120, 120, 1] } },
                { "type": "Button", "fields": { "eventMessage": "ChoiceButtonPressed", "eventReceivers": [ { "ref": "GUI/Choices" } ], "buttonData": "{{i}}",
                  "stateNormal": { "ref": "GUI/Choices/Window/Choice{{i}}/Normal" } } } ] },
            { "name": "Normal", "parent": "GUI/Choices/Window/Choice{{i}}" },
            { "name": "Icon", "parent": "GUI/Choices/Window/Choice{{i}}", "components": [ { "type": "SpriteRenderer" } ] },
            { "name": "Back{{i}}", "parent": "GUI/Choices/Window", "components": [ { "type": "SpriteRenderer" } ] },
            """;
        }

        // The choice HUD: a hidden window of three buttons.
        static string Hud()
        {
            // The window starts inactive with a 0.2 s animation. The three buttons, backgrounds
            // and background icons are matched by position.
            return $$"""
            { "name": "Choices", "parent": "GUI", "components": [ { "type": "ChoicesHudGUIController", "fields": {
                "choicesWindow": { "ref": "GUI/Choices/Window" },
                "buttons": [ { "ref": "GUI/Choices/Window/Choice0" }, { "ref": "GUI/Choices/Window/Choice1" }, { "ref": "GUI/Choices/Window/Choice2" } ],
                "buttonBackgrounds": [ { "ref": "GUI/Choices/Window/Back0" }, { "ref": "GUI/Choices/Window/Back1" }, { "ref": "GUI/Choices/Window/Back2" } ],
                "backgroundIcons": [ { "asset": "round" }, { "asset": "round" }, { "asset": "round" } ] } } ] },
            { "name": "Window", "parent": "GUI/Choices", "active": false, "components": [ { "type": "GUIWindow", "fields": { "animationTime": 0.2 } } ] },
            {{Button(0)}} {{Button(1)}} {{Button(2)}}
            """;
        }

        // The story asks which fruit to pick (the mask hides the pear); picking one shows that fruit.
        static string Scene(string choose, string input)
        {
            // The stage holds the prompt plus one optional show action per shown fruit, and its
            // conditions are the three pick flags. Setting any one of them lets the stage finish.
            return MediaGame.Build(
                """
                "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Choose" }, { "ref": "Intro/StoryActions/Stage0/ShowApple" }, { "ref": "Intro/StoryActions/Stage0/ShowPlum" } ],
                "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/PickApple" }, { "ref": "Intro/StoryActions/Stage0/PickPear" }, { "ref": "Intro/StoryActions/Stage0/PickPlum" } ]
                """,
                $$"""
                {{Hud()}}
                { "name": "Variables" },
                { "name": "Fruit", "parent": "Variables", "components": [ { "type": "IntStoryVariable", "fields": { "value": -1 } } ] },
                { "name": "Offered", "parent": "Variables", "components": [ { "type": "IntStoryVariable", "fields": { "value": 5 } } ] },
                { "name": "Apple", "active": false }, { "name": "Plum", "active": false },
                { "name": "Choose", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ChooseConditionStoryAction", "fields": {
                    "promptTransform": { "ref": "Intro/CameraTarget" }, "returnVariable": { "ref": "Variables/Fruit" }, "maskVariable": { "ref": "Variables/Offered" },
                    {{choose}}
                    "choices": [ { "condition": { "ref": "Intro/StoryActions/Stage0/PickApple" }, "icon": { "asset": "apple" }, "actionDisk": "umbrella" },
                                 { "condition": { "ref": "Intro/StoryActions/Stage0/PickPear" }, "icon": { "asset": "pear" }, "actionDisk": "hook" },
                                 { "condition": { "ref": "Intro/StoryActions/Stage0/PickPlum" }, "icon": { "asset": "plum" }, "actionDisk": "cannon" } ] } } ] },
                { "name": "PickApple", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                { "name": "PickPear", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                { "name": "PickPlum", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                { "name": "ShowApple", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                    "isOptional": true, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/PickApple" } ], "gameObj": { "ref": "Apple" }, "enableOrDisable": true } } ] },
                { "name": "ShowPlum", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                    "isOptional": true, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/PickPlum" } ], "gameObj": { "ref": "Plum" }, "enableOrDisable": true } } ] },
                """,
                """{ "type": "Sprite", "name": "round" }, { "type": "Sprite", "name": "apple" }, { "type": "Sprite", "name": "pear" }, { "type": "Sprite", "name": "plum" },""",
                gui: """ "ChoicesHud": { "ref": "GUI/Choices" }, """,
                extra: input);
        }

        static void AssertPlumPicked()
        {
            // Fruit holds the picked choice's index, 2 for plum. The plum's bit is cleared from
            // the mask, so 5 minus 4 leaves 1.
            Assert.Equal(2, Build.FindInScenes("Variables/Fruit").GetComponent<IntStoryVariable>().value);
            Assert.Equal(1, Build.FindInScenes("Variables/Offered").GetComponent<IntStoryVariable>().value);
            Assert.True(Build.FindInScenes("Plum").activeSelf);
            Assert.False(Build.FindInScenes("Apple").activeSelf);
            Assert.False(Build.FindInScenes("GUI/Choices/Window").activeSelf);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }

        [Fact]
        public void TappingAChoiceButtonPicksTheChoiceItShowsAndRunsItsBranch()
        {
            // The tap at 1 s picks plum, as AssertPlumPicked checks after the 0.5 s step.
            PlayerRun run = Game.Load(Scene("", """ "input": [ { "time": 1, "mouse": "down", "x": 579, "y": 118 }, { "time": 1.05, "mouse": "up", "x": 579, "y": 118 } ], """), 0.9f);
            Transform window = Build.FindInScenes("GUI/Choices/Window").transform;
            var buttons = Enumerable.Range(0, 3).Select(i => window.Find("Choice" + i)).ToList();
            Assert.True(window.gameObject.activeSelf);
            // Only two buttons are active because the pear is masked. The remaining choices fill
            // slots in order, so plum sits in slot 1, not in slot 2.
            Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.gameObject.activeSelf));
            Assert.Equal(new[] { "apple", "plum" }, buttons.Take(2).Select(b => b.Find("Icon").GetComponent<SpriteRenderer>().sprite.name));

            run.Step(0.5f);
            AssertPlumPicked();
        }

        [Fact]
        public void AnNfcDiscPicksTheShownChoiceItIsSetForAndOtherDiscsDoNothing()
        {
            // With useCustomActionDisks set, discs pick choices. By 1.4 s neither "DISK" nor the
            // masked pear's "hook" has picked anything, and "cannon" at 1.5 s picks plum.
            PlayerRun run = Game.Load(Scene(""" "useCustomActionDisks": true, """,
                """ "input": [ { "time": 1, "nfc": "DISK" }, { "time": 1.1, "nfc": "hook" }, { "time": 1.5, "nfc": "cannon" } ], """), 1.4f);
            Assert.Equal(-1, Build.FindInScenes("Variables/Fruit").GetComponent<IntStoryVariable>().value);
            Assert.True(Build.FindInScenes("GUI/Choices/Window").activeSelf);

            run.Step(0.5f);
            AssertPlumPicked();
        }

        [Fact]
        public void AHatChoiceSetOnlyForAnotherCharacterShowsNoPromptAndTheStoryGoesOn()
        {
            // Equipment choices are listed only for characterType pup. The test expects no prompt
            // for the player here and a finished area without exceptions.
            Game.Load(MediaGame.Build(
                """ "stageActions": [ { "ref": "Intro/StoryActions/Stage0/ChooseHat" } ] """,
                $$"""
                {{Hud()}}
                { "name": "ChooseHat", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ChooseEquipmentStoryAction", "fields": {
                    "playerTarget": true, "promptTransform": { "ref": "Intro/CameraTarget" },
                    "equipmentChoices": [ { "characterType": "pup", "choices": [ { "itemID": 1, "itemIcon": { "asset": "tophat" } }, { "itemID": 2, "itemIcon": { "asset": "crown" } } ] } ] } } ] },
                """,
                """{ "type": "Sprite", "name": "round" }, { "type": "Sprite", "name": "tophat" }, { "type": "Sprite", "name": "crown" },""",
                gui: """ "ChoicesHud": { "ref": "GUI/Choices" }, """), 1f);
            Assert.False(Build.FindInScenes("GUI/Choices/Window").activeSelf);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }
    }
}
