// Stand-in for DevExpress XPO, which no registry serves here: a lazily loaded collection of persistent objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Loads on first use the non-deleted objects of T that fit Criteria (or, as an association, those
    /// whose reference points at the owner). Filter narrows the loaded objects in memory. With
    /// LoadingEnabled false it is a plain list of what is added.
    /// </summary>
    public class XPCollection<T> : IEnumerable<T>, IDisposable, IAssociationCollection
    {
        readonly List<T> items = new List<T>();
        readonly PersistentBase owner;
        readonly XPMemberInfo member;
        List<T> view;
        CriteriaOperator criteria, filter;
        bool loaded;

        public XPCollection() : this(XpoDefault.Session) { }
        public XPCollection(Session session) : this(session, (CriteriaOperator)null) { }

        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties)
        {
            Session = session;
            this.criteria = criteria;
            Sorting.AddRange(sortProperties ?? new SortProperty[0]);
        }

        internal XPCollection(Session session, PersistentBase owner, XPMemberInfo member) : this(session)
        {
            this.owner = owner;
            this.member = member;
        }

        public Session Session { get; }
        public CriteriaOperator Criteria { get => criteria; set { criteria = value; Reset(); } }
        public CriteriaOperator Filter { get => filter; set { filter = value; Changed(); } }
        public string CriteriaString => criteria?.ToString();
        public bool LoadingEnabled { get; set; } = true;
        public SortingCollection Sorting { get; } = new SortingCollection();
        public bool IsLoaded => loaded;
        XPMemberInfo IAssociationCollection.Member => member;

        public void Load()
        {
            if (loaded)
                return;
            loaded = true;
            if (!LoadingEnabled)
                return;
            var ci = XPClassInfo.Get(typeof(T));
            var objects = owner != null ? Session.LoadAssociation(ci, member, owner) : Session.LoadAll(ci);
            items.AddRange(Sorting.Apply(objects.Where(o => CriteriaOperator.Fits(criteria, o)).Cast<T>()));
            Changed();
        }

        public void Reload()
        {
            Reset();
            Load();
        }

        void Reset()
        {
            loaded = false;
            items.Clear();
            Changed();
        }

        void Changed() => view = null;

        List<T> View
        {
            get
            {
                Load();
                return view ?? (view = filter is null ? items : items.Where(o => filter.Fit(o)).ToList());
            }
        }

        public T Lookup(object key)
        {
            Load();
            return items.FirstOrDefault(o => ValueComparer.Eq(((PersistentBase)(object)o).KeyValue, key));
        }

        public T get_Object(int index) => this[index];

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Add(item);
        }

        /// <summary>
        /// Does nothing in this stub, which raises no change events; in XPO's XPCollection it holds
        /// back the collection's change notifications until ResumeChangedEvents is called.
        /// </summary>
        public void SuspendChangedEvents() { }

        public void ResumeChangedEvents() { }

        void IAssociationCollection.Take(PersistentBase item)
        {
            if (loaded && !items.Contains((T)(object)item))
            {
                items.Add((T)(object)item);
                Changed();
            }
        }

        void IAssociationCollection.Drop(PersistentBase item)
        {
            if (loaded && items.Remove((T)(object)item))
                Changed();
        }

        public T this[int index] => View[index];

        public int Count => View.Count;

        /// <summary>Adds an object once; in an association it also points the object's reference at the owner.</summary>
        public void Add(T item)
        {
            Load();
            if (owner != null)
                member.SetValue((PersistentBase)(object)item, owner);
            if (!items.Contains(item))
                items.Add(item);
            Changed();
        }

        public IEnumerator<T> GetEnumerator() => View.ToList().GetEnumerator();

        /// <summary>Removes an object; in an association it also clears the object's reference.</summary>
        public bool Remove(T item)
        {
            Load();
            if (!items.Remove(item))
                return false;
            if (owner != null && ReferenceEquals(member.GetValue((PersistentBase)(object)item), owner))
                member.SetValue((PersistentBase)(object)item, null);
            Changed();
            return true;
        }

        public void Dispose() { }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
