/*
 * Lets code attach one click callback to any GameObject: Get reuses or adds the component, and the
 * event system's OnPointerClick passes the clicked object to onClick when one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalledex
{
    /// <summary>
    /// Passes pointer clicks on its GameObject to onClick.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public delegate void PointerHandler(GameObject go);

        public PointerHandler onClick;

        public static EventTrigger Get(GameObject go)
        {
            return Util.GetOrAddComponent<EventTrigger>(go);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick(gameObject);
            }
        }
    }
}
