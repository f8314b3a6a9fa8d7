/*
 * A hunt behaviour whose catch bites the hunted nemie, provided that nemie has a ChangeMeshHelper.
 * The bite fires the bite trigger, swaps the victim's mesh, attaches spawnPrefab to a bone,
 * applies the configured defines, stops a random flee and ends the behaviour early. A catch on a
 * nemie without the helper only does what the base class does.
 */
using UnityEngine;

public class NemieBiteBehaviour : NemieHuntBehaviour
{
    public GameObject spawnPrefab;
    public string biteTriggerName = "CustomTrigger";
    public float meDefineTime;
    public float otherDefineTime;

    public string spawnBoneName = string.Empty;
    public string meDefineOnBite = string.Empty;
    public string otherDefineOnBite = string.Empty;

    protected override void CatchedOther()
    {
        base.CatchedOther();

        ChangeMeshHelper cmh = other.GetComponentInChildren<ChangeMeshHelper>();
        if (cmh != null)
        {
            Animator animator = me.GetComponentInChildren<Animator>();
            if (animator != null)
                animator.SetTrigger(biteTriggerName);

            cmh.ChangeMesh();

            SpawnThePrefab();
            if (!string.IsNullOrEmpty(meDefineOnBite))
                me.AddDefine(meDefineOnBite, true, meDefineTime);
            if (!string.IsNullOrEmpty(otherDefineOnBite))
                other.AddDefine(otherDefineOnBite, true, otherDefineTime);
            if (otherFleeing != null && otherFleeing is NemieRandomFleeBehaviour)
                (otherFleeing as NemieRandomFleeBehaviour).Stop = true;

            earlyCancel = true;
        }
    }

    void SpawnThePrefab()
    {
        if (spawnPrefab != null)
        {
            Transform rotMyPuppet = null;
            if (!string.IsNullOrEmpty(spawnBoneName))
                rotMyPuppet = transform.Search(spawnBoneName);
            if (rotMyPuppet == null)
                rotMyPuppet = transform;

            GameObject go = Instantiate(spawnPrefab);
            // The copy has no parent yet, so the local pose read here is the prefab's own.
            // Reapplying it after parenting turns those values into offsets from the bone.
            Vector3 prefLP = go.transform.localPosition;
            Quaternion prefLR = go.transform.localRotation;
            Vector3 prefLS = go.transform.localScale;
            go.transform.parent = rotMyPuppet;
            go.transform.localPosition = prefLP;
            go.transform.localRotation = prefLR;
            go.transform.localScale = prefLS; 
        }
    }
}
