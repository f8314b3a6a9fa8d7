/*
 * Destroys its GameObject once lifeTime has counted down below zero while the timer is active. The
 * static methods act on whichever instance ran Awake most recently.
 */
using UnityEngine;

public class DestroyMe : MonoBehaviour
{
    private static DestroyMe me;
    public float lifeTime;
    private float lifeTimeLength;
    private bool timerActive;

    private void Awake() {
        me = this;
        // lifeTime itself is counted down, so its starting value is saved here for ResetTime.
        lifeTimeLength = lifeTime;
        timerActive = true;
    }

    void Update()
    {
        if (timerActive) {
            lifeTime -= Time.deltaTime;
            if (lifeTime < 0) {
                Destroy(gameObject);
            }
        }
    }
    public static void DestroyMeNow() {
        Destroy(me.gameObject);
    }

    public static void ResetTime() {
        me.lifeTime = me.lifeTimeLength;
    }

    public static void Active(bool timerActive) {
        me.timerActive = timerActive;
    }
}
