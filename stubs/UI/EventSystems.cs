// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, the EventSystem's selection, PointerEventData.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // As in Unity: the first enabled EventSystem.
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores it; Unity's also sends deselect and select events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void OnEnable() => enabledSystems.Add(this);
        private void OnDisable() => enabledSystems.Remove(this);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
}
