// Stand-in for Unity's event system types (not Unity); StandIn.Click delivers a click.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class PointerEventData
	{
		internal PointerEventData()
		{
		}
	}
}
