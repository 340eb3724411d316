/*
 * Stand-in for Unity: the event system and the few UI controls the game uses. Each frame the
 * EventSystem activates the first input module that is supported and should activate, and lets
 * it process; handlers are reached through ExecuteEvents. A Button clicks on submit and selects
 * its explicit neighbour on move.
 */
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector;
        public MoveDirection moveDir;
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IMoveHandler> moveHandler { get { return (h, d) => h.OnMove((AxisEventData)d); } }
        public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }
        public static EventFunction<ICancelHandler> cancelHandler { get { return (h, d) => h.OnCancel(d); } }

        /// <summary>Calls the functor on each active handler of type T on target; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour) || (h as Behaviour).enabled).ToList();
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject firstSelectedGameObject;
        public GameObject currentSelectedGameObject { get; private set; }
        BaseInputModule currentModule;

        /// <summary>
        /// Only the selection is stored here; unlike Unity, no deselect or select events are sent
        /// to the old or new object.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { SetSelectedGameObject(selected); }

        void OnEnable() { current = this; }

        void OnDisable() { if (current == this) current = null; }

        void Update()
        {
            var module = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsModuleSupported() && m.ShouldActivateModule());
            if (module == null) return;
            if (module != currentModule)
            {
                if (currentModule != null) currentModule.DeactivateModule();
                currentModule = module;
                module.ActivateModule();
            }
            module.Process();
        }
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual bool IsModuleSupported() { return true; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }

        protected BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }

        protected AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData(eventSystem) { moveVector = new Vector2(x, y), moveDir = MoveDirection.None };
            if (data.moveVector.sqrMagnitude < moveDeadZone * moveDeadZone) return data;
            if (Mathf.Abs(x) > Mathf.Abs(y)) data.moveDir = x > 0 ? MoveDirection.Right : MoveDirection.Left;
            else data.moveDir = y > 0 ? MoveDirection.Up : MoveDirection.Down;
            return data;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public struct Navigation
    {
        public Button selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Button : MonoBehaviour, IMoveHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public Navigation navigation;

        /// <summary>
        /// Unity's Button clicks only while active and interactable; this one invokes onClick on
        /// every submit it receives.
        /// </summary>
        public void OnSubmit(BaseEventData eventData) { onClick.Invoke(); }

        public void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir == MoveDirection.Up ? navigation.selectOnUp
                : eventData.moveDir == MoveDirection.Down ? navigation.selectOnDown
                : eventData.moveDir == MoveDirection.Left ? navigation.selectOnLeft
                : eventData.moveDir == MoveDirection.Right ? navigation.selectOnRight : null;
            if (next != null) eventData.eventSystem.SetSelectedGameObject(next.gameObject);
        }
    }
}
