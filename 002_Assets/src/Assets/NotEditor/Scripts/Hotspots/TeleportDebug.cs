/*
 * Serialized data pairing keys with area keys, alongside a Map reference; it has no behaviour of
 * its own.
 */
using UnityEngine;

public class TeleportDebug : MonoBehaviour
{
    public Map map;

    [System.Serializable]
    public class TeleportBind
    {
        public KeyCode bind;
        public string areaKey;
    }

    public TeleportBind[] binds;
}
