/*
 * Checks story actions that move the player and other actors: walking along a track, attaching a
 * prop to a bone of the avatar, showing an emote bubble, and dragging an actor into a destination.
 * Each test writes its stages and objects as JSON and passes them to ActorGame.Build, together
 * with the Bubble prefab and the Bee avatar where needed. It then loads the game, steps time, and
 * checks positions, animator flags and the area's AreaDone value.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StoryChoreographyTests
    {
        // The bee avatar with a hand bone and an emote bubble.
        const string Bee = """
            { "name": "Bee", "components": [ { "type": "CharacterEmote", "fields": { "emoteIconPrefab": { "prefab": "Emote Bubble" } } } ] },
            { "name": "Bip01 R Hold", "parent": "Bee", "position": [0.3, 0.5, 0] }
            """;

        /// <summary>
        /// The bubble's Animator is where the emote shows up as a bool, "good" for the emote ID
        /// "Good".
        /// </summary>
        const string Bubble = """{ "objects": [ { "name": "Emote Bubble", "position": [0, 1.5, 0], "components": [ { "type": "SpriteRenderer" }, { "type": "Animator" } ] } ] }""";

        [Fact]
        public void ThePlayerWalksAlongATrackThenHoldsABalloonAndShowsAnEmote()
        {
            string stages = """
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Walk" } ] },
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Attach" }, { "ref": "Intro/StoryActions/Stage1/Emote" } ] }
                """;
            string objects = """
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "Walk", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "PlayerMovementStoryAction", "fields": {
                    "followTrack": { "ref": "Path" }, "movementSpeed": 2, "snapToGround": false } } ] },
                { "name": "Stage1", "parent": "Intro/StoryActions" },
                { "name": "Attach", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "AttachTransformStoryAction", "fields": {
                    "attachThis": { "ref": "Balloon" }, "attachToPlayer": true, "attachToChildName": "Bip01 R Hold", "attachOffset": true, "attachLocalPos": [0, 0.2, 0] } } ] },
                { "name": "Emote", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "EmoteStoryAction", "fields": {
                    "emoteID": "Good", "playerIsParent": true, "disableAfterTime": true, "disableTime": 0.5 } } ] },
                { "name": "Path", "components": [ { "type": "Track", "fields": { "loopable": false } } ] },
                { "name": "0", "parent": "Path" },
                { "name": "1", "parent": "Path", "position": [1, 0, 1] },
                { "name": "2", "parent": "Path", "position": [2, 0, 3] },
                { "name": "Balloon", "position": [5, 0, 5] }
                """;
            // At 0.5 s the walk is under way: the player is in its track-following state and the
            // animator's IsMoving flag is set.
            PlayerRun run = Game.Load(ActorGame.Build(stages, objects, Bubble, Bee), 0.5f);
            Assert.Equal("FarmPlayerTrack", PlayerRun.Value("Player(Clone)/FarmPlayer.StateName"));
            Assert.True(Build.FindInScenes("Player(Clone)").GetComponent<Animator>().GetBool("IsMoving"));

            // The track runs (0,0,0) → (1,0,1) → (2,0,3), about 1.41 + 2.24 = 3.65 units, which
            // takes about 1.8 s at speed 2. By 2.5 s the player stands on the last point with
            // IsMoving cleared. Stage 1 has then reparented the balloon under the hold bone at its
            // local offset and shown the emote, whose bubble is hidden again after the 0.5 s
            // disableTime.
            run.Step(2f);
            GameObject player = Build.FindInScenes("Player(Clone)");
            Assert.Equal(new Vector3(2, 0, 3), player.transform.position);
            Assert.False(player.GetComponent<Animator>().GetBool("IsMoving"));
            Transform balloon = Build.FindInScenes("Player(Clone)/Bee(Clone)/Bip01 R Hold/Balloon").transform;
            Assert.Equal(new Vector3(0, 0.2f, 0), balloon.localPosition);
            GameObject bubble = Build.FindInScenes("Player(Clone)/Bee(Clone)/Emote Bubble(Clone)");
            Assert.True(bubble.GetComponent<Animator>().GetBool("good"));
            Assert.False(bubble.activeSelf);
            Assert.Equal(true, PlayerRun.Value("Intro/StoryActionArea.AreaDone"));
        }

        [Fact]
        public void AnEmoteLeftShowingDoesNotHoldUpTheStory()
        {
            string stages = """
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Emote" } ] },
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Attach" } ] }
                """;
            string objects = """
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "Emote", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EmoteStoryAction", "fields": {
                    "emoteID": "Good", "playerIsParent": true } } ] },
                { "name": "Stage1", "parent": "Intro/StoryActions" },
                { "name": "Attach", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "AttachTransformStoryAction", "fields": {
                    "attachThis": { "ref": "Balloon" }, "attachToPlayer": true, "attachToChildName": "Bip01 R Hold", "attachOffset": true, "attachLocalPos": [0, 0.2, 0] } } ] },
                { "name": "Balloon", "position": [5, 0, 5] }
                """;
            // Without disableAfterTime the bubble is still shown at 1.5 s. Stage 1 has still run
            // and the area is done, so a showing emote is not waited for.
            Game.Load(ActorGame.Build(stages, objects, Bubble, Bee), 1.5f);
            GameObject bubble = Build.FindInScenes("Player(Clone)/Bee(Clone)/Emote Bubble(Clone)");
            Assert.True(bubble.GetComponent<Animator>().GetBool("good"));
            Assert.True(bubble.activeSelf);
            Assert.Equal(true, PlayerRun.Value("Intro/StoryActionArea.AreaDone"));
            Assert.Equal(new Vector3(0, 0.2f, 0), Build.FindInScenes("Player(Clone)/Bee(Clone)/Bip01 R Hold/Balloon").transform.localPosition);
        }

        [Fact]
        public void ADraggedActorLetGoShortOfItsPenGoesBackAndSnapsIntoThePenOnceDraggedThere()
        {
            string stages = """{ "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Idle" }, { "ref": "Intro/StoryActions/Stage0/Drag" } ] }""";
            string objects = """
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "Idle", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "PlayerSetStateStoryAction" } ] },
                { "name": "Drag", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ActorDragStoryAction", "fields": {
                    "actor": { "ref": "Sheep" }, "dragDestination": { "ref": "Pen" }, "snapDestToGround": false, "dragAcceptRange": 0.5,
                    "dragYAllowed": false, "keepAboveGround": false, "resetDistPerSec": 10 } } ] },
                { "name": "Sheep", "position": [-3, 1, 0], "components": [ { "type": "BoxCollider" } ] },
                { "name": "Pen", "position": [3, 1, 0] }
                """;
            // Mouse positions are screen pixels. The first drag grabs the sheep at x 312, moves
            // 100 px and lets go at 1.1 s. The second grabs it again at 2 s, moves 400 px in two
            // steps and lets go at 3 s.
            string drags = """
                "input": [
                  { "time": 0.5, "mouse": "down", "x": 312, "y": 384 }, { "time": 0.8, "mouse": "move", "x": 412, "y": 384 }, { "time": 1.1, "mouse": "up", "x": 412, "y": 384 },
                  { "time": 2, "mouse": "down", "x": 312, "y": 384 }, { "time": 2.3, "mouse": "move", "x": 512, "y": 384 }, { "time": 2.6, "mouse": "move", "x": 712, "y": 384 },
                  { "time": 3, "mouse": "up", "x": 712, "y": 384 } ],
                """;
            // At 1.0 s the sheep, dragged 100 px, is at x = -1.5, 1.5 units from its start; only x
            // is compared, to two decimals.
            PlayerRun run = Game.Load(ActorGame.Build(stages, objects, more: drags), 1f);
            Transform sheep = Build.FindInScenes("Sheep").transform;
            Assert.Equal(-1.5f, sheep.position.x, 2);
            // Let go 4.5 units short of the pen, well outside the 0.5 accept range, the sheep goes
            // back at resetDistPerSec 10. That takes about 0.45 s, so by 1.8 s it is at (-3, 1, 0)
            // again and the area is not done.
            run.Step(0.8f);
            Assert.Equal(new Vector3(-3, 1, 0), sheep.position);
            Assert.Equal(false, PlayerRun.Value("Intro/StoryActionArea.AreaDone"));
            // At the same 1.5 units per 100 px, the 400 px drag carries the sheep 6 units to x =
            // 3, inside the pen's accept range. At 3.6 s it sits exactly on the pen and the area
            // is done.
            run.Step(1.8f);
            Assert.Equal(new Vector3(3, 1, 0), sheep.position);
            Assert.Equal(true, PlayerRun.Value("Intro/StoryActionArea.AreaDone"));
        }
    }
}
