/*
 * Resolves where the POV-Ray program, its message.ini and its temporary render data live for the
 * running platform. The constructor picks the relative binary and ini paths once, from
 * Application.platform and the process bitness. The properties join those paths with the root
 * directory taken from a DynamicPathBase.
 */
using System;
using System.IO;
using Studio.Common.Path;
using UnityEngine;

namespace Script.Render
{
    [Serializable]
    public class PovRayApplicationPaths : IPovRayApplicationPaths
    {
        public string TempRenderDataPath => _povRayTempRenderDataPath.Path;
        public string RootDirectory => RootDirectoryPathBase.Path;
        public string BinaryPath => Path.Combine(RootDirectory, _binaryDataRelativePath);
        public string IniFilePath => Path.Combine(RootDirectory, _iniFileRelativePath);

        public string Windows64BitBinaryRelativePath = @"win\bin\pvengine64.exe";
        public string Windows32BitBinaryRelativePath = @"win\bin\pvengine32.exe";
        public string IniFile = "message.ini";
        public string OSXIniRelativePath = @"mac/ini/";
        public string WindowsIniRelativePath = @"win\ini\";
        public string OSXBinaryRelativePath = @"mac/bin/povray";

        [Tooltip("Temp Path where POV Ray render data are saved.")]
        public DynamicPathBase RootDirectoryPathBase;

        [Tooltip("Temp Path where POV Ray render data are saved.")] [SerializeField]
        private DynamicPathBase _povRayTempRenderDataPath;

        private readonly string _binaryDataRelativePath;
        private readonly string _iniFileRelativePath;

        /// <summary>
        /// Field initializers run before this body, so the cached paths use the default
        /// relative-path strings. Values assigned to those public fields afterwards do not change
        /// BinaryPath or IniFilePath.
        /// </summary>
        public PovRayApplicationPaths()
        {
            _binaryDataRelativePath = PovRayBinaryRelativePath(Application.platform, Environment.Is64BitProcess);
            _iniFileRelativePath = PathToMessageIniFile(Application.platform);
        }

        /// <summary>
        /// Both macOS platforms share the one macOS binary. Every other platform is treated as
        /// Windows and chooses by bitness, so a 64-bit process on Linux gets
        /// win\bin\pvengine64.exe.
        /// </summary>
        public string PovRayBinaryRelativePath(RuntimePlatform runtimePlatform, bool is64Bit)
        {
            if (runtimePlatform is RuntimePlatform.OSXEditor or RuntimePlatform.OSXPlayer)
            {
                return OSXBinaryRelativePath;
            }

            if (!is64Bit)
            {
                return Windows32BitBinaryRelativePath;
            }

            return Windows64BitBinaryRelativePath;
        }

        public string PathToMessageIniFile(RuntimePlatform platform)
        {
            // Gives mac/ini/message.ini on macOS and win\ini\message.ini on every other platform.
            return Path.Combine(platform is RuntimePlatform.OSXEditor or RuntimePlatform.OSXPlayer
                ? OSXIniRelativePath
                : WindowsIniRelativePath, IniFile);
        }
    }
}
