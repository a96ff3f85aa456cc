/*
 * Caches the text of enum values so each distinct value's ToString runs once. A static map keyed
 * by enum type holds one inner map per type, from value to text, and both are filled on first
 * request.
 */
using System;
using System.Collections.Generic;


namespace Assets.Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class EnumExtension
    {
        public static string ToStringEx(this Enum value)
        {
            Type enumtype = value.GetType();

            Dictionary<Enum, string> container = null;
            if (StrContainer.TryGetValue(enumtype, out container))
            {
                string strval = null;
                if (container.TryGetValue(value, out strval))
                {
                    return strval;
                }

                strval = value.ToString(); // invoke once only
                container.Add(value, strval);
                return strval;
            }

            var newContainer = new Dictionary<Enum, string>();
            string str = value.ToString();
            newContainer.Add(value, str);
            StrContainer.Add(enumtype, newContainer);
          
            return str;
        }

        /// <summary>
        /// Entries are added the first time a value is asked for and never removed, so the map
        /// grows with each distinct value seen.
        /// </summary>
        static Dictionary<Type, Dictionary<Enum, string>> StrContainer = new Dictionary<Type, Dictionary<Enum, string>>();
    }
}
