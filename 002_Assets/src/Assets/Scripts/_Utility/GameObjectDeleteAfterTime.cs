using UnityEngine;

public class GameObjectDeleteAfterTime : MonoBehaviour
{
    public float destroyTime = 45.0f;
    private float aliveTimer;

    // Use this for initialization
    void Start()
    {
        aliveTimer = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        aliveTimer += Time.deltaTime;
        // Counts scaled time, so destroyTime 0 or less destroys the object on the first Update.
        if (aliveTimer >= destroyTime)
        {
            Destroy(gameObject);
        }
    }
}
