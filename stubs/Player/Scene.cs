// Stand-in for the Unity engine's scene: the objects the game finds by name, tag and component.
using System.Linq;
using Assets.Code.Music;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Scene
    {
        // Empties the engine and builds the scene; the object with the Game component starts the
        // game on the first frame.
        public static void Build()
        {
            Engine.Reset();

            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0, 0, -10);
            cam.AddComponent<Camera>();
            Add(cam, "CameraCallback");

            var shot = new GameObject("Screenshot Camera");
            shot.AddComponent<Camera>();
            Add(shot, "FullsizeScreenshot");

            // A screen-space canvas: its world units are screen pixels.
            var canvas = new GameObject("Canvas", typeof(RectTransform)) { tag = "MainCanvas" };
            var rt = (RectTransform)canvas.transform;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();

            new GameObject("EventSystem").AddComponent<EventSystem>();

            Add(new GameObject("MusicPlayer"), "MusicPlayer");

            // The mixer's sources, each on its own object with the effects that play on it.
            var fx = new GameObject("UI FX All");
            var mixer = Add(fx, "UIEffectsMixer");
            foreach (var name in new[] { "ClickFX", "EventFX", "BuildFX", "UIFX", "CharacterFX" })
            {
                var child = new GameObject(name);
                child.transform.SetParent(fx.transform, false);
                var source = child.AddComponent<AudioSource>();
                var effects = (UIEffects)Add(child, "UIEffects");
                // Each UI effect has a blank clip, on the UIFX source (the art is not shipped).
                if (name == "UIFX")
                    effects.Clips = System.Enum.GetValues<UIEffectType>().Distinct().Select(e => new UIEffectClip { fx = e, clip = new AudioClip() }).ToList();
                // Each voice list of the character effects has a blank clip too.
                if (name == "CharacterFX")
                {
                    var voices = Add(child, "CharacterEffects");
                    foreach (var list in typeof(CharacterEffects).GetFields())
                        list.SetValue(voices, new System.Collections.Generic.List<AudioClip> { new AudioClip() });
                }
                mixer?.GetType().GetField(name)?.SetValue(mixer, source);
            }

            var audio = new GameObject("Audio");
            new GameObject("Effects").transform.SetParent(audio.transform, false);

            // The game adds its layout pieces and its list entries' contexts itself; a child
            // without one is no such piece or entry.
            Engine.scriptsNotOnPrefabs.UnionWith(new[] { "LayoutSubsprite", "QuestEntryContext", "GoldenAgeButtonContext" });

            // Added last, as it starts the game, once the scene is there.
            Add(new GameObject("Game"), "Game");
        }

        // Adds the game's component of that class name, when the game has it.
        static Component Add(GameObject go, string typeName)
        {
            var type = System.Reflection.Assembly.Load("Game").GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null)
            {
                Debug.LogWarning("Scene: the game has no component " + typeName);
                return null;
            }
            return go.AddComponent(type);
        }
    }
}
