// Stand-in for Unity's UI Selectable and Button (UnityEngine.UI): interactable, selection through the EventSystem and
// the onClick event are real; there is no pointer input on UI, so clicks come only from onClick.Invoke() (the
// input script's "click" entry).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        /// <summary>
        /// Only stores the flag; Unity also deselects it when turned off.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }
}
