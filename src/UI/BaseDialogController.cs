/*
 * Holds a dialog model, set once at construction, for a controller whose subclasses create and
 * release its GameObject under a parent.
 */
using Game.Session;
using UnityEngine;

namespace Game.UI
{
    public abstract class BaseDialogController<T> where T : IDialogModel
    {

        public BaseDialogController(T model)
        {
            this.model = model;
        }

        /// <summary>
        /// The setter is private, so the model cannot change after construction.
        /// </summary>
        public T model { get; private set; }

        public abstract void InitializeGameObject(GameObject parent);
        public abstract void ReleaseGameObject();
    }
}
