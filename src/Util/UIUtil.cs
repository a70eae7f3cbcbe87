using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IEnumerator = System.Collections.IEnumerator;

namespace Game.Util
{
    /// <summary>
    /// Static helpers for finding, creating, placing and laying out UI elements on the main canvas.
    /// </summary>
    public static class UIUtil
    {
        /// <summary>
        /// Reads EventSystem.current directly, so this assumes an EventSystem exists in the scene.
        /// </summary>
        public static bool IsInputOverUI => EventSystem.current.IsPointerOverGameObject();
        private static GameObject _mainCanvas;

        /* Find the top UI element, if any, under the mouse pointer (including any parent UI elements) */
        public static GameObject FindUIUnderPointer()
        {
            if (!IsInputOverUI)
                return null;

            // The raycast goes through every raycaster, and s_rays comes back sorted with the
            // topmost hit first. That is why index 0 is taken below.
            var eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;

            // raycast using the Graphics Raycaster and mouse click position
            EventSystem.current.RaycastAll(eventData, s_rays);

            GameObject result = null;
            if (s_rays.Count > 0)
                result = s_rays[0].gameObject;

            // s_rays is a shared static buffer reused between calls, so it is cleared here so the
            // next call starts empty.
            s_rays.Clear();

            return result;
        }

        /* Go up the UI element's hierarchy until we find a parent element that has a component */
        public static GameObject FindUIParentWithComponent<T>(GameObject child) where T : Component
        {
            var current = child;
            while(current != null)
            {
                if (current.GetComponent<T>() != null)
                    return current;
                // Walks up the hierarchy, stopping after the root, whose parent is null.
                current = current.transform.parent != null ? current.transform.parent.gameObject : null;
            }

            return null;
        }

        /// <summary>
        /// Adds the handler to the trigger entry for this event type, creating the entry if needed.
        /// The object must already have an EventTrigger; if not, the error is logged and nothing is
        /// added.
        /// </summary>
        public static void AddEventHandler(GameObject go, EventTriggerType type,
            UnityEngine.Events.UnityAction<BaseEventData> handler)
        {
            var entry = GetEventTriggerEntry(go, type);
            if (entry == null)
                return;

            entry.callback.AddListener(handler);
        }

        public static void RemoveEventHandler(GameObject go, EventTriggerType type,
            UnityEngine.Events.UnityAction<BaseEventData> handler)
        {
            var entry = GetEventTriggerEntry(go, type);
            if (entry == null)
                return;

            entry.callback.RemoveListener(handler);
        }

        public static void RemoveAllEventHandlers(GameObject go, EventTriggerType type)
        {
            var entry = GetEventTriggerEntry(go, type);
            if (entry == null)
                return;

            entry.callback.RemoveAllListeners();
        }

        private static EventTrigger.Entry GetEventTriggerEntry(GameObject go, EventTriggerType type)
        {
            var trigger = go.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                Logger.Error("Game object missing EventTrigger component: " + go);
                return null;
            }

            return GetEventTriggerEntry(trigger, type);
        }

        /// <summary>
        /// Reuses the first entry already registered for this event type. Creating one only when
        /// none exists keeps a single entry per type, so later calls to remove handlers find the
        /// same entry.
        /// </summary>
        private static EventTrigger.Entry GetEventTriggerEntry(EventTrigger trigger, EventTriggerType type)
        {
            foreach (var entry in trigger.triggers)
            {
                if (entry.eventID == type)
                {
                    return entry;
                }
            }

            var newentry = new EventTrigger.Entry();
            newentry.eventID = type;
            newentry.callback = new EventTrigger.TriggerEvent();
            trigger.triggers.Add(newentry);
            return newentry;
        }

        private static List<RaycastResult> s_rays = new List<RaycastResult>();

        /// <summary>
        /// Caches the object tagged MainCanvas. Unity's null check on a destroyed object makes this
        /// look the canvas up again after a scene change.
        /// </summary>
        public static GameObject FindCanvas()
        {
            if (_mainCanvas == null)
                _mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");

            return _mainCanvas;
        }

        /* Create a game object for the prefab with the given name */
        public static GameObject MakeUIPrefab(UIPrefab name)
        {
            // A prefab with no name entry returns null here. The overload with a parent then
            // returns null as well.
            var relpath = UIPrefabNames.Get(name);
            if (relpath == null)
            {
                return null;
            }

            var main = Resources.Load(relpath);

            if (main == null)
            {
                Logger.Error("Can't find prefab named: " + relpath);
                return null;
            }

            // The object is created at its stored transform, with no parent, so callers must
            // attach it to the canvas themselves.
            GameObject go = UnityEngine.Object.Instantiate(main) as GameObject;
            ForceRebuildTextLayoutImmediate(go);
            return go;
        }

        /* Create a UI prefab and put it in the canvas at the given layout plus an offset */
        public static GameObject MakeUIPrefab(UIPrefab name, GameObject parent, int dx = 0, int dy = 0)
        {
            // SetParent with worldPositionStays false keeps the prefab's local layout relative to
            // the new parent. The offset is applied after parenting, so it is in the parent's
            // local units.
            var go = MakeUIPrefab(name);
            if (go == null)
                return null;
            go.transform.SetParent(parent.transform, false);
            if (dx != 0 || dy != 0)
            {
                go.transform.localPosition += new Vector3(dx, dy, 0);
            }
            return go;
        }

        public static void ForceRebuildTextLayoutImmediate(GameObject go)
        {
        }

        public static void ForceRebuildLayoutImmediate(GameObject go)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(go.GetComponent<RectTransform>());
        }

        /* Put a game object on the canvas and position it using the given layout.
         * Use this when making individual/one-off dialog boxes etc */
        public static void AttachUIElement(GameObject canvas, GameObject panelgo, HLayout h, VLayout v)
        {
            panelgo.transform.SetParent(canvas.transform, false);
            PositionOnCanvas(canvas, panelgo, h, v);
        }

        /// <summary>
        /// Places the panel at an edge or at the center of the canvas, using canvas-local
        /// coordinates, so the center is (0,0). Example: on a 1920x1080 canvas with LEFT and TOP,
        /// the position is (-960, 540) plus (dx, dy). The panel's pivot decides which corner of the
        /// panel lands on that point.
        /// </summary>
        public static void PositionOnCanvas(GameObject canvas, GameObject panelgo, HLayout h, VLayout v, float dx=0f, float dy=0f)
        {
            var rt = canvas.GetComponent<RectTransform>();
            var canvassize = new Vector2(rt.rect.width / 2, rt.rect.height / 2);
            var x = h == HLayout.LEFT   ? -canvassize.x :
                     h == HLayout.RIGHT  ? canvassize.x : 0;
            var y = v == VLayout.BOTTOM ? -canvassize.y :
                     v == VLayout.TOP    ? canvassize.y : 0;
            panelgo.transform.localPosition = new Vector3(x+dx, y+dy, 0);
        }

        /* Destroy all child game objects here */
        public static void DestroyAllChildren(this GameObject go)
        {
            DestroyAllChildren(go.transform);
        }

        /// <summary>
        /// Children are detached before Destroy because Destroy only takes effect at the end of the
        /// frame. Without detaching, childCount would never drop and the loop would never end.
        /// Detaching also means code that runs in the same frame no longer sees the dying children.
        /// Removal starts from the last child.
        /// </summary>
        public static void DestroyAllChildren(this Transform tr)
        {
            while (tr.childCount > 0)
            {
                var child = tr.GetChild(tr.childCount - 1);
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void WalkChildren(this GameObject go, Action<Transform> action, bool recursive = true)
        {
            WalkChildren(go.transform, action, recursive);
        }

        public static void WalkChildren(this Transform tr, Action<Transform> action, bool recursive = true)
        {
            foreach (Transform child in tr)
            {
                action(child);
                if (recursive)
                    WalkChildren(child, action, true);
            }
        }

        /* Search a transform for a child that matches the given name. Used instead of
         * Find() cause that doesn't support recursive search. */
        public static Transform FindChild(this Transform tr, string name, bool recursive)
        {
            var result = tr.Find(name);
            if (result != null)
                return result;

            if (recursive)
            {
                foreach(Transform child in tr)
                {
                    result = FindChild(child, name, recursive);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /* Search a transform for a child that matches the given predicate. Like Transform.Find() but with more options. */
        public static Transform FindChild(this Transform tr, Predicate<Transform> predicate, bool recursive)
        {
            foreach (Transform child in tr)
            {
                if (predicate(child))
                    return child;

                if (recursive)
                {
                    var result = FindChild(child, predicate, recursive);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /* Convenience methods for getting objects/components under a game object. So far, stupid and unnecessary. */
        public static GameObject GetChild(this GameObject dialog, string name)
        {
            // These helpers do not check for null. A missing name throws NullReferenceException on
            // the call to .gameObject.
            return dialog.transform.Find(name).gameObject;
        }

        public static Button GetButton(this GameObject dialog, string name)
        {
            return dialog.transform.Find(name).gameObject.GetComponent<Button>();
        }

        [Obsolete("Use GetTextMesh instead")]
        public static Text GetTextUGUI(GameObject dialog, string name)
        {
            return dialog.transform.Find(name).gameObject.GetComponent<Text>();
        }

        public static TextMeshProUGUI GetTextMesh(this GameObject dialog, string name)
        {
            return dialog.transform.Find(name).gameObject.GetComponent<TextMeshProUGUI>();
        }

        public static TextMeshProUGUI GetButtonText(Button dialog)
        {
            return dialog.GetComponentInChildren<TextMeshProUGUI>();
        }

        public static TextMeshProUGUI GetButtonTextMesh(this Button dialog)
        {
            return dialog.GetComponentInChildren<TextMeshProUGUI>();
        }

        public static T GetUIComp<T>(this GameObject dialog, string name) where T : Component
        {
            return dialog.transform.Find(name).gameObject.GetComponent<T>();
        }

        /* Move an element around a bit from its present position */
        public static void AdjustLocalPosition(GameObject go, float dx, float dy)
        {
            var pos = go.transform.localPosition;
            pos.x += dx;
            pos.y += dy;
            go.transform.localPosition = pos;
        }

        public static Rect GetUIElementRect(GameObject go)
        {
            return go.GetComponent<RectTransform>().rect;
        }

        /* HACK: Doesn't work out of the box for some reason, even with all the Dirty()/Rebuild() calls */
        public static void ForceRectSizeHack(GameObject go, float width, float height)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        public static void ForceHideAllDropdowns(GameObject go)
        {
            go.WalkChildren(tr =>
            {
                var dd = tr.gameObject.GetComponent<Dropdown>();
                if (dd != null)
                    dd.Hide();
            });
        }

        /// <summary>
        /// Grows or shrinks the container to exactly count children. Surplus children are removed
        /// from the end and detached first, so childCount updates at once. New entries come from
        /// factory and are added at the end, so existing entries keep their order. Returns true
        /// when anything changed, which tells the caller a relayout is needed. A count of 0 empties
        /// the container.
        /// </summary>
        public static bool EnsureEntryCount(GameObject container, int count, Func<GameObject> factory)
        {
            var layoutDirty = false;
            var tr = container.transform;

            while (tr.childCount > count)
            {
                var child = tr.GetChild(tr.childCount - 1);
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
                layoutDirty = true;
            }

            // factory must return a new object every time. Returning the same one would re-parent
            // it without raising childCount, and this loop would never end.
            while (tr.childCount < count)
            {
                var entry = factory();
                entry.transform.SetParent(container.transform, false);
                layoutDirty = true;
            }
            return layoutDirty;
        }

        public static void SetScrollRectElasticity(GameObject go, string name)
        {
            var sv = UIUtil.GetChild(go, name);
            SetScrollRectElasticity(sv);
        }

        /* Special scroll element configuration to work with DefaultTouchEvents */
        public static void SetScrollRectElasticity(GameObject scrollView)
        {
            var sr = scrollView.GetComponent<ScrollRect>();
            // Mobile uses Elastic so touch dragging can overscroll; elsewhere the list is Clamped.
            sr.movementType = Application.isMobilePlatform ?
                ScrollRect.MovementType.Elastic : ScrollRect.MovementType.Clamped;
        }

        /// <summary>
        /// Stacks children top-down from y=0, each placed directly under the previous one, with dy
        /// extra spacing. Example: with heights 40 and 40 and dy 5, the tops land at 0 and -45, and
        /// the container becomes 90 tall. Odd indexes are shifted right by skipdx. The index counts
        /// skipped inactive children as well, so the alternation follows sibling index, not visible
        /// rows.
        /// </summary>
        public static void RepositionScrolledContainerEntries(GameObject container, bool skipinactive = false, int dy = 0, int skipdx = 0)
        {
            var tr = container.transform;
            var y = 0;
            var count = tr.childCount;
            for (var i = 0; i < count; i++)
            {
                var child = tr.GetChild(i);
                if (skipinactive && !child.gameObject.activeSelf)
                    continue;
                var dx = (i & 1) == 1 ? skipdx : 0;
                var rt = child.GetComponent<RectTransform>();
                var width = rt.rect.width;
                var entryheight = rt.rect.height;
                // Setting the offsets as absolute values assumes the child anchors at the
                // container's top-left. Width and height are read before the offsets change, so
                // the entry keeps its size.
                rt.offsetMin = new Vector2(dx, y - entryheight);
                rt.offsetMax = new Vector2(width + dx, y);

                y -= (int)rt.rect.height + dy;
            }

            {
                // Expand the scroll rect container size to accomodate the actual size
                var rt = container.GetComponent<RectTransform>();
                // The container's height is set to the total stacked height, which ends with one
                // extra dy; its width is left unchanged. This assumes a fixed-size anchor for
                // sizeDelta to mean height.
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, -y);
            }
        }

        /// <summary>
        /// The scrollbar is shown only when the contents are taller than their parent, which is
        /// taken as the viewport. By default the check waits one frame, so the layout that is still
        /// pending has settled the sizes first.
        /// </summary>
        public static void ShowOrHideScrollbar(GameObject contents, GameObject scrollbar, bool nextframe=true)
        {
            Action act = () =>
            {
                if (contents == null || contents.transform == null || contents.transform.parent == null)
                    return;
                var scrollrectgo = contents.transform.parent.gameObject;
                if (scrollrectgo == null)
                    return;
                var viewportrect = UIUtil.GetUIElementRect(scrollrectgo);
                var contentsrect = UIUtil.GetUIElementRect(contents);
                scrollbar.SetActive(viewportrect.height < contentsrect.height);
            };
            if (nextframe)
            {
                TimerUtil.RunNextFrame(act);
            }
            else
            {
                act();
            }
        }

        /// <summary>
        /// Activates only the child at index n and deactivates all the others. An n out of range
        /// hides every child.
        /// </summary>
        public static void ShowOnlyNthChild(GameObject container, int n)
        {
            int index = 0;
            foreach (Transform child in container.transform)
            {
                child.gameObject.SetActive(index == n);
                index++;
            }
        }

        /// <summary>
        /// Activates every child whose name equals name, so duplicate names stay visible together.
        /// With no match, all children are hidden.
        /// </summary>
        public static void ShowOnlyNamedChild(GameObject container, string name)
        {
            foreach (Transform child in container.transform)
            {
                var isname = child.name == name;
                child.gameObject.SetActive(isname);
            }
        }

        public static void AttachSFXToAllButtons(GameObject go)
        {
            WalkChildren(go, AttachSFXToGameObject);
        }

        public static void AttachSFXToGameObject(Transform tr)
        {
            var go = tr.gameObject;
            AttachSFXToGameObject(go);
        }


        /// <summary>
        /// Adds PlayUISound only to objects that have a Button and do not already have one, so
        /// repeat calls never stack sounds. AttachSFXToAllButtons walks descendants only, so the
        /// root object itself is not checked.
        /// </summary>
        public static void AttachSFXToGameObject(GameObject go)
        {
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                var playsfx = go.GetComponent<Assets.Code.Music.PlayUISound>();
                if (playsfx == null)
                    go.AddComponent<Assets.Code.Music.PlayUISound>();
            }
        }
    }
}
