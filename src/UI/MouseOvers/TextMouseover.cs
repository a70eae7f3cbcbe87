/*
 * Tooltip behaviours: TextMouseover builds its tooltip from a prefab chosen by a virtual property,
 * then fills its Text child with the localized string named by a TextMouseOverContext on the
 * hovered object. TextMouseoverHotels only swaps that prefab, and MouseOverTriggerForDropdowns
 * keeps a tooltip from showing over an open dropdown.
 */
using Game.Services;
using Game.UI;
using Game.Util;
using TMPro;
using UnityEngine;

namespace Game.UI.MouseOvers {
    public class TextMouseover : BaseMouseOver {
        public TextMouseover() {
        }

        public virtual UIPrefab MouseoverPrefabType { get { return UIPrefab.TextMouseover; } }

        protected override GameObject CreateGameObject() {
            return UIUtil.MakeUIPrefab(MouseoverPrefabType);
        }

        /// <summary>
        /// Does nothing when the context object has no TextMouseOverContext, so the tooltip keeps
        /// whatever text it already had.
        /// </summary>
        public override void RefreshGameObject() {
            var context = this.context.GetComponent<TextMouseOverContext>();

            if (context != null) {
                var key = context.lockey;
                var text = Loc.Get(key);
                var txt = UIUtil.GetTextMesh(go, "Text");
                txt.text = text;
            }
        }
    }

    public class TextMouseoverHotels : TextMouseover {
        public TextMouseoverHotels() {
        }

        public override UIPrefab MouseoverPrefabType { get { return UIPrefab.TextMouseoverHotels; } }
    }

    public class MouseOverTriggerForDropdowns : MouseOverTrigger {
        public MouseOverTriggerForDropdowns() {
        }

        public override void Refresh() {
            // Unity's Dropdown adds a child named Dropdown List while its list is open, so finding
            // it means open; an open list hides a showing tooltip instead of refreshing it.
            var isDropdownOpen = gameObject.transform.Find("Dropdown List") != null;

            if( isDropdownOpen ) {
                if (showing) {
                    OnPointerExit(null);
                }
            } else {
                base.Refresh();
            }
        }
    }

    public class TextMouseOverContext : MonoBehaviour {
        public string lockey;
    }
}
