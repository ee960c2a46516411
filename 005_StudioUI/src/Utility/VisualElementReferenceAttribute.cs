using System;
using JetBrains.Annotations;

namespace Studio.UI.Utility
{
    /// <summary>
    /// In a view class, add this attribute to a VisualElement property to have it injected with a specific
    /// reference to a child of the view's root element. Use
    /// <see cref="VisualElementUtility.GetVisualElementReferences(object,UnityEngine.UIElements.VisualElement)"/> to
    /// populate these properties automatically.
    /// </summary>
    [MeansImplicitUse(ImplicitUseKindFlags.Assign)]
    [AttributeUsage(AttributeTargets.Property)]
    public class VisualElementReferenceAttribute : Attribute
    {
        /// <summary>
        /// The chain of child elements used to locate the element. If none is specified, defaults to the property
        /// name.
        /// </summary>
        public string[] ElementPath { get; }
        
        /// <summary>
        /// An empty path falls back to the property name when the references are resolved.
        /// </summary>
        public VisualElementReferenceAttribute(params string[] elementPath)
        {
            ElementPath = elementPath;
        }
    }
}
