/*
 * Holds inspector settings for a character's projected shadow; the component has no behaviour of
 * its own.
 */
using UnityEngine;

public class CharacterShadow : MonoBehaviour
{
    public GameObject target;
    public float lightness = 0.9f;
    public float castingDistance = 1f;
    public Shader characterShader;
    public Shader shadowProjector;
    public Texture fadeoutTexture;
    public LayerMask extraIgnoreMask = 0;
    public int textureSize = 128;
}
