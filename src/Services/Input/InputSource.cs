/*
 * Base class for input sources: Initialize stores the owning InputService, Release drops it, and
 * each subclass implements Update, which returns a bool.
 */
namespace Game.Services.Input
{
    internal abstract class InputSource
    {
        protected InputService _service;

        public virtual void Initialize(InputService service)
        {
            _service = service;
        }

        public virtual void Release()
        {
            _service = null;
        }

        public abstract bool Update();
    }
}
