// Stand-in for the Unity engine: renderers, mesh filters, LOD groups, reflection probes and render settings keep what is set; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool[] m_Owned = new bool[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's isVisible is true only while some camera renders the object; here it is true
        /// whenever the renderer is enabled and its object is active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set {
                if (m_Materials.Length == 0) materials = new[] { value };
                else { m_Materials[0] = value; m_Owned[0] = false; }
            }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material {
            get { Own(0); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Owned = new bool[m_Materials.Length]; }
        }

        void Own(int i)
        {
            if (i >= m_Materials.Length || m_Owned[i] || m_Materials[i] == null) return;
            Material copy = new Material(m_Materials[i]);
            copy.name = m_Materials[i].name + " (Instance)";
            m_Materials[i] = copy;
            m_Owned[i] = true;
        }

        public Bounds bounds {
            get {
                Bounds local = GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
                Matrix4x4 m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Owned;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }

        public Mesh mesh {
            get {
                if (m_Mesh != null && !m_Owned) {
                    Mesh copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
    }

    public class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public int resolution { get; set; } = 128;
        public Bounds bounds => new Bounds(transform.position + center, size);
        public int RenderProbe() => RenderProbe(null);
        /// <summary>
        /// Unity starts rendering the probe and returns an ID to track that render; here nothing is
        /// rendered, the texture is ignored and the ID is always 0.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) => 0;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Unity combines the meshes under the root into static batches; both overloads here do
        /// nothing.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
