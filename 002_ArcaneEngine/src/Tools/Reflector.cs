using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Arcane.Engine.Tools
{
    /// <summary>
    /// Finds types and methods in the loaded Arcane assemblies: the engine and the running program.
    /// </summary>
    public sealed class Reflector
    {
        public static Reflector Global { get; private set; } = new Reflector();

        private Reflector()
        {
        }

        public IEnumerable<Type> GetTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name.StartsWith("Arcane"))
                .SelectMany(a => a.GetTypes());
        }

        public IEnumerable<MethodInfo> GetMethods()
        {
            return GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }

        /// <summary>
        /// Returns, by step, the inner step and method of every static method carrying T, once for
        /// each attribute it carries.
        /// </summary>
        public Dictionary<uint, List<Pair<uint, MethodInfo>>> GetStartMethods<T>() where T : Attribute, iStartAttribute
        {
            var Steps = new Dictionary<uint, List<Pair<uint, MethodInfo>>>();
            foreach (MethodInfo Method in GetMethods())
            {
                foreach (T Attribute in Method.GetCustomAttributes(typeof(T), false))
                {
                    iStartAttribute Start = Attribute;
                    List<Pair<uint, MethodInfo>> Methods;
                    if (!Steps.TryGetValue(Start.Step, out Methods))
                        Steps.Add(Start.Step, Methods = new List<Pair<uint, MethodInfo>>());
                    Methods.Add(new Pair<uint, MethodInfo>(Start.InnerStep, Method));
                }
            }
            return Steps;
        }
    }
}
