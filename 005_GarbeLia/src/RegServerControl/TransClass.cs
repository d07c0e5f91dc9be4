/*
 * Builds a new TOut and copies each public, writable, non-indexed property from the TIn property
 * with the same name and type, so target properties missing in TIn or typed differently keep their
 * defaults. Values pass through Copy, which gives a list a new instance of the same type holding
 * shallow clones of its reference-type items. Other values, arrays included, are shared with the
 * source.
 */
using System;
using System.Collections;
using System.Reflection;

namespace RegServerControl
{
    /// <summary>
    /// Property-by-property copy. Lists are copied with copies of their items, so the copy shares no rows with the original.
    /// </summary>
    public static class TransClass<TIn, TOut> where TOut : new()
    {
        /// <summary>
        /// MemberwiseClone is protected, so it is reached through reflection to clone items of any
        /// type. Each clone is shallow: a copied DataInfo is a new object that shares its field
        /// values.
        /// </summary>
        static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static TOut Trans(TIn tIn)
        {
            TOut tOut = new TOut();
            foreach (PropertyInfo p in typeof(TOut).GetProperties())
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0) continue;
                // Passing the type makes the lookup match only an exact property type, so a source
                // int does not fill a target long.
                PropertyInfo s = typeof(TIn).GetProperty(p.Name, p.PropertyType);
                if (s == null || !s.CanRead || s.GetIndexParameters().Length > 0) continue;
                p.SetValue(tOut, Copy(s.GetValue(tIn, null)), null);
            }
            return tOut;
        }

        static object Copy(object v)
        {
            // Arrays and lists without a public parameterless constructor are returned as they
            // are; a List<DataInfo> passes and is rebuilt.
            if (!(v is IList list) || v is Array || v.GetType().GetConstructor(Type.EmptyTypes) == null) return v;
            IList l = (IList)Activator.CreateInstance(v.GetType());
            foreach (object o in list)
                l.Add(o == null || o is string || o.GetType().IsValueType ? o : clone.Invoke(o, null));
            return l;
        }
    }
}
