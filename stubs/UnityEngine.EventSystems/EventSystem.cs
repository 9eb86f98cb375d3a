// Stand-in for Unity's UnityEngine.EventSystems: the current event system (a selection is not kept), event data and UIBehaviour.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _enabled = new List<EventSystem>();

        static EventSystem() { EngineHost.OnReset(_enabled.Clear); }

        // The most recently enabled event system.
        public static EventSystem current => _enabled.Count > 0 ? _enabled[_enabled.Count - 1] : null;

        public void SetSelectedGameObject(GameObject selected)
        {
        }

        protected virtual void OnEnable()
        {
            _enabled.Remove(this);
            _enabled.Add(this);
        }

        protected virtual void OnDisable() { _enabled.Remove(this); }
    }
}
