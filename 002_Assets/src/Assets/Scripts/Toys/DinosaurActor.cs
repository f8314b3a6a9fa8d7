/*
 * Shows one growth stage of a dinosaur by spawning that stage's prefab as a child of this object.
 * Stage 0 is spawned on Start. Switching stage destroys the previous instance first, so at most
 * one stage model exists at a time. The name is kept in a serialized field and read through
 * DinoName.
 */
using UnityEngine;

public class DinosaurActor : MonoBehaviour
{
    private const string NO_NAME_SET = "NO_NAME_SET";

    [SerializeField, Tooltip("The list of growth stages the dinosaur will go through, from element 0 and up.")]
    private GameObject[] dinosaurPrefabs;

    [SerializeField, Tooltip("The name of this dinosaur. The name will be the data cell name in the save file as well as the Object Tracker name.")]
    private string dinosaurName = NO_NAME_SET;

    private GameObject currentDinosaur;


    public string DinoName { get { return dinosaurName; } }

    private void Start() {
        SetGrowthStage(0);
    }

    private void SetGrowthStage(int stage) {
        // An empty list is logged as an error. An out-of-range stage is ignored silently and
        // leaves the current model in place.
        if (dinosaurPrefabs.Length <= 0) {
            Debug.LogError("Can't set growth stage of +" + gameObject.name + ", prefab list is empty.", this);
            return;
        }
        if (stage < 0 || stage >= dinosaurPrefabs.Length) {
            return;
        }
        if (currentDinosaur != null) {
            Destroy(currentDinosaur);
        }
        GameObject prefab = dinosaurPrefabs[stage];
        GameObject spawned = Instantiate(prefab, transform.position, transform.rotation);
        // The model is parented after Instantiate, then given the prefab's own local scale so it
        // scales with this object.
        spawned.transform.parent = transform;
        spawned.transform.localScale = prefab.transform.localScale;
        currentDinosaur = spawned;
    }
}
