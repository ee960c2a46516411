using System;
using UnityEngine;

namespace Studio.Common.Path {
    /// <summary>
    /// A folder or file path kept as an asset: a sub-path under one of the well-known roots, or as
    /// given (relative to the working directory) when the root is None.
    /// </summary>
    [CreateAssetMenu(menuName = "Studio/Path")]
    public class DynamicPathBase : ScriptableObject {
        public enum PathRoot {
            None,
            DataPath,
            PersistentDataPath,
            TemporaryCachePath,
            StreamingAssetsPath,
            SpecialFolder,
        }

        [SerializeField] PathRoot _root = default;
        [Tooltip("Used when the root is SpecialFolder.")]
        [SerializeField] Environment.SpecialFolder _specialFolder = default;
        [SerializeField] string _subPath = default;

        public virtual string Path => Combine(RootPath(_root), _subPath);

        protected string RootPath(PathRoot root) {
            switch (root) {
                case PathRoot.DataPath: return Application.dataPath;
                case PathRoot.PersistentDataPath: return Application.persistentDataPath;
                case PathRoot.TemporaryCachePath: return Application.temporaryCachePath;
                case PathRoot.StreamingAssetsPath: return Application.streamingAssetsPath;
                case PathRoot.SpecialFolder: return Environment.GetFolderPath(_specialFolder);
                default: return "";
            }
        }

        protected static string Combine(string root, string subPath) {
            return System.IO.Path.Combine(root ?? "", subPath ?? "");
        }
    }
}
