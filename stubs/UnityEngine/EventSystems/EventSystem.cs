// Stand-in for the Unity engine: the event system (holds the current selection; no pointer events).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        public static EventSystem current
        {
            get => s_current != null && s_current.isActiveAndEnabled ? s_current : (s_current = FindFirstObjectByType<EventSystem>());
            set => s_current = value;
        }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }
        public void SetSelectedGameObject(GameObject selected)
        {
            alreadySelecting = true;
            currentSelectedGameObject = selected;
            alreadySelecting = false;
        }
    }
}
