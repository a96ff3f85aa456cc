/*
 * Caches each Type's ToString text in a static map, so the string is built once per type and that
 * same string is returned on later calls.
 */
using System;
using System.Collections.Generic;

namespace Assets.Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class TypeExtension
    {
        public static string ToStringEx(this Type type)
        {
            if (StrContainer.ContainsKey(type))
            {
                return StrContainer[type];
            }

            string str = type.ToString(); // invoke once only
            StrContainer.Add(type, str);
            return str;
        }

        static Dictionary<Type, string> StrContainer = new Dictionary<Type, string>();
    }
}
