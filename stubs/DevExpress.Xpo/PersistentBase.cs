// Stand-in for DevExpress XPO, which no registry serves here: the base of every persistent class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Persistent base. A model class's persistent properties are its public read-write properties
    /// (auto-properties are enough): simple values, enums, byte[] and references to other persistent
    /// classes (stored as the referenced key). Read-only properties, [NonPersistent] ones and
    /// XPCollection&lt;T&gt; association properties are not columns.
    /// </summary>
    public abstract class PersistentBase
    {
        /// <summary>Column values at the last load or save; null while the object has no row.</summary>
        internal object[] snapshot;
        internal int? gcRecord;
        internal int hiddenKey;
        internal bool writing;
        readonly Dictionary<string, object> collections = new Dictionary<string, object>();

        /// <summary>Without a session (null) the object belongs to XpoDefault.Session.</summary>
        protected PersistentBase(Session session)
        {
            Session = session ?? XpoDefault.Session;
            var key = ClassInfo.KeyProperty;
            if (key.AutoGenerate && key.StorageType == typeof(Guid))
                key.SetValue(this, Guid.NewGuid());
            Session?.Created(this);
        }

        protected PersistentBase() : this(XpoDefault.Session) { }

        public Session Session { get; }
        public bool IsDeleted => gcRecord != null;
        public XPClassInfo ClassInfo => XPClassInfo.Get(GetType());
        internal bool Persisted => snapshot != null;
        internal object KeyValue => ClassInfo.KeyProperty.GetValue(this);

        public object this[string propertyName]
        {
            get => Property(propertyName).GetValue(this);
            set { var p = Property(propertyName); p.SetValue(this, XPMemberInfo.ConvertValue(value, p.PropertyType)); }
        }

        PropertyInfo Property(string name) =>
            GetType().GetProperty(name) ?? throw new ArgumentException($"{GetType().Name} has no property {name}");

        public virtual void Save() => Session.Save(this);
        public virtual void Delete() => Session.Delete(this);
        public virtual void Reload() => Session.Reload(this);

        /// <summary>The key value as text, e.g. "42": dbMaps looks records up by a reference's ToString().</summary>
        public override string ToString() => KeyValue?.ToString();

        /// <summary>The association collection of the property with [Association(name)]: every object of T whose reference with the same association name points at this one.</summary>
        protected XPCollection<T> GetCollection<T>(string propertyName) where T : PersistentBase
        {
            lock (collections)
            {
                if (!collections.TryGetValue(propertyName, out var c))
                {
                    var name = GetType().GetProperty(propertyName).GetCustomAttribute<AssociationAttribute>().Name;
                    var member = XPClassInfo.Get(typeof(T)).Members.First(m => m.Association == name && m.MemberType.IsInstanceOfType(this));
                    collections[propertyName] = c = new XPCollection<T>(Session, this, member);
                }
                return (XPCollection<T>)c;
            }
        }

        /// <summary>Puts this saved object into the loaded association collections of the objects it references.</summary>
        internal void AddToAssociations() => ForAssociations(c => c.Take(this));

        /// <summary>Takes a deleted object out of the loaded association collections of the objects it references.</summary>
        internal void RemoveFromAssociations() => ForAssociations(c => c.Drop(this));

        void ForAssociations(Action<IAssociationCollection> action)
        {
            foreach (var m in ClassInfo.Members.Where(m => m.Association != null))
                if (m.GetValue(this) is PersistentBase owner)
                    lock (owner.collections)
                        foreach (var c in owner.collections.Values.OfType<IAssociationCollection>().Where(c => c.Member.Association == m.Association))
                            action(c);
        }
    }
}
