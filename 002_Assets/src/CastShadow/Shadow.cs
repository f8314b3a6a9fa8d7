using UnityEngine;
using System;

/// <summary>
/// Shadow.
/// This class creates fake shadow underneath the character. The attached object should be the root of a game object structure including character.
/// This script spawns the prefab set in "shadowPrefab".
/// The root object of the prefab should be Shader projector and uses shader adopts fake shadow.
/// Since the script considers renderer and collider, it helps better expression.
/// </summary>
public class Shadow : MonoBehaviour
{
    /// <summary>
    /// The shadow is hidden whenever this transform's y drops below this height.
    /// </summary>
    private const float UnderGroundHeight = 0f;

    /// <summary>
    /// The shadow prefab.
    /// Shadow object, which you want to use.
    /// The root object should be Shader projector, and uses shader adopts fake shadow.
    /// </summary>
    public GameObject shadowPrefab;
    /// <summary>
    /// furthers the clip plane.
    /// The distance to determine shadow projector's far clip plane. In a word, determine the shadow's projecting area.
    /// </summary>
    public float farClipPlane = 2;
    /// <summary>
    /// extra size for shadow
    /// helps extra shadow size
    /// </summary>
    public float extraSize = 0.0f;

    /// <summary>
    /// determines shadow height which makes shadow rise above the ground.
    /// </summary>
    public float height = 0.3f;
    /// <summary>
    /// size scale of shadow size.
    /// The variable to scale static size scale.
    /// </summary>
    public float sizeScale = 1;

    /// <summary>
    /// If we do deep characters it needs high fidelity shadows to give some context depth.
    /// </summary>
    public bool highQuality = false;
    /// <summary>
    /// In a world were deep is possible, the shadows need to fade off
    /// </summary>
    public Texture highQualityFadeoutTexture;
    /// <summary>
    /// In high quality mode, the shadow is projected from this distance.
    /// </summary>
    public float highQualityDistance = 1;
    /// <summary>
    /// In high quality mode, the shadow is lightened or darkened based on this value.
    /// </summary>
    public float highQualityLightness = 0.9f;
    /// <summary>
    /// In high quality mode, this layer mask specifies objects which are always ignored while projecting shadow.
    /// </summary>
    public LayerMask highQualityIgnoreMask = 0;
    /// <summary>
    /// The resolution of the rendered shadow texture.
    /// </summary>
    public int highQualityTextureSize = 128;

    private GameObject shadowObj;
    private Renderer[] renderers;

    private bool shadowEnabled = true;

    [SerializeField]
    private Shader characterShader;
    [SerializeField]
    private Shader shadowProjector;

    /// <summary>
    /// High quality needs both the flag and FULL_SHADOW. SIMPLE_SHADOW always gets the projector,
    /// even with highQuality set. Any other mode disables the component, so Update and LateUpdate
    /// stop running.
    /// </summary>
    void Start()
    {
        var shadowSetting = QualityManager.ShadowSettings;

        if (highQuality && shadowSetting == QualityManager.ShadowMode.FULL_SHADOW)
        {
            SetupHighQalityShadow();
        }
        else if (shadowSetting == QualityManager.ShadowMode.SIMPLE_SHADOW)
        {
            SetupLowQualityShadow();
        }
        else
        {
            enabled = false;
        }

    }

    void Update()
    {
        if (!this.shadowEnabled)
            return;

        if (shadowObj != null) {
            // Squared distances avoid a square root; a shadow distance of 50 compares against
            // 2500.
            float distancef = QualitySettings.shadowDistance;
            distancef *= distancef;
            var camera = Camera.main;

            // With no main camera, the distance is measured from the world origin.
            Vector3 cameraPos = Vector3.zero;
            if (camera != null) {
                cameraPos = camera.transform.position;
            }
            float distanceObj = (transform.position - cameraPos).sqrMagnitude;

            if (distanceObj <= distancef)
            {
                if (transform.position.y < UnderGroundHeight)
                {
                    if (shadowObj.activeSelf)
                    {
                        shadowObj.SetActive(false);
                    }
                }
                else
                {
                    if (!shadowObj.activeSelf)
                    {
                        shadowObj.SetActive(true);
                    }
                }

            }
            else
            {
                if (shadowObj.activeSelf)
                {
                    shadowObj.SetActive(false);
                }
            }
        }
    }

    void LateUpdate()
    {
        if (!this.shadowEnabled)
            return;

        // Runs after animation has moved the renderers, so the projector is recentred under them
        // on x and z each frame. It keeps its own local y.
        if (shadowObj != null && shadowObj.activeInHierarchy && !highQuality)
        {
            if (renderers != null && renderers.Length > 0)
            {
                // The first renderer seeds the bounds, so the zero-sized placeholder at the origin
                // never gets encapsulated.
                Bounds rendererBounds = new Bounds(Vector3.zero, Vector3.zero);
                for (int index = 0; index < renderers.Length; ++index)
                {
                    if (index == 0)
                    {
                        rendererBounds = renderers[0].bounds;
                    }
                    else
                    {
                        rendererBounds.Encapsulate(renderers[index].bounds);
                    }
                }
                Vector3 rendererCenter = rendererBounds.center;
                rendererCenter = transform.InverseTransformPoint(rendererCenter);
                float shadowPosY = shadowObj.transform.localPosition.y;
                shadowObj.transform.localPosition = new Vector3(rendererCenter.x, shadowPosY, rendererCenter.z);
            }
        }
    }
    
    // The shadow should only render when there is a camera looking at him,
    // so we have to deactivate the camera that draws it. If you have many camera, you must take care of that.
    // Re-activate the camera so shadows are rendered
    public void ActivateRealtime()
    {
        if(highQuality && shadowObj != null)
        {
            Camera camera = shadowObj.GetComponentInChildren<Camera>();
            if(camera != null)
            {
                camera.enabled = true;
            }
        }   
    }

    // Deactivate the camera.
    // This noticeably improves fps.
    public void DeactivateRealtime()
    {
        if(highQuality && shadowObj != null)
        {
            Camera camera = shadowObj.GetComponentInChildren<Camera>();
            if(camera != null)
            {
                camera.enabled = false;
            }
        }   
    }

    public void EnableShadow()
    {
        this.shadowEnabled = true;

        if (shadowObj != null)
        {
            shadowObj.SetActive(true);
        }
    }

    /// <summary>
    /// Clearing shadowEnabled also stops Update from switching the shadow back on by distance.
    /// </summary>
    public void DisableShadow()
    {
        this.shadowEnabled = false;

        if (shadowObj != null)
        {
            shadowObj.SetActive(false);
        }
    }

    /// <summary>
    /// Needs an object at /Systems/CharacterLight. The shadow is parented to that object, not to
    /// this character. Without it, this falls back to the projector shadow.
    /// </summary>
    private void SetupHighQalityShadow() {
        var shadowOriginObject = GameObject.Find("/Systems/CharacterLight");

        if (shadowOriginObject != null)
        {
            shadowObj = new GameObject("Shadow(" + name + ")", new Type[] { typeof(CharacterShadow) });
            shadowObj.transform.parent = shadowOriginObject.transform;
            shadowObj.transform.localPosition = Vector3.zero;
            shadowObj.transform.localRotation = Quaternion.identity;

            // Texture size is the base times the cascade count, capped at 1024 or at the base if
            // larger. For example, 128 with 4 cascades gives 512, and 512 with 4 cascades gives
            // 1024.
            var textureSize = Mathf.Min(highQualityTextureSize * QualitySettings.shadowCascades, Mathf.Max(highQualityTextureSize, 1024));

            var characterShadow = shadowObj.GetComponent<CharacterShadow>();
            characterShadow.castingDistance = highQualityDistance;
            characterShadow.target = this.gameObject;
            characterShadow.lightness = highQualityLightness;
            characterShadow.extraIgnoreMask = highQualityIgnoreMask;
            characterShadow.textureSize = textureSize;
            characterShadow.fadeoutTexture = highQualityFadeoutTexture;
            characterShadow.characterShader = characterShader;
            characterShadow.shadowProjector = shadowProjector;

        }
        else
        {
            Debug.LogWarning("Unable to find CharacterLight in scene! Unable to use high quality shadows.");
            SetupLowQualityShadow();
        }

    }

    private void SetupLowQualityShadow() {
        // Without a prefab, shadowObj stays null and the shadow logic in Update and LateUpdate
        // does nothing.
        if (shadowPrefab == null)
        {
            return;
        }

        //Ignore any sizing because it can shrink too much on device scaling and look terrible
        float scaleX = transform.localScale.x;
        float scaleY = transform.localScale.y;

        // Falls back to 1 only when both axes are under 0.01.
        if (scaleX < 0.01f && scaleY < 0.01f)
        {
            scaleX = 1;
            scaleY = 1;
        }


        shadowObj = Instantiate(shadowPrefab);
        shadowObj.transform.parent = transform;
        // Dividing by the parent's y scale keeps the offset at height in world units. With a
        // height of 0.3 and a scale of 2, the local offset is 0.15.
        shadowObj.transform.localPosition = new Vector3(0, (height/scaleY), 0);
        shadowObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
        shadowObj.transform.localScale = Vector3.zero;

        // The prefab root must carry a Projector.
        Projector obj_projector = shadowObj.GetComponent<Projector>();

        //determination of shadow size, if there is collider, determines shadow's size.
        float determinantRadius = 0.7f;
        if (GetComponent<Collider>() != null)
        {
            if (GetComponent<Collider>() is CapsuleCollider)
            {
                determinantRadius = (GetComponent<Collider>()as CapsuleCollider).radius;
            }
            else if(GetComponent<Collider>() is CharacterController) 
            {
                determinantRadius = (GetComponent<Collider>() as CharacterController).radius;
            }
            else if(GetComponent<Collider>() is SphereCollider)
            {
                determinantRadius = (GetComponent<Collider>()as SphereCollider).radius;
            }
            else if (GetComponent<Collider>() is BoxCollider)
            {
                // A box uses 40% of its diagonal; a unit cube gives 1.732 * 0.4 ≈ 0.69.
                determinantRadius = (GetComponent<Collider>()as BoxCollider).size.magnitude * 0.4f;
            }
        }

        // For example, radius 0.5 * scaleX 2 * sizeScale 1 + extraSize 0.1 gives an orthographic
        // size of 1.1.
        determinantRadius *= scaleX * sizeScale;
        determinantRadius += extraSize;
        obj_projector.orthographicSize = determinantRadius;

        obj_projector.farClipPlane = farClipPlane;
        // Keeps the character's own layer and the ignore mask out of the projection, so the shadow
        // is not drawn on the character itself.
        obj_projector.ignoreLayers |= (1 << gameObject.layer) | highQualityIgnoreMask;

        renderers = GetComponentsInChildren<Renderer>();
    }
}
