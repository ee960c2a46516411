// Stand-in for the Infohazard.Core asset: [NewObjectName] subclasses name the assets the editor creates for a field.
using System;
using System.Reflection;
using Object = UnityEngine.Object;

namespace Infohazard.Core
{
    public abstract class NewObjectNameAttribute : Attribute
    {
        public abstract string GetNewObjectName(Object editingObject, FieldInfo fieldInfo, Type objectType);
    }
}
