/*
 * Works out the custom-color folder for the current platform, and the settings file inside that
 * folder, then registers both paths with the container. InstallBindings picks the macOS or Windows
 * root and joins the configured folder name onto it with Path.Combine. It binds the result as
 * CustomColorDirectory, then joins the settings file name onto it for CustomColorSettings.
 * Validate is a separate check run by Zenject validation: it gathers every missing setting and
 * throws one exception that lists them all.
 */
using System;
using System.IO;
using System.Text;
using Script.Supports.StudioPath;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject{
    [CreateAssetMenu(fileName = "CustomColorPathScriptableObjectInstaller", menuName = "Installers/CustomColorPathScriptableObjectInstaller")]
    public class CustomColorPathScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        [Tooltip("Custom Colors Directory Name")]
        [SerializeField]
        private string customColorsDirectoryName;

        [Header("Custom Color Settings File")]
        [Tooltip("Custom Color Settings Filename")]
        [SerializeField]
        private string customColorSettingsFile;

        [Header("Custom Colors Directory")]
        [Tooltip("Custom Colors Directory on OSX")]
        [SerializeField]
        private DynamicPathBase osxRootCustomPath;
        
        [Tooltip("Custom Colors Directory on Windows")]
        [SerializeField]
        private DynamicPathBase windowsRootCustomPath;
        
        public override void InstallBindings()
        {
            var platform = Application.platform;
            // Both roots' Path values are read here even though only one is used, so both
            // references must be assigned on every platform.
            string customColorDirectory = GetCustomColorDirectory(osxRootCustomPath.Path, windowsRootCustomPath.Path, customColorsDirectoryName,
                platform);

            // IfNotBound keeps any CustomColorDirectory binding that was made earlier. NonLazy
            // builds the object when the container finishes installing.
            Container.Bind<CustomColorDirectory>().AsSingle().WithArguments(customColorDirectory).NonLazy().IfNotBound();
            
            // Example: folder "/root/Colors" and file "settings.json" give
            // "/root/Colors/settings.json". CustomColorSettings receives this full file path, not
            // a folder.
            string customColorSettingsDirectory = Path.Combine(customColorDirectory,customColorSettingsFile);
            Container.Bind<CustomColorSettings>().AsSingle().WithArguments(customColorSettingsDirectory).NonLazy().IfNotBound();
        }

        /// <summary>
        /// The fileName parameter receives the folder name, not a file name. Path.Combine adds a
        /// separator only when needed, so "/root" and "Colors" give "/root/Colors". If the second
        /// part is rooted, Path.Combine returns that part alone.
        /// </summary>
        private string GetCustomColorDirectory(string osxPath, string windowsPath, string fileName, RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.LinuxPlayer:
                    return Path.Combine(osxPath,fileName);                
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return Path.Combine(windowsPath,fileName);
            }

            // Reached for every platform other than the ones listed above.
            throw new Exception(string.Format("Unrecognized platform: {0}", platform));
        }
        
        public void Validate()
        {
            StringBuilder missingSettings = new StringBuilder();
            bool missingSetting = false;
            
            // Each failed check adds its message to one builder, so every problem is reported in a
            // single exception.
            if (String.IsNullOrEmpty(customColorsDirectoryName))
            {
                missingSetting = true;
                missingSettings.Append("Custom Color Directory Name was not specified.");
            }
            
            if (String.IsNullOrEmpty(customColorSettingsFile))
            {
                missingSetting = true;
                missingSettings.Append("Custom Color Settings File Name was not specified.");
            }

            // With |= the flag stays set once any check has failed, while each call still runs so
            // that every missing path is listed.
            missingSetting |= IsMissingReference(osxRootCustomPath, nameof(osxRootCustomPath), missingSettings);
            missingSetting |= IsMissingReference(windowsRootCustomPath, nameof(windowsRootCustomPath), missingSettings);

            if (missingSetting)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} \n Missing Settings: {missingSettings}");
            }
        }

        /// <summary>
        /// A path counts as missing when the reference is unassigned or its Path is null or empty.
        /// The field name is then appended, followed by ", ".
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;
            
            sb.Append(fieldName + ", ");
            return true;

        }
    }
}
