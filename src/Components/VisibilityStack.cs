using Game.Session;
using Game.Session.Entities;
using UnityEngine;

namespace Game.Components {
    /// <summary>
    /// Each constraint slot holds its own alpha; the effective alpha is the minimum, so any one
    /// hiding constraint hides the entity.
    /// </summary>
    public class VisibilityStack {
        public float[] alphas;
        public float minalpha;
        public VisibilityStack() {
            // One slot per VisibilityConstraint value; a constraint cast outside 0..2 throws.
            alphas = new float[3];
            minalpha = 1;
            for (int i = 0, count = alphas.Length; i < count; i++) {
                alphas[i] = 1;
            }
        }
        public bool IsUnconstrained {
            // Exact comparison; only alphas set to exactly 1 count as unconstrained.
            get { return minalpha == 1; }
        }
        public bool IsVisible {
            // Renderers stay enabled for any nonzero alpha, even a tiny one.
            get { return minalpha != 0; }
        }
        public void Set(Entity e, VisibilityConstraint c, bool visible) {
            this.Set(e, c, visible ? 1.0f : 0.0f);
        }
        public void Set(Entity e, VisibilityConstraint c, float alpha) {
            alphas[(int)c] = alpha;
            RecomputeAlphaAndUpdateVisibility(e);
        }
        public float Get(VisibilityConstraint c) {
            return alphas[(int)c];
        }
        private void RecomputeAlphaAndUpdateVisibility(Entity e) {
            var minalpha = 1.0f;
            for (int i = 0, count = alphas.Length; i < count; i++) {
                var alpha = alphas[i];
                if (alpha < minalpha) {
                    minalpha = alpha;
                }
            }
            this.minalpha = minalpha;
            SetRendererEnabled(e.go, IsVisible);
        }
        private void SetRendererEnabled(GameObject go, bool value) {
            var renderer = go.GetComponent<Renderer>();
            if (renderer != null) {
                renderer.enabled = value;
            }
            // Recurses over all children so nested renderers follow the parent.
            foreach (Transform t in go.transform) {
                SetRendererEnabled(t.gameObject, value);
            }
        }
    }
}
