using UnityEngine;

/// <summary>
/// A hatching egg that sinks slowly until a short downward ray hits something. After aliveTime
/// seconds, or on the first player interaction, it hatches once. It spawns the optional baby turtle
/// prefab, sinks its egg model for about a second, and then destroys the whole object. removeEgg
/// marks hatching and stops a second hatch.
/// </summary>
public class TurtleEgg : InteractibleObject {

    public float aliveTime = 30f;

    private float aliveTimer;

    private float removeTimer;

    public Transform eggTransform;

    public GameObject babyTurtlePrefab;

    private bool removeEgg;

    private void Start() {
        aliveTimer = 0f;
        removeTimer = 0f;
        removeEgg = false;
    }

    private void Update() {
        if (!removeEgg) {
            if (!IsAtGround()) {
                // Falls at 0.5 units per second while nothing lies within 0.15 below its origin.
                transform.Translate(new Vector3(0f, -0.5f, 0f) * Time.deltaTime);
            }
            aliveTimer += Time.deltaTime;
            if (aliveTimer >= aliveTime) {
                removeEgg = true;
                if (babyTurtlePrefab != null) {
                    SpawnBabyTurtle();
                }
            }
        } else {
            removeTimer += Time.deltaTime;
            eggTransform.Translate(new Vector3(0f, -0.75f, 0f) * Time.deltaTime);
            // At 0.75 units per second, the egg model sinks about 0.75 before the object is
            // removed.
            if (removeTimer > 1f) {
                Object.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Returns false once hatching has begun, so a later interaction neither spawns another turtle
    /// nor runs the base handling.
    /// </summary>
    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos) {
        if (!removeEgg) {
            removeEgg = true;
            if (babyTurtlePrefab != null) {
                SpawnBabyTurtle();
            }
            return base.OnPlayerInteraction(playerObject, interactPos);
        }
        return false;
    }

    private bool IsAtGround() {
        // Hits any collider on any layer within 0.15 below the object's origin.
        return Physics.Raycast(new Ray(transform.position, Vector3.down), 0.15f);
    }

    private void SpawnBabyTurtle() {
        Object.Instantiate<GameObject>(babyTurtlePrefab, transform.position, Quaternion.identity);
    }
}
