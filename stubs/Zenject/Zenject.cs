// Replacement for Zenject, the dependency injection framework: a container with the binders the game uses,
// [Inject] fields, ScriptableObjectInstaller and IInitializable. A scene's container sees its parent's bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute { }

    public interface IInitializable
    {
        void Initialize();
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        [Inject] DiContainer container;
        protected DiContainer Container => container;
        public abstract void InstallBindings();
    }

    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller { }

    public class ConcreteBinder
    {
        readonly Binding binding;
        internal ConcreteBinder(Binding binding) { this.binding = binding; }

        /// <summary>
        /// Does nothing: every binding in this stub keeps the first instance it builds, so a
        /// binding without AsSingle is shared too, unlike Zenject's default of a new instance per
        /// resolve.
        /// </summary>
        public ConcreteBinder AsSingle() => this;
        public ConcreteBinder WithArguments(params object[] args) { binding.Arguments = args; return this; }
        public ConcreteBinder FromComponentInHierarchy() { binding.FromHierarchy = true; return this; }
        public void NonLazy() => binding.NonLazy = true;
    }

    class Binding
    {
        public Type Concrete;
        public Type[] Contracts;
        public object[] Arguments = new object[0];
        public bool NonLazy, FromHierarchy;
        public object Instance;
    }

    public class DiContainer
    {
        readonly DiContainer parent;
        readonly List<Binding> bindings = new List<Binding>();

        public DiContainer(DiContainer parent = null) { this.parent = parent; }

        public ConcreteBinder Bind<T>() => Add(typeof(T), typeof(T));
        public ConcreteBinder BindInterfacesAndSelfTo<T>() => Add(typeof(T), typeof(T).GetInterfaces().Append(typeof(T)).ToArray());

        ConcreteBinder Add(Type concrete, params Type[] contracts)
        {
            var b = new Binding { Concrete = concrete, Contracts = contracts };
            bindings.Add(b);
            return new ConcreteBinder(b);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (type == typeof(DiContainer)) return this;
            // With several bindings for one type this takes the first, where Zenject throws on a
            // single-value resolve.
            var b = bindings.FirstOrDefault(x => x.Contracts.Contains(type));
            if (b != null) return Get(b);
            if (parent != null) return parent.Resolve(type);
            // Zenject throws its own ZenjectException here instead.
            throw new InvalidOperationException("Unable to resolve " + type.Name);
        }

        object Get(Binding b)
        {
            if (b.Instance != null) return b.Instance;
            if (b.FromHierarchy)
                return b.Instance = Engine.Roots.SelectMany(r => r.gameObject.GetComponentsInChildren<Component>(true))
                    .First(c => b.Concrete.IsInstanceOfType(c));
            var ctor = b.Concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = b.Arguments.ToList();
            var values = ctor.GetParameters().Select(p =>
            {
                var arg = args.FirstOrDefault(a => p.ParameterType.IsInstanceOfType(a));
                if (arg == null) return Resolve(p.ParameterType);
                args.Remove(arg);
                return arg;
            }).ToArray();
            b.Instance = ctor.Invoke(values);
            Inject(b.Instance);
            return b.Instance;
        }

        /// <summary>Fills the [Inject] fields of the object, private ones and those of base classes too.</summary>
        public void Inject(object target)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsDefined(typeof(InjectAttribute))) f.SetValue(target, Resolve(f.FieldType));
        }

        /// <summary>Once the installers are in: makes the NonLazy bindings, then runs the IInitializables in binding order.</summary>
        public void ResolveRoots()
        {
            foreach (var b in bindings.Where(b => b.NonLazy).ToList()) Get(b);
            foreach (var b in bindings.Where(b => b.Contracts.Contains(typeof(IInitializable))).ToList())
                ((IInitializable)Get(b)).Initialize();
        }
    }
}
