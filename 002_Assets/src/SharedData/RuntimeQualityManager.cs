/*
 * Exposes the QualityManager and DeviceQualityLookup assets through a static instance and allows
 * only one live manager.
 */
using UnityEngine;

public class RuntimeQualityManager : MonoBehaviour
{
    public static RuntimeQualityManager instance;

    public QualityManager qualityManager;
    public DeviceQualityLookup deviceQualityLookup;

    void Awake()
    {
        if ( instance == null)
        {
            instance = this;
        }
        else
        {
            string message = "There can only be one RuntimeQualityManager present in the scene.";
            // A second manager's Awake throws rather than replacing the existing instance.
            throw new System.Exception( message );
        }
    }

    void Destroy()
    {
        if ( instance == this )
        {
            instance = null;
        }
    }
}
