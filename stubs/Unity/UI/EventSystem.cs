// Stand-in for UnityEngine.EventSystems: the EventSystem that keeps the selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem instance;

        /// <summary>
        /// This stub makes an EventSystem on first read; in Unity, current stays null until an
        /// EventSystem is enabled.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return instance;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }
    }
}
