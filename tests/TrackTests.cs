/*
 * Runs one cart along a track and checks its position, heading, ground snapping, end-of-track flag
 * and timed event. Node order comes from the numeric child names, not the listing order, and the
 * Signpost child is expected to stay out of the path.
 */
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class TrackTests
    {
        // A cart follows a track whose nodes are the track's children named by numbers (listed out of order, beside
        // another child), keeps to the ground below it, and rings a bell as it passes s = 1.5.
        const string Scene = """
            {
              "frameRate": 30,
              "assets": [ { "type": "AudioClip", "name": "ding", "fields": { "m_Length": 0.5 } } ],
              "scenes": [ { "name": "Ride", "objects": [
                { "name": "Ground", "position": [0, 0, 0], "components": [ { "type": "BoxCollider", "fields": { "size": [100, 1, 100] } } ] },
                { "name": "Path", "position": [10, 0, 0], "components": [ { "type": "Track", "fields": { "loopable": false } } ] },
                { "name": "2", "parent": "Path", "position": [4, 1, 4] },
                { "name": "0", "parent": "Path", "position": [0, 1, 0] },
                { "name": "Signpost", "parent": "Path", "position": [50, 1, 50] },
                { "name": "3", "parent": "Path", "position": [4, 1, 8] },
                { "name": "1", "parent": "Path", "position": [0, 1, 4] },
                { "name": "Bell", "components": [ { "type": "AudioSource", "fields": { "clip": { "asset": "ding" }, "playOnAwake": false } }, { "type": "SoundGroup" } ] },
                { "name": "Cart", "components": [ { "type": "TrackFollower", "fields": { "track": { "ref": "Path" }, "speed": 1, "rotationMode": "FollowTrack",
                    "snapToGround": true, "snappingMask": [ "Default" ], "eventReceiver": { "ref": "Bell" },
                    "events": [ { "eventName": "Play", "eventTime": 1.5 } ] } } ] } ] } ]
            }
            """;

        /// <summary>
        /// Positions match within 0.05 units; both vectors are printed on failure.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.05f, expected + " != " + actual);
        }

        [Fact]
        public void AFollowerRunsThroughTheNumberedNodesOnTheGroundAndSendsItsEventWhenPassingIt()
        {
            PlayerRun run = Game.Load(Scene, 1f);
            Transform cart = Build.FindInScenes("Cart").transform;
            AudioSource bell = Build.FindInScenes("Bell").GetComponent<AudioSource>();
            // After 1 s at speed 1 the cart is expected on node 1, at Path's x 10 plus local (0,
            // 1, 4), lowered to y 0.5, the top of the one-unit-high Ground box. It should face
            // 45°, halfway between the +z leg into node 1 and the +x leg out of it.
            Near(new Vector3(10, 0.5f, 4), cart.position);
            Assert.Equal(45f, cart.eulerAngles.y, 1);
            Assert.False(bell.isPlaying);

            // At 1.6 s the cart has passed s = 1.5, so Play has reached the Bell and its 0.5 s
            // clip is still sounding.
            run.Step(0.6f);
            Assert.True(bell.isPlaying);

            // At 3.6 s it is past node 3, the last one; with loopable false it stops there, at
            // (14, 0.5, 8), not at the Signpost.
            run.Step(2f);
            TrackFollower follower = cart.GetComponent<TrackFollower>();
            Assert.True(follower.ReachedEnd);
            Near(new Vector3(14, 0.5f, 8), cart.position);
            // None of this may have logged an exception.
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }
    }
}
