/*
 * Stores serialized shore-generation settings only: texture, material index, size, width, height
 * limit and ground layers.
 */
using UnityEngine;

public class OceanShoreGenerator : MonoBehaviour {

    public Texture2D shoreMapTex;

    public int materialIndex;

    public int shoreTexSize = 512;

    public float effectiveWidth = 1f;

    public float shoreMaxHeight = 5f;

    /// <summary>
    /// -1 sets every bit, so all layers count as ground by default.
    /// </summary>
    public LayerMask groundLayers = -1;
}
