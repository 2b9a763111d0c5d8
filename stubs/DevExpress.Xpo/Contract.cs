// Stand-in for DevExpress XPO, which no registry serves here: the public surface that the library
// and its model use. TEMPORARY SKELETON: every body below is replaced by the working stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum AutoCreateOption { None, SchemaAlreadyExists, DatabaseAndSchema }

    public interface IDataLayer : IDisposable
    {
        AutoCreateOption AutoCreateOption { get; }
    }

    public class SimpleDataLayer : IDataLayer
    {
        public static bool SuppressReentrancyAndThreadSafetyCheck { get; set; }
        public SimpleDataLayer(string connectionString, AutoCreateOption autoCreateOption) { throw new NotImplementedException(); }
        public AutoCreateOption AutoCreateOption => throw new NotImplementedException();
        public void Dispose() { }
    }

    public static class XpoDefault
    {
        public static IDataLayer DataLayer { get; set; }
        public static Session Session { get; set; }
        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption) => throw new NotImplementedException();
    }

    public class Session : IDisposable
    {
        public Session() { throw new NotImplementedException(); }
        public Session(IDataLayer layer) { throw new NotImplementedException(); }
        public IDataLayer DataLayer => throw new NotImplementedException();
        public IDbConnection Connection => throw new NotImplementedException();
        public void Connect() { throw new NotImplementedException(); }
        public T GetObjectByKey<T>(object id) { throw new NotImplementedException(); }
        public T GetObjectByKey<T>(object id, bool alwaysGetFromDb) { throw new NotImplementedException(); }
        public object GetObjectByKey(Type classType, object id) { throw new NotImplementedException(); }
        public T FindObject<T>(CriteriaOperator criteria) { throw new NotImplementedException(); }
        public object FindObject(Type classType, CriteriaOperator criteria) { throw new NotImplementedException(); }
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted, bool force) { throw new NotImplementedException(); }
        public XPClassInfo GetClassInfo<T>() { throw new NotImplementedException(); }
        public XPClassInfo GetClassInfo(Type classType) { throw new NotImplementedException(); }
        public XPQuery<T> Query<T>() { throw new NotImplementedException(); }
        public SelectedData ExecuteQuery(string sql) { throw new NotImplementedException(); }
        public SelectedData ExecuteSproc(string sprocName, params OperandValue[] parameters) { throw new NotImplementedException(); }
        public void Save(object theObject) { throw new NotImplementedException(); }
        public void Delete(object theObject) { throw new NotImplementedException(); }
        public void Delete(ICollection objects) { throw new NotImplementedException(); }
        public void Reload(object theObject) { throw new NotImplementedException(); }
        public void Reload(object theObject, bool forceAggregatesReload) { throw new NotImplementedException(); }
        public virtual void Dispose() { }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork() { throw new NotImplementedException(); }
        public UnitOfWork(IDataLayer layer) { throw new NotImplementedException(); }
        public void CommitChanges() { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Persistent base. A model class's persistent properties are its public read-write properties
    /// (auto-properties are enough): simple values, enums, byte[] and references to other persistent
    /// classes (stored as the referenced key). Read-only properties, [NonPersistent] ones and
    /// XPCollection&lt;T&gt; association properties are not columns.
    /// </summary>
    public abstract class PersistentBase
    {
        protected PersistentBase(Session session) { throw new NotImplementedException(); }
        protected PersistentBase() { throw new NotImplementedException(); }
        public Session Session => throw new NotImplementedException();
        public bool IsDeleted => throw new NotImplementedException();
        public XPClassInfo ClassInfo => throw new NotImplementedException();
        public object this[string propertyName] { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual void Save() { throw new NotImplementedException(); }
        public virtual void Delete() { throw new NotImplementedException(); }
        public virtual void Reload() { throw new NotImplementedException(); }
        /// <summary>The association collection of the property with [Association(name)]: every object of T whose reference with the same association name points at this one.</summary>
        protected XPCollection<T> GetCollection<T>(string propertyName) where T : PersistentBase { throw new NotImplementedException(); }
    }

    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject(Session session) : base(session) { }
        protected XPBaseObject() : base() { }
    }

    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject(Session session) : base(session) { }
        protected XPCustomObject() : base() { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute() { }
        public KeyAttribute(bool autoGenerate) { AutoGenerate = autoGenerate; }
        public bool AutoGenerate { get; }
    }

    /// <summary>String column size; Unlimited gives LONGTEXT.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute
    {
        public const int Unlimited = -1;
        public SizeAttribute(int size) { Size = size; }
        public int Size { get; }
    }

    /// <summary>Marks both ends of a one-to-many association: the reference property and the XPCollection property carry the same name.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute { }

    public class SortProperty
    {
        public SortProperty(string propertyName, SortingDirection direction) { PropertyName = propertyName; Direction = direction; }
        public string PropertyName { get; }
        public SortingDirection Direction { get; }
    }

    public class SortingCollection : List<SortProperty> { }

    public class XPCollection { }

    public class XPCollection<T> : IList<T>, IList, IBindingList, IDisposable
    {
        public XPCollection() { throw new NotImplementedException(); }
        public XPCollection(Session session) { throw new NotImplementedException(); }
        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties) { throw new NotImplementedException(); }
        public Session Session => throw new NotImplementedException();
        public CriteriaOperator Criteria { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public CriteriaOperator Filter { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CriteriaString => throw new NotImplementedException();
        public bool LoadingEnabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public SortingCollection Sorting => throw new NotImplementedException();
        public bool IsLoaded => throw new NotImplementedException();
        public void Load() { throw new NotImplementedException(); }
        public void Reload() { throw new NotImplementedException(); }
        public T Lookup(object key) { throw new NotImplementedException(); }
        public T get_Object(int index) { throw new NotImplementedException(); }
        public void AddRange(IEnumerable<T> items) { throw new NotImplementedException(); }
        public void SuspendChangedEvents() { throw new NotImplementedException(); }
        public void ResumeChangedEvents() { throw new NotImplementedException(); }
        public T this[int index] { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Count => throw new NotImplementedException();
        public bool IsReadOnly => false;
        public void Add(T item) { throw new NotImplementedException(); }
        public void Clear() { throw new NotImplementedException(); }
        public bool Contains(T item) { throw new NotImplementedException(); }
        public void CopyTo(T[] array, int arrayIndex) { throw new NotImplementedException(); }
        public IEnumerator<T> GetEnumerator() { throw new NotImplementedException(); }
        public int IndexOf(T item) { throw new NotImplementedException(); }
        public void Insert(int index, T item) { throw new NotImplementedException(); }
        public bool Remove(T item) { throw new NotImplementedException(); }
        public void RemoveAt(int index) { throw new NotImplementedException(); }
        public void Dispose() { }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        object IList.this[int index] { get => this[index]; set => this[index] = (T)value; }
        bool IList.IsFixedSize => false;
        int IList.Add(object value) { Add((T)value); return Count - 1; }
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

    public class XPQuery<T> : IOrderedQueryable<T>
    {
        public XPQuery(Session session) { throw new NotImplementedException(); }
        public Type ElementType => typeof(T);
        public Expression Expression => throw new NotImplementedException();
        public IQueryProvider Provider => throw new NotImplementedException();
        public IEnumerator<T> GetEnumerator() { throw new NotImplementedException(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.Xpo.DB
{
    public enum SortingDirection { Ascending, Descending }

    public class SelectedData
    {
        public SelectStatementResult[] ResultSet { get; set; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResultRow[] Rows { get; set; }
    }

    public class SelectStatementResultRow
    {
        public object[] Values { get; set; }
    }
}

namespace DevExpress.Xpo.Metadata
{
    public class XPClassInfo
    {
        public Type ClassType => throw new NotImplementedException();
        public XPMemberInfo KeyProperty => throw new NotImplementedException();
    }

    public class XPMemberInfo
    {
        public string Name => throw new NotImplementedException();
        public Type StorageType => throw new NotImplementedException();
    }
}

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }
    public enum GroupOperatorType { And, Or }
    public enum UnaryOperatorType { Not, IsNull }
    public enum FunctionOperatorType { Contains, IsNull }

    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Parse(string criteria, params object[] parameters) { throw new NotImplementedException(); }
        public static CriteriaOperator And(params CriteriaOperator[] operands) { throw new NotImplementedException(); }
        public static CriteriaOperator Or(params CriteriaOperator[] operands) { throw new NotImplementedException(); }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public static implicit operator OperandValue(string value) => new OperandValue(value);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public CriteriaOperator IsNull() { throw new NotImplementedException(); }
        public CriteriaOperator IsNotNull() { throw new NotImplementedException(); }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(string propertyName, object value) { throw new NotImplementedException(); }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type) { throw new NotImplementedException(); }
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) { throw new NotImplementedException(); }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) { throw new NotImplementedException(); }
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { throw new NotImplementedException(); }
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator(string propertyName, IEnumerable values) { throw new NotImplementedException(); }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) { throw new NotImplementedException(); }
    }
}

namespace DevExpress.Data.Linq { }
namespace DevExpress.Data.Linq.Helpers { }
namespace DevExpress.Data.Filtering.Helpers { }
namespace DevExpress.Xpo.Helpers { }
namespace DevExpress.Xpo.Logger { }
namespace DevExpress.Xpo.Logger.Transport { }
