/*
 * Client-side player layer on top of PlayerBase. It reads ground data from a GroundTracker and, in
 * the free-move, track or path-find states, turns the visible avatar toward the tracker's
 * rotation. It also keeps tinting helpers for the avatar's renderers. OnAvatarAttach runs after an
 * avatar is selected and rebuilds the renderer and default-colour caches that the colour methods
 * and ColorFade index in parallel. It then reloads equipment.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using System.Collections;
namespace RenvoVex
{
    public class PlayerClient : PlayerBase
    {
        /// <summary>
        /// Degrees per second; at 60 fps the avatar turns at most about 1.67 degrees per frame.
        /// </summary>
        const float RotationMaxDelta = 100f;

        private GroundTracker groundTracker;

        public PlayerAvatar avatar;

        /// <summary>
        /// Parallel to defaultColors by index; entries whose material has no _Color are set to null
        /// and are skipped by every colour method.
        /// </summary>
        private Renderer[] renderers;
        private Color[] defaultColors;

        public string playerName { get; protected set; }

        public GroundTypes onGroundType
        {
            get { return groundTracker != null ? groundTracker.GroundType : GroundTypes.Unknown; }
        }

        public bool isSlippery
        {
            get { return groundTracker != null ? groundTracker.IsSlippery : false; }
        }

        public Vector3 slipperyDirection
        {
            get { return groundTracker != null ? groundTracker.SlipperyDirection : Vector3.zero; }
        }

        protected void Awake()
        {
            base.Awake();
            avatar = GetComponent<PlayerAvatar>();
            groundTracker = GetComponent<GroundTracker>();
        }

        void OnDestroy()
        {
        }

        public override void OnAvatarAttach()
        {
            renderers = GetComponentsInChildren<Renderer>();
            defaultColors = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so later colour
                // writes affect only this avatar.
                if (renderers[i].material.HasProperty("_Color"))
                {
                    defaultColors[i] = renderers[i].material.color;
                }
                else
                {
                    renderers[i] = null;
                    defaultColors[i] = Color.white;
                }
            }

            RefetchCharacterComponents();
            if (characterEquip != null)
            {
                characterEquip.Reload();
            }
        }

        protected void UpdateClientPlayer()
        {
            var refreshRotation = InState<PlayerStateFree>() || InState<FarmPlayerTrack>() || InState<FarmPlayerPathFind>();
            if (avatar != null && refreshRotation && groundTracker != null)
            {
                var trans = avatar.current.transform;
                trans.localRotation = Quaternion.RotateTowards(trans.localRotation, groundTracker.AvatarRotation, RotationMaxDelta * Time.deltaTime);
            }
        }

        IEnumerator ColorFade()
        {
            if (renderers == null || defaultColors == null)
                yield break;

            var beginColors = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                {
                    var currColor = renderers[i].material.color;
                    beginColors[i] = currColor;
                }
            }

            // t rises by deltaTime / 4, so the fade takes about four seconds. Passing 1 - t runs
            // the weight from 1 down to 0, moving colours from beginColors back to defaultColors
            // and _ColorAmount from 0.6 to 0. The final call lands exactly on 0.
            for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / 4.0f)
            {
                SetMaterialColor(beginColors, 1.0f - t);
                yield return null;
            }
            SetMaterialColor(beginColors, 0.0f);
        }

        protected void SetMaterialColor(Color color)
        {
            if (renderers == null)
                return;

            foreach (var ren in renderers)
            {
                if (ren != null)
                {
                    foreach (var mat in ren.materials)
                    {
                        mat.color = color;
                        if (mat.HasProperty("_ColorAmount"))
                        {
                            // 0.6 is the value the weighted overload writes at weight 1, so a fade
                            // that starts after this call begins at this tint.
                            mat.SetFloat("_ColorAmount", 0.6f);
                        }
                    }
                }
            }
        }

        protected void SetMaterialColor(Color[] colors, float t)
        {
            if (renderers == null)
                return;

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                {
                    foreach (var mat in renderers[i].materials)
                    {
                        // Materials with _ColorAmount only have that amount scaled. Others blend
                        // between the cached default and colors[i], and that pair is shared by all
                        // materials of the renderer.
                        if (mat.HasProperty("_ColorAmount"))
                        {
                            mat.SetFloat("_ColorAmount", t * 0.6f);
                        }
                        else
                        {
                            mat.color = Color.Lerp(defaultColors[i], colors[i], t);
                        }
                    }
                }
            }
        }
    }
}
