using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Assets;
using UnityObject = UnityEngine.Object;
using UnityEngine;

namespace Game.Session.Entities.Components {

    /// <summary>
    /// Placeholder office part: it subscribes to entity events but does nothing for enable or
    /// disable yet.
    /// </summary>
    public class OfficeComponent : BaseComponent {
        public OfficeComponent() {
        }

        public OfficeConfig config {
            get {
                return _baseConfig as OfficeConfig;
            }
        }

        public override void OnAfterCreated(Entity entity, BaseConfig config) {
            base.OnAfterCreated(entity, config);
            // Subscribed on creation and removed in OnBeforeDestroyed, so the handler never
            // outlives the component.
            entity.events.Add(OnEntityEvent);
        }

        public override void OnBeforeDestroyed() {
            entity.events.Remove(OnEntityEvent);
            base.OnBeforeDestroyed();
        }

        private void OnEntityEvent(EntityEventType type) {
            switch (type) {
            case EntityEventType.EntityEnabled:
            case EntityEventType.EntityDisabled:
                break;
            }
        }
    }

}
