// Stand-in for the Infohazard.Core asset: [Expandable] only marks a field for the editor's inline view.
using System;
using UnityEngine;

namespace Infohazard.Core
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ExpandableAttribute : PropertyAttribute
    {
        public ExpandableAttribute(bool allowCreatingNew = false, string saveLocation = null, bool includePropertiesFromParent = false, bool makeReadonly = false, params Type[] requiredTypes)
        {
        }
    }
}
