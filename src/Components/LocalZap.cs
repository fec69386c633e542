/*
 * Draws a short-lived lightning bolt between two points on the local machine only. Spawn builds a
 * GameObject with this component and a 12-point LineRenderer, then draws the first shape. Update
 * redraws the jagged path every 0.035 s, thins the line to nothing over the lifetime, and destroys
 * the object when the lifetime is up. Spawn does nothing if the lightning material is not loaded.
 */
using UnityEngine;

namespace ProtogenMod.Components
{
    // Client-side decorative arc: a jagged bolt between two points that re-rolls
    // itself a few times before vanishing. Spawned locally, with no network
    // events.
    public class LocalZap : MonoBehaviour
    {
        private LineRenderer line;
        private Vector3 from;
        private Vector3 to;
        private float lifetime;
        private float age;
        private float rerollTimer;

        // Spawn a zap bolt between two points.
        public static void Spawn(Vector3 from, Vector3 to, float lifetime)
        {
            if (!Assets.ProtoVfx.lightningLineMaterial)
            {
                return;
            }
            GameObject go = new GameObject("ProtogenLocalZap");
            LocalZap zap = go.AddComponent<LocalZap>();
            zap.from = from;
            zap.to = to;
            zap.lifetime = lifetime;

            zap.line = go.AddComponent<LineRenderer>();
            zap.line.useWorldSpace = true;
            // Twelve points leave ten jittered interior kinks between the two fixed endpoints.
            zap.line.positionCount = 12;
            zap.line.widthMultiplier = 0.22f;
            zap.line.sharedMaterial = Assets.ProtoVfx.lightningLineMaterial;
            zap.line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            zap.line.receiveShadows = false;
            zap.line.endColor = zap.line.startColor = new Color(0.55f, 0.9f, 1f);

            // Drawn once here so the bolt already has its shape on the first frame it is rendered.
            zap.Reroll();
        }

        private void Reroll()
        {
            int count = this.line.positionCount;
            Vector3 delta = this.to - this.from;
            // Binormal and normal are both perpendicular to the bolt. If the bolt points straight
            // up or down, the cross product is zero and Unity's normalized returns zero, so the
            // bolt stays straight.
            Vector3 binormal = Vector3.Cross(delta, Vector3.up).normalized;
            Vector3 normal = Vector3.Cross(binormal, delta).normalized;
            // Jitter grows with length but is capped: a 4 m bolt jitters by up to 0.24, while an 8
            // m bolt would get 0.48 and is held to 0.35.
            float jitter = Mathf.Min(0.35f, delta.magnitude * 0.06f);
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                Vector3 pos = this.from + delta * t;
                if (i > 0 && i < count - 1)
                {
                    pos += binormal * Random.Range(-jitter, jitter) + normal * Random.Range(-jitter, jitter);
                }
                this.line.SetPosition(i, pos);
            }
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            this.rerollTimer -= Time.deltaTime;
            if (this.rerollTimer <= 0f)
            {
                this.rerollTimer = 0.035f;
                this.Reroll();
            }
            // Width falls linearly to zero, e.g. half width at half the lifetime; the object is
            // destroyed on the same frame the age reaches the lifetime.
            this.line.widthMultiplier = 0.22f * (1f - this.age / this.lifetime);
            if (this.age >= this.lifetime)
            {
                Object.Destroy(base.gameObject);
            }
        }
    }
}
