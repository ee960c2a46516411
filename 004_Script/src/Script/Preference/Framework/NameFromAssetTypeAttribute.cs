/*
 * Names a newly created object after the simple name of its type, ignoring the edited object and
 * field.
 */
using System;
using System.Reflection;
using Infohazard.Core;
using Object = UnityEngine.Object;

namespace Script.Preference.Framework
{
    public class NameFromAssetTypeAttribute : NewObjectNameAttribute
    {
        public override string GetNewObjectName(Object editingObject, FieldInfo fieldInfo, Type objectType)
        {
            return objectType.Name;
        }
    }
}
