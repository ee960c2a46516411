// Stand-in for the Unity engine: TextAsset, the bytes of a text or binary file.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes => m_Bytes;
        public string text => new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd();
        public override string ToString() => text;

        internal static Object LoadFile(string fullPath)
        {
            string file = Resources.FindFile(fullPath, ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".md");
            return file == null ? null : new TextAsset(File.ReadAllBytes(file));
        }
    }
}
