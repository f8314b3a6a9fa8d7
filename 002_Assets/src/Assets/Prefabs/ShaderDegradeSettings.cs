/*
 * Sets hasStarted in Start, or only through ForceStart while the static ignoreStart flag is true.
 */
using UnityEngine;

public class ShaderDegradeSettings : MonoBehaviour
{
    public static bool ignoreStart = false;

    private bool hasStarted;

    void Start()
    {
        if (ignoreStart)
            return;

        ForceStart();
    }

    public void ForceStart()
    {
        hasStarted = true;
    }
}
