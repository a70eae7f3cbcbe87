/*
 * Holds a dialog model, set once at construction, for a view whose subclasses create, initialize,
 * release and destroy its GameObject under a parent.
 */
using Game.Session;
using UnityEngine;

namespace Game.UI
{
    public abstract class BaseDialogView<T> where T : IDialogModel
    {
        public BaseDialogView(T model)
        {
            this.model = model;
        }

        public T model { get; private set; }
        public abstract void CreateAndInitGameObject(GameObject parent);
        public abstract void ReleaseAndDestroyGameObject();
    }
}
