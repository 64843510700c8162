using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TelteTo.Tools
{
    /// <summary>
    /// Enthält Hilfsfunktionen rund um Reflection.
    /// </summary>
    public static class ObjectCopier
    {
        private static readonly BindingFlags flags2Use =
            BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// Kopiert die Werte aller Public-Felder und Properties einen Objekts in ein anderes (rekursiv). Exzeptionell wird
        /// bei Arrays und diese kopiert (tiefe Kopie).
        /// Die Elemente der Arrays müssen eine parameterlose Konstruktor haben und alle ihre zu kopierenden Felder/Properties muessen public sein.
        /// </summary>
        /// <param name="src">Quelle</param>
        /// <param name="dest">Ziel</param>
        public static void CopyObjValues(object src, object dest)
        {
            // Every public instance property of src must exist as a public, writable property of
            // the same name on dest; otherwise the lookup yields null or SetValue throws.
            var pInfos = GetProperties(src);
            foreach (var propInfoS in pInfos)
            {
                var t = propInfoS.PropertyType;
                var propInfoD = dest.GetType().GetProperty(propInfoS.Name, flags2Use);
                object o;
                // Simple types are tested before arrays, and the check matches substrings, so a
                // byte[] or string[] counts as simple and only its reference is copied.
                if (IsSimpleType(t))
                {
                    o = propInfoS.GetValue(src);
                }
                else if (propInfoS.PropertyType.IsArray)
                {
                    // A null source array leaves the destination property unchanged.
                    var a = (Array)propInfoS.GetValue(src);
                    if (a == null)
                        continue;
                    var tDest = GetDestType(dest, propInfoS.Name);
                    var tDestElm = tDest.GetElementType();
                    o = Array.CreateInstance(tDestElm, a.Length);
                    var aA = (Array)o;
                    int i = 0;
                    foreach (var val in a)
                    {
                        // Each element is rebuilt as the destination element type, which needs a
                        // parameterless constructor; source elements must not be null.
                        var oo = Activator.CreateInstance(tDestElm);
                        CopyObjValues(val, oo);
                        aA.SetValue(oo, i++);
                    }

                }
                else
                {
                    // Other reference types get a new destination instance filled recursively; a
                    // null value leaves dest untouched.
                    var oSource = propInfoS.GetValue(src);
                    if (oSource == null)
                        continue;
                    var tDest = GetDestType(dest, propInfoS.Name);
                    o = Activator.CreateInstance(tDest);
                    CopyObjValues(oSource, o);
                }
                propInfoD.SetValue(dest, o);
            }
        }

        private static Type GetDestType(object dest, string name)
        {
            var t = dest.GetType();
            var pInf = t.GetProperty(name, flags2Use);
            return pInf.PropertyType;
        }

        private static List<PropertyInfo> GetProperties(object src)
        {
            var fiList = new List<PropertyInfo>();
            CollectProperties(src.GetType(), flags2Use, fiList);
            return fiList;
        }

        private static void CollectProperties(Type t, BindingFlags flags, List<PropertyInfo> fInfoList)
        {
            var fInfos = t.GetProperties(flags);
            foreach (PropertyInfo fi in fInfos)
            {
                fInfoList.Add(fi);
            }
        }

        public static bool IsSimpleType(Type t)
        {
            // Matching is by substring of the full name, so Nullable<int> and DateTimeOffset also
            // count as simple. Enums, nullable or not, are simple too.
            if ((Nullable.GetUnderlyingType(t) ?? t).IsEnum) return true;
            string tKeyName = t.FullName;
            if (tKeyName.Contains("System.String")) return true;
            if (tKeyName.Contains("System.Boolean")) return true;
            if (tKeyName.Contains("System.Int64")) return true;
            if (tKeyName.Contains("System.Int32")) return true;
            if (tKeyName.Contains("System.Double")) return true;
            if (tKeyName.Contains("System.Decimal")) return true;
            if (tKeyName.Contains("System.DateTime")) return true;
            if (tKeyName.Contains("System.Byte")) return true;
            return false;
        }
    }
}
