// Stand-in for DevExpress XPO, which no registry serves here: the mapping of a persistent class to its table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;

namespace DevExpress.Xpo.Metadata
{
    /// <summary>
    /// The table of a persistent class (named after the class) and its columns: the public read-write
    /// properties of a mappable type in declaration order, then GCRecord. A class without [Key] gets a
    /// hidden auto-increment key column OID.
    /// </summary>
    public class XPClassInfo
    {
        static readonly Dictionary<Type, XPClassInfo> cache = new Dictionary<Type, XPClassInfo>();

        XPClassInfo(Type type)
        {
            ClassType = type;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(PersistentBase); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(p => p.MetadataToken))
                {
                    if (p.GetIndexParameters().Length > 0 || !p.CanRead || p.GetSetMethod() == null
                        || p.IsDefined(typeof(NonPersistentAttribute), true) || !XPMemberInfo.IsMappable(p.PropertyType))
                        continue;
                    var m = new XPMemberInfo(p);
                    int i = Members.FindIndex(x => x.Name == p.Name);
                    if (i >= 0) Members[i] = m; else Members.Add(m);
                }
            KeyProperty = Members.FirstOrDefault(m => m.IsKey);
            if (KeyProperty == null)
                Members.Insert(0, KeyProperty = new XPMemberInfo());
        }

        internal static XPClassInfo Get(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var ci))
                    cache[type] = ci = new XPClassInfo(type);
                return ci;
            }
        }

        public Type ClassType { get; }
        public XPMemberInfo KeyProperty { get; }
        internal List<XPMemberInfo> Members { get; } = new List<XPMemberInfo>();
        internal string TableName => ClassType.Name;

        internal object NormalizeKey(object key) =>
            key is PersistentBase p ? p.KeyValue : XPMemberInfo.ConvertValue(key, KeyProperty.StorageType);

        internal string SelectList => string.Join(", ", Members.Select(m => "`" + m.Name + "`")) + ", `GCRecord`";

        /// <summary>The column values of o (references as their key) followed by GCRecord.</summary>
        internal object[] GetValues(PersistentBase o)
        {
            var v = new object[Members.Count + 1];
            for (int i = 0; i < Members.Count; i++)
                v[i] = Members[i].GetColumnValue(o);
            v[Members.Count] = o.gcRecord;
            return v;
        }
    }
}
