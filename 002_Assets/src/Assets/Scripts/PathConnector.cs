using UnityEngine;

/// <summary>
/// Picks a next Track at random from paths, or returns null when paths is empty.
/// </summary>
public class PathConnector : MonoBehaviour {

    public Track[] paths;

    public Track GetRandomPath() {
        if (paths.Length > 1) {
            // The integer Random.Range excludes its upper bound, so every index is reachable.
            return paths[Random.Range(0, paths.Length)];
        }
        if (paths.Length == 1) {
            return paths[0];
        }
        return null;
    }
}
