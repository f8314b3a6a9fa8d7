/*
 * Holds the visible avatar model under this object. Select swaps in a new prefab instance with
 * zeroed local position and rotation and then notifies PlayerBase. SetCurrent only records an
 * object.
 */
using UnityEngine;
namespace RenvoVex
{
    public class PlayerAvatar : MonoBehaviour
    {
        public GameObject current;

        public void SetCurrent(GameObject avatar)
        {
            current = avatar;
        }

        public void Select(GameObject prefabAvatar)
        {
            if (current != null)
            {
                // Deactivating first hides the old model at once, since Destroy only takes effect
                // at the end of the frame.
                current.SetActive(false);
                Destroy(current);
            }

            current = GameObject.Instantiate(prefabAvatar);
            current.transform.parent = transform;
            current.transform.localPosition = Vector3.zero;
            current.transform.localRotation = Quaternion.identity;

            var @base = GetComponent<PlayerBase>();
            if(@base != null)
            {
                @base.OnAvatarAttach();
            }
        }
    }
}
