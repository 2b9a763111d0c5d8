// Stand-in for DevExpress XPO, which no registry serves here: a persistent member (one column) and its value conversions.
using System;
using System.Globalization;
using System.Reflection;
using DevExpress.Xpo;

namespace DevExpress.Xpo.Metadata
{
    public class XPMemberInfo
    {
        readonly PropertyInfo property;

        internal XPMemberInfo(PropertyInfo p)
        {
            property = p;
            Name = p.Name;
            MemberType = p.PropertyType;
            var key = p.GetCustomAttribute<KeyAttribute>();
            IsKey = key != null;
            AutoGenerate = key?.AutoGenerate ?? false;
            Size = p.GetCustomAttribute<SizeAttribute>()?.Size ?? 0;
            Association = p.GetCustomAttribute<AssociationAttribute>()?.Name;
        }

        /// <summary>The hidden auto-increment key of a class that declares no [Key].</summary>
        internal XPMemberInfo()
        {
            Name = "OID";
            MemberType = typeof(int);
            IsKey = AutoGenerate = true;
        }

        public string Name { get; }
        public Type StorageType => ReferenceType?.KeyProperty.StorageType ?? Nullable.GetUnderlyingType(MemberType) ?? MemberType;
        internal Type MemberType { get; }
        internal bool IsKey { get; }
        internal bool AutoGenerate { get; }
        internal int Size { get; }
        internal string Association { get; }
        internal XPClassInfo ReferenceType => typeof(PersistentBase).IsAssignableFrom(MemberType) ? XPClassInfo.Get(MemberType) : null;

        internal object GetValue(PersistentBase o) => property == null ? o.hiddenKey : property.GetValue(o);

        internal void SetValue(PersistentBase o, object value)
        {
            if (property == null) o.hiddenKey = (int)value;
            else property.SetValue(o, value);
        }

        internal object GetColumnValue(PersistentBase o)
        {
            var v = GetValue(o);
            return v is PersistentBase r ? r.KeyValue : v;
        }

        internal string SqlType
        {
            get
            {
                if (ReferenceType != null)
                    return ReferenceType.KeyProperty.SqlType;
                var t = StorageType;
                // A string without [Size] becomes TEXT here, while XPO itself gives an unsized
                // string property the default size of 100 characters.
                if (t == typeof(string))
                    return IsKey ? $"VARCHAR({(Size > 0 ? Size : 255)})" : Size > 0 && Size <= 255 ? $"VARCHAR({Size})" : Size < 0 || Size > 16000 ? "LONGTEXT" : "TEXT";
                if (t.IsEnum || t == typeof(int)) return "INT";
                if (t == typeof(long)) return "BIGINT";
                if (t == typeof(short)) return "SMALLINT";
                if (t == typeof(byte)) return "TINYINT UNSIGNED";
                if (t == typeof(bool)) return "TINYINT(1)";
                if (t == typeof(decimal)) return "DECIMAL(28,8)";
                if (t == typeof(double) || t == typeof(float)) return "DOUBLE";
                if (t == typeof(DateTime)) return "DATETIME(6)";
                if (t == typeof(Guid)) return "CHAR(36)";
                if (t == typeof(TimeSpan)) return "TIME(6)";
                return "LONGBLOB";
            }
        }

        internal static bool IsMappable(Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            return u.IsEnum || u == typeof(string) || u == typeof(int) || u == typeof(long) || u == typeof(short) || u == typeof(byte)
                || u == typeof(bool) || u == typeof(decimal) || u == typeof(double) || u == typeof(float) || u == typeof(DateTime)
                || u == typeof(Guid) || u == typeof(TimeSpan) || u == typeof(byte[]) || typeof(PersistentBase).IsAssignableFrom(u);
        }

        /// <summary>A database or criteria value as type t; NULL gives null, or the default of a value type (DateTime.MinValue).</summary>
        internal static object ConvertValue(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t);
            if (v == null || v is DBNull)
                return u != null || !t.IsValueType ? null : Activator.CreateInstance(t);
            u = u ?? t;
            if (u.IsInstanceOfType(v)) return v;
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (u == typeof(Guid)) return v is byte[] b ? new Guid(b) : Guid.Parse(v.ToString());
            if (u == typeof(TimeSpan)) return TimeSpan.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (u == typeof(bool) && v is string s) return bool.Parse(s);
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        /// <summary>A value as a command parameter: references as their key, enums as numbers, DateTime.MinValue as NULL.</summary>
        internal static object ToDb(object v)
        {
            if (v is PersistentBase r) v = r.KeyValue;
            if (v == null || v is DateTime d && d == DateTime.MinValue) return DBNull.Value;
            if (v is Enum) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is Guid g) return g.ToString();
            return v;
        }
    }
}
