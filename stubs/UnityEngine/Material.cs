// Stand-in for the Unity engine: Material and Shader keep their properties and keywords; nothing is compiled or drawn.
using System;
using System.IO;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, EmissiveIsBlack = 4 }

    public sealed class Shader : Object
    {
        Shader(string name) { m_Name = name; }
        /// <summary>
        /// Any non-empty name gives a fresh shader here, even a name no shader has, while Unity
        /// returns null for an unknown name and the same shader object for repeated finds.
        /// </summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader(name);
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Properties = new();
        HashSet<string> m_Keywords = new();

        public Material(Shader shader) { this.shader = shader; }

        // A material asset is Resources/<path>.mat: JSON naming its shader; nothing is rendered, so that is all it keeps.
        internal static Object LoadFile(string fullPathWithoutExtension)
        {
            string file = Resources.FindFile(fullPathWithoutExtension, ".mat");
            if (file == null) return null;
            string shader = (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["shader"];
            return new Material(Shader.Find(shader ?? "Standard"));
        }
        public Material(Material source) { CopyProperties(source); shader = source.shader; m_Name = source.m_Name; renderQueue = source.renderQueue; globalIlluminationFlags = source.globalIlluminationFlags; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string name, T fallback) => m_Properties.TryGetValue(name, out object v) && v is T t ? t : fallback;

        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => m_Properties[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        void CopyProperties(Material mat)
        {
            m_Properties = new Dictionary<string, object>(mat.m_Properties);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
        }

        internal override Object CloneObject()
        {
            var copy = (Material)MemberwiseCopy();
            copy.CopyProperties(this);
            return copy;
        }
    }
}
