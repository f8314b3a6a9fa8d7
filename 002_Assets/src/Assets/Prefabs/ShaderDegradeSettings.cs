using UnityEngine;

public class ShaderDegradeSettings : MonoBehaviour
{
    public static bool ignoreStart = false;

    public bool HasStarted { get; private set; }

    void Start()
    {
        if (ignoreStart)
            return;

        ForceStart();
    }

    public void ForceStart()
    {
        HasStarted = true;
    }
}
