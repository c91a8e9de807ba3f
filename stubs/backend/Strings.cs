// Stand-in for the broker backend (see README "Backend stand-in"). Every path, method, header and
// JSON key the client uses is one of its hidden strings: they are read here from the built
// program's own Resources.StringTable by reflection, by accessor name, and never spelled out.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Backend
{
    static class S
    {
        static Type table;
        static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

        public static Assembly App { get; private set; }

        public static void Load(Assembly app)
        {
            App = app;
            table = app.GetType("Resources.StringTable", true);
        }

        /// <summary>The value of StringTable.<paramref name="accessor"/>().</summary>
        public static string Of(string accessor)
        {
            lock (cache)
            {
                string value;
                if (cache.TryGetValue(accessor, out value)) return value;
                MethodInfo method = table.GetMethod(accessor, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method == null) throw new ArgumentException("StringTable has no accessor " + accessor);
                value = (string)method.Invoke(null, null);
                cache[accessor] = value;
                return value;
            }
        }

        /// <summary>Calls a static method of the program (for rules the client and the server share).</summary>
        public static object Call(string type, string method, params object[] args)
        {
            return App.GetType(type, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
        }
    }
}
