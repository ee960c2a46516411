/*
 * Builds the name for a new preference object from the editing object's name, minus a trailing
 * "Preferences", followed by the property name given to the attribute.
 */
using System;
using System.Reflection;
using Infohazard.Core;
using Object = UnityEngine.Object;

namespace Script.Preference.Framework
{
    /// <summary>
    /// Produces an preference asset name.
    /// </summary>
    public class PreferenceAssetNameAttribute : NewObjectNameAttribute
    {
        private const string k_PreferencesSuffix = "Preferences";

        public string PropertyName { get; }

        public PreferenceAssetNameAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
        
        public override string GetNewObjectName(Object editingObject, FieldInfo fieldInfo, Type objectType)
        {
            string containerName = editingObject.name;
            
            // Remove "Preferences" suffix if present.
            if (containerName.EndsWith(k_PreferencesSuffix))
            {
                // For example, container "TutorialPreferences" with property "Volume" gives
                // "Pref_Tutorial_Volume". The suffix check is case-sensitive.
                containerName = containerName.Substring(0, containerName.Length - k_PreferencesSuffix.Length);
            }

            return $"Pref_{containerName}_{PropertyName}";
        }
    }
}
