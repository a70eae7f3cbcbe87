/*
 * Element notified when pushed onto a stack, activated, deactivated and popped.
 */
namespace MideTra.Collections
{
	public interface ISmartStackElement
	{
		void OnPushed(object stack);
		void OnActivated();
		void OnDeactivated();
		void OnPopped();
	}
}
