// Stand-in for DevExpress XPO, which no registry serves here: a lazily loaded collection of persistent objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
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
    public class XPCollection<T> : IList<T>, IList, IBindingList, IDisposable, IAssociationCollection
    {
        readonly List<T> items = new List<T>();
        readonly PersistentBase owner;
        readonly XPMemberInfo member;
        List<T> view;
        CriteriaOperator criteria, filter;
        bool loaded;
        int suspended;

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

        void Changed()
        {
            view = null;
            if (suspended == 0)
                ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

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
            SuspendChangedEvents();
            foreach (var item in items.ToList())
                Add(item);
            ResumeChangedEvents();
        }

        public void SuspendChangedEvents() => suspended++;

        public void ResumeChangedEvents()
        {
            if (--suspended == 0)
                Changed();
        }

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

        public T this[int index]
        {
            get => View[index];
            set { items[items.IndexOf(View[index])] = value; Changed(); }
        }

        public int Count => View.Count;
        public bool IsReadOnly => false;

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

        public void Clear()
        {
            Load();
            items.Clear();
            Changed();
        }

        public bool Contains(T item) => View.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => View.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => View.ToList().GetEnumerator();
        public int IndexOf(T item) => View.IndexOf(item);

        public void Insert(int index, T item) => Add(item);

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

        public void RemoveAt(int index) => Remove(View[index]);
        public void Dispose() { }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        object IList.this[int index] { get => this[index]; set => this[index] = (T)value; }
        bool IList.IsFixedSize => false;
        int IList.Add(object value) { Add((T)value); return IndexOf((T)value); }
        bool IList.Contains(object value) => value is T t && Contains(t);
        int IList.IndexOf(object value) => value is T t ? IndexOf(t) : -1;
        void IList.Insert(int index, object value) => Insert(index, (T)value);
        void IList.Remove(object value) { if (value is T t) Remove(t); }
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array array, int index) { foreach (var item in this) array.SetValue(item, index++); }
        bool IBindingList.AllowEdit => true;
        bool IBindingList.AllowNew => false;
        bool IBindingList.AllowRemove => true;
        bool IBindingList.IsSorted => false;
        ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;
        PropertyDescriptor IBindingList.SortProperty => null;
        bool IBindingList.SupportsChangeNotification => true;
        bool IBindingList.SupportsSearching => false;
        bool IBindingList.SupportsSorting => false;
        public event ListChangedEventHandler ListChanged;
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        object IBindingList.AddNew() => throw new NotSupportedException();
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw new NotSupportedException();
        int IBindingList.Find(PropertyDescriptor property, object key) => throw new NotSupportedException();
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveSort() { }
    }
}
