// Stand-in for Zenject: the attribute, the lifecycle interfaces, the exception and the injection context.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
        /// <summary>
        /// Only Optional is kept here; Zenject's attribute also takes an Id and a Source.
        /// </summary>
        public bool Optional { get; set; }
    }

    public interface IInitializable { void Initialize(); }
    public interface ITickable { void Tick(); }
    public interface ILateTickable { void LateTick(); }
    public interface ILateDisposable { void LateDispose(); }
    public interface IValidatable { void Validate(); }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }

    // What is asked for (MemberType), for whom (ObjectType), and the container asked.
    public class InjectContext
    {
        public DiContainer Container { get; }
        /// <summary>
        /// These are public properties in Zenject but internal fields here.
        /// </summary>
        internal readonly Type MemberType;
        internal readonly Type ObjectType;
        internal readonly bool Optional;

        internal InjectContext(DiContainer container, Type memberType, Type objectType, bool optional)
        {
            Container = container;
            MemberType = memberType;
            ObjectType = objectType;
            Optional = optional;
        }
    }
}
