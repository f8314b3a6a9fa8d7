// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): keeps the current system and the selected object;
// no UI is laid out on screen, so the pointer is never over it.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        GameObject selected;

        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }
        public bool IsPointerOverGameObject() { return false; }

        protected virtual void OnEnable() { current = this; }

        protected virtual void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
