// Stand-in for Unity's UI Toolkit: VisualTreeAsset reads a UXML file (System.Xml) and builds its element tree; StyleSheet is only
// named. Both load through Resources from <path>.uxml and <path>.uss.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext { }

    public abstract class UxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    public interface IUxmlFactory
    {
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        readonly TTraits m_Traits = new TTraits();

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }

        public abstract T GetValueFromBag(IUxmlAttributes bag, CreationContext cc);

        protected T Get(IUxmlAttributes bag, Func<string, T> parse) => bag.TryGetAttributeValue(name, out string s) ? parse(s) : defaultValue;
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public UxmlStringAttributeDescription() => defaultValue = string.Empty;

        public override string GetValueFromBag(IUxmlAttributes bag, CreationContext cc) => Get(bag, s => s);
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        /// <summary>
        /// Text that float.Parse cannot read throws here, whereas Unity's float attribute
        /// description falls back to defaultValue.
        /// </summary>
        public override float GetValueFromBag(IUxmlAttributes bag, CreationContext cc) => Get(bag, s => float.Parse(s, CultureInfo.InvariantCulture));
    }

    // StyleSheet and VisualTreeAsset are plain Objects here (ScriptableObjects in Unity) so that Resources.Load uses their file loaders.
    public class StyleSheet : Object { }

    // A tag names its type by the XML namespace plus the local name (xmlns:ui="UnityEngine.UIElements"); the type's own
    // UxmlFactory builds it, else its nearest UxmlTraits initialises a new instance. <Template name src> (src relative to
    // this file) and <Instance template> clone other files; <Style> is skipped.
    public class VisualTreeAsset : Object
    {
        sealed class Attributes : IUxmlAttributes
        {
            public XElement element;

            public bool TryGetAttributeValue(string attributeName, out string value) => (value = (string)element.Attribute(attributeName)) != null;
        }

        static readonly Dictionary<string, Func<IUxmlAttributes, VisualElement>> s_Factories = new();

        string m_Path;
        XElement m_Root;

        [ModuleInitializer]
        internal static void RegisterLoaders()
        {
            Resources.FileLoaders[typeof(VisualTreeAsset)] = path => File.Exists(path + ".uxml") ? Load(path + ".uxml") : null;
            Resources.FileLoaders[typeof(StyleSheet)] = path => File.Exists(path + ".uss") ? new StyleSheet { name = Path.GetFileName(path) } : null;
        }

        static VisualTreeAsset Load(string file)
        {
            return new VisualTreeAsset { name = Path.GetFileNameWithoutExtension(file), m_Path = file, m_Root = XDocument.Load(file).Root };
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var x in m_Root.Elements()) {
                if (Create(x, templates) is { } ve) {
                    target.Add(ve);
                }
            }
        }

        VisualElement Create(XElement x, Dictionary<string, VisualTreeAsset> templates)
        {
            var bag = new Attributes { element = x };
            VisualElement ve;
            switch (x.Name.LocalName) {
                case "Template":
                    templates[(string)x.Attribute("name")] = Load(Path.Combine(Path.GetDirectoryName(m_Path), ((string)x.Attribute("src")).Split('?')[0]));
                    return null;
                case "Style":
                    return null;
                case "Instance":
                    // Child elements of an Instance, such as AttributeOverrides, are never read
                    // here, whereas Unity applies their values to the cloned template.
                    ve = templates[(string)x.Attribute("template")].Instantiate();
                    new VisualElement.UxmlTraits().Init(ve, bag, default);
                    return ve;
            }
            string typeName = x.Name.NamespaceName.Length == 0 ? x.Name.LocalName : x.Name.NamespaceName + "." + x.Name.LocalName;
            ve = Factory(typeName)?.Invoke(bag);
            if (ve == null) {
                Debug.LogError($"Element '{typeName}' has no registered factory method.");
                return null;
            }
            foreach (var child in x.Elements()) {
                if (Create(child, templates) is { } childElement) {
                    ve.Add(childElement);
                }
            }
            return ve;
        }

        static Func<IUxmlAttributes, VisualElement> Factory(string typeName)
        {
            if (s_Factories.TryGetValue(typeName, out var create)) {
                return create;
            }
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type?.GetNestedType("UxmlFactory") is { } factoryType && typeof(IUxmlFactory).IsAssignableFrom(factoryType)) {
                var factory = (IUxmlFactory)Activator.CreateInstance(factoryType);
                create = bag => factory.Create(bag, default);
            }
            else if (type != null && typeof(VisualElement).IsAssignableFrom(type)) {
                var traitsOwner = type;
                while (traitsOwner.GetNestedType("UxmlTraits") == null) {
                    traitsOwner = traitsOwner.BaseType;
                }
                var traits = (UxmlTraits)Activator.CreateInstance(traitsOwner.GetNestedType("UxmlTraits"));
                create = bag => {
                    var ve = (VisualElement)Activator.CreateInstance(type);
                    traits.Init(ve, bag, default);
                    return ve;
                };
            }
            return s_Factories[typeName] = create;
        }
    }
}
