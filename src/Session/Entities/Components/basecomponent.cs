using Game.Entities.Config;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Game.Session.Entities.Components {
public class BaseComponent : MonoBehaviour {
    protected Entity                     _entity;
    [SerializeField]
    protected BaseConfig                 _baseConfig;

    public Entity       entity                      { get { return _entity; } }

    public BaseComponent() {}

    public virtual void OnAfterCreated(Entity entity, BaseConfig config) {
        _entity         = entity;
        _baseConfig     = config;
    }

    public virtual void OnAfterEntityAdded(bool loaded) {}
    public virtual void OnBeforeEntityRemoved(bool shutdown) {}
    /// <summary>
    /// Cleared so a destroyed component keeps no reference to its entity or config.
    /// </summary>
    public virtual void OnBeforeDestroyed() {
        _baseConfig     = null;
        _entity         = null;
    }

}
}
