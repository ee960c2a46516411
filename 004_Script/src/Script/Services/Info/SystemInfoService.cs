/*
 * Reports the operating system from Unity's runtime platform, telling 32-bit from 64-bit Windows
 * by process bitness, and takes the OS version string from SystemInfo. Reading OSType on any
 * platform other than macOS or Windows throws NotSupportedException.
 */
using System;
using UnityEngine;

namespace Script.Services.Info
{
    public class SystemInfoService : ISystemInfoService
    {
        public OSType OSType =>
            Application.platform switch
            {
                RuntimePlatform.OSXEditor or RuntimePlatform.OSXPlayer => OSType.MacOS,
                RuntimePlatform.WindowsEditor or RuntimePlatform.WindowsPlayer => Environment.Is64BitProcess
                        ? OSType.Win64 
                        : OSType.Win32,
                _ => throw new NotSupportedException("Unsupported OS")
            };

        public string OSVersion => SystemInfo.operatingSystem;
    }
}
