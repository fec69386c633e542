/*
 * Builds two networked projectile prefabs at load time, a straight barrier wall and a hunting orb,
 * and registers both with ContentAddition. Each starts as a template from NewProjectileBase under
 * the inactive PrefabHolder root, gets its visuals and controller component, and is then passed to
 * Finish. Finish clones the template with network registration and destroys the original.
 * Materials and the orb's ghost come from ProtoVfx, so its setup must run first, and the finished
 * prefabs are kept in the two public static fields.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using ProtogenMod.Assets;
using ProtogenMod.Components;

namespace ProtogenMod.Survivor
{
    // Code-built projectile prefabs and their visuals, registered with R2API.ContentAddition.
    public static class Projectiles
    {
        public static GameObject barrierPrefab;
        public static GameObject sentinelPrefab;

        /// <summary>
        /// These are world units. The wall mesh, the pylon placement and the pylon height all
        /// derive from these two values.
        /// </summary>
        public const float BarrierWidth = 11f;
        public const float BarrierHeight = 4.5f;

        public static void Create()
        {
            barrierPrefab = CreateBarrier();
            sentinelPrefab = CreateSentinel();

            ContentAddition.AddProjectile(barrierPrefab);
            ContentAddition.AddProjectile(sentinelPrefab);
        }

        private static GameObject NewProjectileBase(string name, out ProjectileController controller)
        {
            var root = new GameObject(name);
            // Parenting under the inactive holder keeps the template inactive in the hierarchy, so
            // the components added below get no Awake or Update calls while it is being assembled.
            root.transform.SetParent(PrefabHolder.Root, false);

            root.AddComponent<NetworkIdentity>();
            root.AddComponent<TeamFilter>();

            controller = root.AddComponent<ProjectileController>();
            controller.allowPrediction = false;
            controller.procCoefficient = 1f;

            root.AddComponent<ProjectileDamage>();

            var rb = root.AddComponent<Rigidbody>();
            // Kinematic with gravity off, so the rigidbody is not moved by physics forces.
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.interpolation = RigidbodyInterpolation.None;

            var ntrans = root.AddComponent<ProjectileNetworkTransform>();
            // An interval of 0.05 s means 20 position updates a second; the barrier overrides this
            // value.
            ntrans.positionTransmitInterval = 0.05f;
            ntrans.interpolationFactor = 1f;
            ntrans.allowClientsideCollision = false;

            return root;
        }

        private static GameObject Finish(GameObject template, string name)
        {
            // The third argument registers the clone for networking. The template is destroyed
            // immediately afterwards, so only the clone is kept.
            var proj = PrefabAPI.InstantiateClone(template, name, true);
            Object.DestroyImmediate(template);
            return proj;
        }

        // --- Barrier wall ---

        private static GameObject CreateBarrier()
        {
            var go = NewProjectileBase("ProtogenBarrierTemplate", out var pc);
            pc.cannotBeDeleted = true;
            // Raises the interval from the base 0.05 s to 0.5 s, which is two position updates a
            // second.
            go.GetComponent<ProjectileNetworkTransform>().positionTransmitInterval = 0.5f;

            var ctrl = go.AddComponent<BarrierController>();

            var visual = new GameObject("Visual");
            visual.transform.SetParent(go.transform, false);
            ctrl.visualRoot = visual.transform;

            // Field wall mesh.
            var field = new GameObject("Field");
            field.transform.SetParent(visual.transform, false);
            var wallMesh = field.AddComponent<MeshFilter>();
            // The hex size of 1.1 sets how many lattice cells the UVs span across the 11 × 4.5
            // wall.
            wallMesh.sharedMesh = BuildWallMesh(BarrierWidth, BarrierHeight, 1.1f);
            var wallRend = field.AddComponent<MeshRenderer>();
            wallRend.sharedMaterial = ProtoVfx.barrierMaterial;
            wallRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            wallRend.receiveShadows = false;
            ctrl.fieldRenderer = wallRend;

            var cube = Resources.GetBuiltinResource<Mesh>("Cube.fbx");

            // Emitter pylons at both ends.
            for (int side = -1; side <= 1; side += 2)
            {
                var pylon = new GameObject(side < 0 ? "PylonL" : "PylonR");
                pylon.transform.SetParent(visual.transform, false);
                // side takes the values -1 then 1, which places the pylons at x = ±5.5 and y =
                // 2.25, the wall's mid-height.
                pylon.transform.localPosition = new Vector3(side * BarrierWidth * 0.5f, BarrierHeight * 0.5f, 0f);
                // The built-in cube is one unit tall and centred, so a height of 4.8 spans y from
                // -0.15 to 4.65, overhanging the 4.5 wall by 0.15 at each end.
                pylon.transform.localScale = new Vector3(0.22f, BarrierHeight + 0.3f, 0.22f);
                pylon.AddComponent<MeshFilter>().sharedMesh = cube;
                pylon.AddComponent<MeshRenderer>().sharedMaterial = ProtoVfx.emissiveCyanMaterial;
            }

            // Electric arcs along the length.
            ctrl.arcs = new LineRenderer[3];
            // Three lines of 10 points each, in local space. Their points are not set here; the
            // array is handed to BarrierController.
            for (int i = 0; i < ctrl.arcs.Length; i++)
            {
                var arcGo = new GameObject("Arc" + i);
                arcGo.transform.SetParent(visual.transform, false);
                var lr = arcGo.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.positionCount = 10;
                lr.widthMultiplier = 0.18f;
                lr.numCapVertices = 2;
                lr.sharedMaterial = ProtoVfx.lightningLineMaterial;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.startColor = lr.endColor = new Color(0.5f, 0.9f, 1f);
                ctrl.arcs[i] = lr;
            }

            // Point light at the centre of the wall.
            var lightGo = new GameObject("Light");
            lightGo.transform.SetParent(visual.transform, false);
            lightGo.transform.localPosition = new Vector3(0f, BarrierHeight * 0.5f, 0f);
            var pointLight = lightGo.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.color = new Color(0.3f, 0.8f, 1f);
            pointLight.range = 12f;
            pointLight.intensity = 3f;
            // The controller also receives the wall renderer and this light, through fieldRenderer
            // and fieldLight.
            ctrl.fieldLight = pointLight;

            return Finish(go, "ProtogenBarrierProjectile");
        }

        // Vertical wall in the X/Y plane at Z 0.
        private static Mesh BuildWallMesh(float width, float height, float hexSize)
        {
            // UVs tile a hex grid so the energy pattern reads as a lattice, not a flat sheet.
            float uMax = width / hexSize;
            // Row spacing uses √3 for the hex grid. With the default wall, uMax = 11 / 1.1 = 10
            // and vMax = 4.5 / (1.1 × 1.732) ≈ 2.36.
            float vMax = height / (hexSize * 1.7320508f);

            var mesh = new Mesh { name = "meshProtogenBarrier" };
            // Vertices run bottom-left, bottom-right, top-right, top-left, with the bottom edge at
            // y 0, so the wall rises from the projectile's origin.
            mesh.vertices = new[]
            {
                new Vector3(-width * 0.5f, 0f, 0f),
                new Vector3(width * 0.5f, 0f, 0f),
                new Vector3(width * 0.5f, height, 0f),
                new Vector3(-width * 0.5f, height, 0f)
            };
            mesh.uv = new[]
            {
                new Vector2(0f, 0f),
                new Vector2(uMax, 0f),
                new Vector2(uMax, vMax),
                new Vector2(0f, vMax)
            };
            mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            // Both triangles wind clockwise when seen from negative Z, so the front face and the
            // recalculated normal point along -Z.
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // --- Arc Sentinel orb ---

        private static GameObject CreateSentinel()
        {
            var go = NewProjectileBase("ProtogenSentinelTemplate", out var pc);
            // The ghost prefab supplies the orb's visuals. The light and core below are attached
            // to the projectile itself as well.
            pc.ghostPrefab = ProtoVfx.sentinelGhost;
            pc.cannotBeDeleted = true;

            go.AddComponent<ArcSentinelController>();

            // Point light - the orb glows in the dark.
            var lightGo = new GameObject("Light");
            lightGo.transform.SetParent(go.transform, false);
            var pointLight = lightGo.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.color = new Color(0.35f, 0.8f, 1f);
            pointLight.range = 9f;
            pointLight.intensity = 4f;

            // Emissive core.
            var core = new GameObject("Core");
            core.transform.SetParent(go.transform, false);
            // The built-in sphere is one unit across, so the core is 0.35 units across.
            core.transform.localScale = Vector3.one * 0.35f;
            core.AddComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
            var coreRend = core.AddComponent<MeshRenderer>();
            coreRend.sharedMaterial = ProtoVfx.emissiveCyanMaterial;
            coreRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            return Finish(go, "ProtogenSentinelProjectile");
        }
    }

    // Inactive holder for prefab templates, kept across scene loads.
    public static class PrefabHolder
    {
        private static Transform root;

        public static Transform Root
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed holder as missing, so a
                // new one is created in that case.
                if (!root)
                {
                    var go = new GameObject("ProtogenPrefabHolder");
                    // The holder is inactive, so every template parented here stays dormant, and
                    // DontDestroyOnLoad keeps it across scene changes.
                    go.SetActive(false);
                    Object.DontDestroyOnLoad(go);
                    root = go.transform;
                }
                return root;
            }
        }
    }
}
