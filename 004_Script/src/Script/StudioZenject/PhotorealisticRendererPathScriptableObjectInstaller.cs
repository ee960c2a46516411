/*
 * Works out where the photorealistic renderer lives for the current platform and process, then
 * binds both its directory and its executable path. A platform folder fragment is appended to the
 * base path, and the binary's relative path is appended to that folder. Both joins are plain
 * string concatenation, so the configured fragments must carry their own slashes. Linux players
 * share the macOS fragments, and Windows picks the 32-bit or 64-bit folder from the running
 * process. OnValidate throws when the base path is unset.
 */
using System;
using System.Text;
using Script.Supports.StudioPath;
using Studio.Common.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "PhotorealisticRendererPathScriptableObjectInstaller", menuName = "Installers/PhotorealisticRendererPathScriptableObjectInstaller")]
    public class PhotorealisticRendererPathScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("Path to the PhotoRealisticRenderer directory.")]
        [SerializeField]
        private DynamicPathBase _photorealisticRendererBasePath;
        
        [SerializeField]
        private string _photorealisticRendererRelativePathMac = "/mac/";

        [SerializeField]
        private string _photorealisticRendererRelativePathWin32 = "/win/32/";
        
        [SerializeField]
        private string _photorealisticRendererRelativePathWin64 = "/win/64/";
        
        [SerializeField]
        private string _photorealisticRendererBinaryRelativePathMac = "eyesight.app/Contents/MacOS/eyesight";
        
        [SerializeField]
        private string _photorealisticRendererBinaryRelativePathWin = "eyesight.exe";
        
        public override void InstallBindings()
        {
            var platform = Application.platform;
            // This reflects the bitness of the process, not the operating system, so a 32-bit
            // process on 64-bit Windows gets the 32-bit folder.
            bool is64Bit = Environment.Is64BitProcess;

            string photorealisticRendererPath = GetPhotorealisticRendererPath(_photorealisticRendererBasePath.Path, platform, is64Bit);
            Container.BindInterfacesAndSelfTo<PhotorealisticRendererDirectory>()
                .AsSingle().WithArguments(photorealisticRendererPath).NonLazy().IfNotBound();

            // The binary path is built from the directory string above, so any change to the
            // folder layout also moves the binary path.
            string photorealisticRendererBinaryPath = GetPhotorealisticRendererBinaryPath(photorealisticRendererPath, platform);
            Container.BindInterfacesAndSelfTo<PhotorealisticRendererBinary>()
                .AsSingle().WithArguments(photorealisticRendererBinaryPath).NonLazy().IfNotBound();
        }

        internal string GetPhotorealisticRendererPath(string basePath, RuntimePlatform platform, bool is64Bit)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.LinuxPlayer:
                    // Example: base "/base" with the default fragment gives "/base/mac/". The
                    // strings are joined as they are, with no separator added or removed.
                    return basePath + _photorealisticRendererRelativePathMac;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    
                    string photorealisticRendererWinRelativePath = is64Bit ? _photorealisticRendererRelativePathWin64 : _photorealisticRendererRelativePathWin32;
                    // Example in a 64-bit process: "/base" gives "/base/win/64/".
                    return basePath + photorealisticRendererWinRelativePath;
            }
            
            throw new Exception(string.Format("Unrecognized platform: {0}", platform));
        }
        
        internal string GetPhotorealisticRendererBinaryPath(string dirPath, RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.LinuxPlayer:
                    // Example: "/base/mac/" plus the default fragment gives a path inside the app
                    // bundle's Contents/MacOS folder.
                    return dirPath + _photorealisticRendererBinaryRelativePathMac;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return dirPath + _photorealisticRendererBinaryRelativePathWin;
            }
            
            throw new Exception(string.Format("Unrecognized platform: {0}", platform));
        }

        /// <summary>
        /// Unity calls this in the editor when the asset loads or an inspector value changes, so a
        /// missing base path shows up as an exception at that point. Only the base path is checked;
        /// the string fragments are not.
        /// </summary>
        void OnValidate()
        {
            //Keep track of missing references
            bool missingSetting = false;
            StringBuilder missingMemberNames = new StringBuilder();

            missingSetting |= IsMissingReference(_photorealisticRendererBasePath, nameof(_photorealisticRendererBasePath), missingMemberNames);

            //Throw an exception, if missing references.
            if (missingSetting)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {missingMemberNames}");
            }
        }

        /// <summary>
        /// An unassigned reference or a null or empty Path counts as missing; the field name is
        /// appended followed by ", ".
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;
            
            //Group all missing references together, seperate by a ,
            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
