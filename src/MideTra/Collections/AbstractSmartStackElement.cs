/*
 * Base for stack elements that need to know their stack: Stack is set by OnPushed and cleared by
 * OnPopped. Subclasses override the calls they need and call base.
 */
namespace MideTra.Collections
{
	public abstract class AbstractSmartStackElement : ISmartStackElement
	{
		public object Stack { get; private set; }

		public virtual void OnPushed(object stack)
		{
			Stack = stack;
		}

		public virtual void OnActivated()
		{
		}

		public virtual void OnDeactivated()
		{
		}

		public virtual void OnPopped()
		{
			Stack = null;
		}
	}
}
