/*
 * A short-lived bubble projectile. Start launches it along its forward axis with an instant
 * velocity change, and each Update nudges it with a random unit-length force so it drifts. It pops
 * when the player interacts with it, when it hits something after popFromCollisionTime seconds
 * alive, or once automaticallyPopTime seconds have passed.
 */
using UnityEngine;

public class FishBubble : InteractibleObject
{
    public AudioClip popSound;
    private float aliveTimer;

    public GameObject popParticleEffect;

    public float initialForwardVelocity = 10f;
    public float popFromCollisionTime = 1f;
    public float automaticallyPopTime = 15f;
    public float randomForceAmount = 0.5f;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        Pop();
        return true;
    }

    protected void Start ()
    {
        aliveTimer = 0f;
        GetComponent<Rigidbody>().AddForce(transform.forward * initialForwardVelocity, ForceMode.VelocityChange);
    }

    protected void Update ()
    {
        aliveTimer += Time.deltaTime;

        if (aliveTimer >= automaticallyPopTime)
            Pop();

        GetComponent<Rigidbody>().AddForce(Random.onUnitSphere);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (aliveTimer >= popFromCollisionTime)
            Pop();
    }

    void Pop()
    {
        // Destroy takes effect at the end of the frame, so transform.position can still be read
        // for the sound and effect below.
        Destroy(gameObject);

        if (popSound != null)
            GlobalCustomSound.PlayClipAtPoint(popSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");

        if (popParticleEffect != null)
            Instantiate(popParticleEffect, transform.position, popParticleEffect.transform.rotation);
    }
}
