/*
 * Starts the splash scene on a fixed device profile and lets its quality lookup choose a level. It
 * then checks, through printed values, which shadows the characters in the next scene get. Build
 * combines the splash assets with a device lookup, whose limits or device lists decide the class,
 * and a quality manager holding the three Android levels. Each test plays a new game against a
 * folder holding the expansion file and searches the printed output.
 */
using Xunit;

namespace Tests
{
    // Splash.Awake classifies the device and sets the quality level; the characters' Shadow components of the next
    // scene draw the shadow that level allows. The quality's shadow mode is static, so each run is a fresh app start.
    public class QualityTests
    {
        // The stand-in device: Android Stand-in Device, 4096 MB memory, 1024 MB video memory, shader level 45.
        static string Build(string devices, string gameObjects, string print)
        {
            // The devices text adds lookup fields after the limits, and gameObjects adds objects
            // to the Game scene. Each print entry must end with a comma, because the two
            // QualityManager values follow it.
            return $$"""
            {
              "frameRate": 30, "seconds": 1, "folders": { "persistentData": "save" },
              "assets": [ {{SplashTests.SplashAssets}},
                { "type": "DeviceQualityLookup", "name": "devices", "fields": {
                    "lowLevelLimits": { "cores": 1, "memory": 512 }, "midLevelLimits": { "cores": 1, "memory": 2048, "shaderLevel": 30 },
                    "highLevelLimits": { "cores": 1, "memory": 8192, "shaderLevel": 45 }, {{devices}} } },
                { "type": "QualityManager", "name": "quality", "fields": { "AndroidQualityLevels": {
                    "lowQualityLevel": { "qualitySettingName": "Fastest", "shadowMode": "NO_SHADOW", "sceneBudget": 200 },
                    "mediumQualityLevel": { "qualitySettingName": "Fast", "shadowMode": "SIMPLE_SHADOW", "sceneBudget": 500 },
                    "highQualityLevel": { "qualitySettingName": "Fantastic", "shadowMode": "FULL_SHADOW", "sceneBudget": 2000 } } } } ],
              "prefabs": [ { "objects": [ { "name": "BlobShadow", "components": [ { "type": "Projector" } ] } ] } ],
              "scenes": [
                {{SplashTests.SplashScene(5, "\"qualityLookup\": { \"asset\": \"devices\" }, \"qualityManager\": { \"asset\": \"quality\" },")}},
                { "name": "Game", "objects": [
                  { "name": "Main Camera", "tag": "MainCamera", "position": [0, 2, -10], "components": [ { "type": "Camera" } ] },
                  {{gameObjects}} ] } ],
              "print": [ {{print}} "QualityManager.ShadowSettings", "QualityManager.SceneBudget" ]
            }
            """;
        }

        [Fact]
        public void AMidRangeDeviceGetsTheMediumLevelAndCharactersGetProjectedShadowsSizedByTheirCollider()
        {
            // The Bee's blob shadow is expected to be sized from its capsule radius. FarBee sits
            // 100 units along z and has no collider.
            string output = Game.Play(Build("", """
                { "name": "Bee", "components": [ { "type": "CapsuleCollider", "fields": { "radius": 0.5 } },
                    { "type": "Shadow", "fields": { "shadowPrefab": { "prefab": "BlobShadow" }, "sizeScale": 2, "extraSize": 0.1 } } ] },
                { "name": "FarBee", "position": [0, 0, 100], "components": [ { "type": "Shadow", "fields": { "shadowPrefab": { "prefab": "BlobShadow" } } } ] }
                """, """
                "Bee/BlobShadow(Clone)/Projector.orthographicSize", "Bee/BlobShadow(Clone)/Projector.farClipPlane", "Bee/BlobShadow(Clone)/GameObject.activeSelf",
                "FarBee/BlobShadow(Clone)/GameObject.activeSelf",
                """), SplashTests.FolderWithExpansionFile());

            // The logged numbers are the indexes of the named Unity quality settings: Fastest 0,
            // Fast 1, Fantastic 5. With 4096 MB, this device falls between the mid memory limit of
            // 2048 MB and the high limit of 8192 MB, and it gets level 1 with the medium settings.
            Assert.Contains("Setting quality level: 1", output);
            Assert.Contains("QualityManager.ShadowSettings = SIMPLE_SHADOW", output);
            Assert.Contains("QualityManager.SceneBudget = 500", output);
            // The expected size is radius 0.5 times sizeScale 2, plus extraSize 0.1, which gives
            // 1.1.
            Assert.Contains("Bee/BlobShadow(Clone)/Projector.orthographicSize = 1.1", output);
            Assert.Contains("Bee/BlobShadow(Clone)/Projector.farClipPlane = 2", output);
            Assert.Contains("Bee/BlobShadow(Clone)/GameObject.activeSelf = True", output);
            // FarBee still gets a blob shadow object, but it is inactive.
            Assert.Contains("FarBee/BlobShadow(Clone)/GameObject.activeSelf = False", output);
        }

        [Fact]
        public void ADeviceListedAsHighGetsFullShadowsOnlyForHighQualityCharacters()
        {
            // With the device named in highLevelDevices, it gets level 5 and FULL_SHADOW.
            string output = Game.Play(Build("\"highLevelDevices\": [ \"Android Stand-in Device\" ]", """
                { "name": "Systems" },
                { "name": "CharacterLight", "parent": "Systems" },
                { "name": "Hero", "components": [ { "type": "Shadow", "fields": { "highQuality": true, "highQualityDistance": 3, "shadowPrefab": { "prefab": "BlobShadow" } } } ] },
                { "name": "Extra", "components": [ { "type": "Shadow", "fields": { "shadowPrefab": { "prefab": "BlobShadow" } } } ] }
                """, """
                "Systems/CharacterLight/Shadow(Hero)/CharacterShadow.target", "Systems/CharacterLight/Shadow(Hero)/CharacterShadow.castingDistance",
                "Systems/CharacterLight/Shadow(Hero)/CharacterShadow.textureSize", "Extra/Shadow.enabled",
                """), SplashTests.FolderWithExpansionFile());

            Assert.Contains("Setting quality level: 5", output);
            Assert.Contains("QualityManager.ShadowSettings = FULL_SHADOW", output);
            // Under full shadows, the high-quality Hero gets a CharacterShadow named Shadow(Hero)
            // under Systems/CharacterLight. It targets Hero, casts over the highQualityDistance of
            // 3 and uses a 256 texture.
            Assert.Contains("Systems/CharacterLight/Shadow(Hero)/CharacterShadow.target = Hero", output);
            Assert.Contains("Systems/CharacterLight/Shadow(Hero)/CharacterShadow.castingDistance = 3", output);
            Assert.Contains("Systems/CharacterLight/Shadow(Hero)/CharacterShadow.textureSize = 256", output);
            // Extra is not marked highQuality, so its Shadow is disabled, and no blob shadow is
            // made anywhere.
            Assert.Contains("Extra/Shadow.enabled = False", output);
            Assert.DoesNotContain("BlobShadow(Clone)", output);
        }

        [Fact]
        public void ADeviceListedAsLowGetsTheFirstLevelAndNoShadows()
        {
            // With the device named in lowLevelDevices, it gets level 0. QualitySettings.level is
            // printed as well, to confirm the engine level was set.
            string output = Game.Play(Build("\"lowLevelDevices\": [ \"Android Stand-in Device\" ]", """
                { "name": "Bee", "components": [ { "type": "Shadow", "fields": { "shadowPrefab": { "prefab": "BlobShadow" } } } ] }
                """, "\"QualitySettings.level\","), SplashTests.FolderWithExpansionFile());

            Assert.Contains("Setting quality level: 0", output);
            Assert.Contains("QualitySettings.level = 0", output);
            Assert.Contains("QualityManager.ShadowSettings = NO_SHADOW", output);
            Assert.DoesNotContain("BlobShadow(Clone)", output);
        }
    }
}
