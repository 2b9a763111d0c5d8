// Stand-in for DevExpress XPO, which no registry serves here: a session with its own connection and identity map.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using MySqlConnector;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Has its own connection: taken from the pool per statement until the first raw SQL statement,
    /// then held open (so that SET affects the statements after it). Keeps one object per row (identity
    /// map by class and key); loading a row sets its references through the map, so cycles and repeated
    /// references are one object, and an object without local changes takes the values of a changed
    /// row. Save() and Delete() write at once (Delete sets GCRecord); a UnitOfWork defers them to
    /// CommitChanges().
    /// </summary>
    public class Session : IDisposable
    {
        static readonly Random random = new Random();
        readonly SimpleDataLayer layer;
        readonly MySqlConnection connection;
        readonly Dictionary<Type, Dictionary<object, PersistentBase>> map = new Dictionary<Type, Dictionary<object, PersistentBase>>();
        /// <summary>Objects made on this session that have no row yet.</summary>
        readonly List<PersistentBase> created = new List<PersistentBase>();
        bool pinned;

        public Session() : this(XpoDefault.DataLayer) { }

        public Session(IDataLayer layer)
        {
            // Any data layer other than SimpleDataLayer throws InvalidCastException here, while
            // XPO's Session accepts any IDataLayer implementation.
            this.layer = (SimpleDataLayer)layer;
            connection = new MySqlConnection(this.layer.ConnectionString);
        }

        public IDataLayer DataLayer => layer;
        public IDbConnection Connection => connection;
        internal virtual bool Deferred => false;
        internal object SyncRoot => layer.SyncRoot;

        public void Connect()
        {
            lock (SyncRoot)
                if (connection.State != ConnectionState.Open)
                {
                    if (connection.State != ConnectionState.Closed)
                        connection.Close();
                    connection.Open();
                }
        }

        internal void Created(PersistentBase o)
        {
            lock (SyncRoot)
                created.Add(o);
        }

        /// <summary>Every object of this session: the new ones and those in the identity map.</summary>
        internal List<PersistentBase> Objects() => created.Concat(map.Values.SelectMany(d => d.Values)).ToList();

        public XPClassInfo GetClassInfo<T>() => XPClassInfo.Get(typeof(T));
        public XPClassInfo GetClassInfo(Type classType) => XPClassInfo.Get(classType);
        public XPQuery<T> Query<T>() => new XPQuery<T>(this);

        public T GetObjectByKey<T>(object id) => (T)Get(typeof(T), id, false);
        public T GetObjectByKey<T>(object id, bool alwaysGetFromDb) => (T)Get(typeof(T), id, alwaysGetFromDb);
        public object GetObjectByKey(Type classType, object id) => Get(classType, id, false);

        object Get(Type type, object id, bool fromDb)
        {
            if (id == null)
                return null;
            var ci = XPClassInfo.Get(type);
            var key = ci.NormalizeKey(id);
            lock (SyncRoot)
            {
                var o = Lookup(type, key);
                if (o == null || fromDb)
                {
                    Load(ci, $"`{ci.KeyProperty.Name}` = @p0", true, fromDb, key);
                    o = Lookup(type, key);
                }
                return o == null || o.IsDeleted ? null : o;
            }
        }

        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);

        /// <summary>
        /// Loads every undeleted row of the class and tests the criteria in memory, where XPO's
        /// FindObject turns the criteria into the SELECT's WHERE clause.
        /// </summary>
        public object FindObject(Type classType, CriteriaOperator criteria) =>
            LoadAll(XPClassInfo.Get(classType)).FirstOrDefault(o => CriteriaOperator.Fits(criteria, o));

        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted, bool force)
        {
            // Criteria, sorting and topSelectedRecords are applied in memory after all rows of the
            // class are loaded, where XPO builds them into the SELECT sent to the database.
            var list = Load(classInfo, null, selectDeleted, force).Where(o => (selectDeleted || !o.IsDeleted) && CriteriaOperator.Fits(criteria, o));
            if (sorting != null)
                list = sorting.Apply(list);
            return (topSelectedRecords > 0 ? list.Take(topSelectedRecords) : list).ToList();
        }

        public SelectedData ExecuteQuery(string sql) => Select(sql, new object[0], true);

        /// <summary>Calls the stored procedure with the values as positional arguments.</summary>
        public SelectedData ExecuteSproc(string sprocName, params OperandValue[] parameters)
        {
            parameters = parameters ?? new OperandValue[0];
            return Select($"CALL `{sprocName}`({string.Join(", ", parameters.Select((p, i) => "@p" + i))})", parameters.Select(p => p?.Value).ToArray(), true);
        }

        public void Save(object theObject)
        {
            var o = (PersistentBase)theObject;
            var s = o.Session ?? this;
            if (!s.Deferred)
                s.Write(o);
            if (!o.IsDeleted)
                o.AddToAssociations();
        }

        public void Delete(object theObject)
        {
            var o = (PersistentBase)theObject;
            var s = o.Session ?? this;
            lock (s.SyncRoot)
            {
                if (o.IsDeleted)
                    return;
                lock (random)
                    o.gcRecord = random.Next(1, int.MaxValue);
                o.RemoveFromAssociations();
                if (!s.Deferred)
                    s.Write(o);
            }
        }

        public void Delete(ICollection objects)
        {
            foreach (var o in objects.Cast<object>().ToList())
                Delete(o);
        }

        /// <summary>Reads the object's row again; local changes are lost.</summary>
        public void Reload(object theObject)
        {
            var o = (PersistentBase)theObject;
            var ci = o.ClassInfo;
            if (o.Persisted)
                (o.Session ?? this).Load(ci, $"`{ci.KeyProperty.Name}` = @p0", true, true, o.snapshot[ci.Members.IndexOf(ci.KeyProperty)]);
        }

        /// <summary>
        /// forceAggregatesReload is ignored in this stub, while XPO's overload with true also
        /// reloads the object's aggregated objects.
        /// </summary>
        public void Reload(object theObject, bool forceAggregatesReload) => Reload(theObject);

        internal List<PersistentBase> LoadAll(XPClassInfo ci) => Load(ci, null, false, false).Where(o => !o.IsDeleted).ToList();

        /// <summary>The objects of ci whose reference member points at owner, in the database or changed so in this session.</summary>
        internal List<PersistentBase> LoadAssociation(XPClassInfo ci, XPMemberInfo member, PersistentBase owner)
        {
            lock (SyncRoot)
            {
                var list = owner.Persisted ? Load(ci, $"`{member.Name}` = @p0", false, false, owner.KeyValue) : new List<PersistentBase>();
                if (map.TryGetValue(ci.ClassType, out var d))
                    list.AddRange(d.Values);
                list.AddRange(created.Where(ci.ClassType.IsInstanceOfType));
                return list.Distinct().Where(o => !o.IsDeleted && ValueComparer.Eq(member.GetValue(o), owner)).ToList();
            }
        }

        /// <summary>Loads the rows of ci matching where into the identity map; refresh overwrites local changes.</summary>
        internal List<PersistentBase> Load(XPClassInfo ci, string where, bool withDeleted, bool refresh, params object[] args)
        {
            lock (SyncRoot)
            {
                layer.Prepare(ci, this);
                var conditions = new[] { withDeleted ? null : "`GCRecord` IS NULL", where }.Where(c => c != null).ToList();
                var sql = $"SELECT {ci.SelectList} FROM `{ci.TableName}`" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
                var pending = new List<(PersistentBase Obj, XPMemberInfo Member, object Key)>();
                var result = Rows(sql, args).Select(r => Materialize(ci, r, refresh, pending)).ToList();
                foreach (var g in pending.GroupBy(p => p.Member.ReferenceType))
                {
                    var target = g.Key;
                    var missing = g.Select(p => p.Key).Distinct().Where(k => Lookup(target.ClassType, k) == null).ToArray();
                    if (missing.Length > 0)
                        Load(target, $"`{target.KeyProperty.Name}` IN ({string.Join(", ", missing.Select((k, i) => "@p" + i))})", true, false, missing);
                    foreach (var p in g)
                    {
                        var value = Lookup(target.ClassType, p.Key);
                        p.Member.SetValue(p.Obj, value);
                        if (value == null)
                            p.Obj.snapshot[p.Obj.ClassInfo.Members.IndexOf(p.Member)] = null;
                    }
                }
                return result;
            }
        }

        PersistentBase Materialize(XPClassInfo ci, object[] row, bool refresh, List<(PersistentBase, XPMemberInfo, object)> pending)
        {
            int n = ci.Members.Count;
            var values = new object[n + 1];
            for (int i = 0; i < n; i++)
            {
                var m = ci.Members[i];
                values[i] = m.ReferenceType == null ? XPMemberInfo.ConvertValue(row[i], m.MemberType) : row[i] == null ? null : XPMemberInfo.ConvertValue(row[i], m.StorageType);
            }
            values[n] = row[n] == null ? null : (object)Convert.ToInt32(row[n]);
            var o = Lookup(ci.ClassType, values[ci.Members.IndexOf(ci.KeyProperty)]);
            bool fresh = o == null;
            if (fresh)
            {
                o = (PersistentBase)Activator.CreateInstance(ci.ClassType, this);
                created.RemoveAt(created.LastIndexOf(o));
            }
            else if (!refresh && (!SameValues(ci.GetValues(o), o.snapshot) || SameValues(values, o.snapshot)))
                return o;
            for (int i = 0; i < n; i++)
            {
                var m = ci.Members[i];
                if (m.ReferenceType == null || values[i] == null)
                    m.SetValue(o, values[i]);
                else
                    pending.Add((o, m, values[i]));
            }
            o.gcRecord = (int?)values[n];
            o.snapshot = values;
            if (fresh)
                Register(o);
            return o;
        }

        PersistentBase Lookup(Type type, object key) =>
            map.TryGetValue(type, out var d) && d.TryGetValue(key, out var o) ? o : null;

        void Register(PersistentBase o)
        {
            if (!map.TryGetValue(o.GetType(), out var d))
                map[o.GetType()] = d = new Dictionary<object, PersistentBase>();
            d[o.KeyValue] = o;
        }

        static bool SameValues(object[] a, object[] b) =>
            a.Length == b.Length && a.Zip(b, (x, y) => x is byte[] bx && y is byte[] by ? bx.SequenceEqual(by) : Equals(x, y)).All(e => e);

        /// <summary>Inserts a new object (first the new objects it references) or updates the changed columns of a loaded one.</summary>
        internal void Write(PersistentBase o)
        {
            lock (SyncRoot)
            {
                if (o.writing || !o.Persisted && o.IsDeleted)
                    return;
                var ci = o.ClassInfo;
                layer.Prepare(ci, this);
                o.writing = true;
                try
                {
                    foreach (var m in ci.Members)
                        if (m.ReferenceType != null && m.GetValue(o) is PersistentBase r && !r.Persisted)
                            (r.Session ?? this).Write(r);
                    var key = ci.KeyProperty;
                    int k = ci.Members.IndexOf(key);
                    if (!o.Persisted)
                    {
                        if (key.AutoGenerate && key.StorageType == typeof(Guid) && Equals(key.GetValue(o), Guid.Empty))
                            key.SetValue(o, Guid.NewGuid());
                        var values = ci.GetValues(o);
                        bool auto = key.AutoGenerate && key.StorageType != typeof(Guid) && Convert.ToInt64(values[k]) == 0;
                        var cols = Enumerable.Range(0, values.Length).Where(i => !auto || i != k).ToList();
                        var id = Execute($"INSERT INTO `{ci.TableName}` ({string.Join(", ", cols.Select(i => $"`{Column(ci, i)}`"))}) VALUES ({string.Join(", ", cols.Select((i, p) => "@p" + p))})",
                            cols.Select(i => values[i]).ToArray());
                        if (auto)
                            key.SetValue(o, values[k] = XPMemberInfo.ConvertValue(id, key.StorageType));
                        o.snapshot = values;
                        created.Remove(o);
                        Register(o);
                    }
                    else
                    {
                        var values = ci.GetValues(o);
                        var changed = Enumerable.Range(0, values.Length).Where(i => !SameValues(new[] { values[i] }, new[] { o.snapshot[i] })).ToList();
                        if (changed.Count == 0)
                            return;
                        Execute($"UPDATE `{ci.TableName}` SET {string.Join(", ", changed.Select((i, p) => $"`{Column(ci, i)}` = @p{p}"))} WHERE `{key.Name}` = @p{changed.Count}",
                            changed.Select(i => values[i]).Append(o.snapshot[k]).ToArray());
                        o.snapshot = values;
                    }
                }
                finally
                {
                    o.writing = false;
                }
            }
        }

        static string Column(XPClassInfo ci, int i) => i < ci.Members.Count ? ci.Members[i].Name : "GCRecord";

        MySqlCommand Command(string sql, object[] args)
        {
            Connect();
            var cmd = new MySqlCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, XPMemberInfo.ToDb(args[i]));
            return cmd;
        }

        /// <summary>Runs a statement without result; returns the auto-increment id it generated. A refused statement throws SqlExecutionErrorException around the database's error.</summary>
        internal long Execute(string sql, params object[] args)
        {
            lock (SyncRoot)
                try
                {
                    using (var cmd = Command(sql, args))
                    {
                        cmd.ExecuteNonQuery();
                        return cmd.LastInsertedId;
                    }
                }
                catch (MySqlException e)
                {
                    throw new DB.Exceptions.SqlExecutionErrorException(sql, e);
                }
                finally
                {
                    Release();
                }
        }

        void Release()
        {
            if (!pinned)
                connection.Close();
        }

        internal List<object[]> Rows(string sql, params object[] args) => Select(sql, args, false).ResultSet[0].Rows.Select(r => r.Values).ToList();

        SelectedData Select(string sql, object[] args, bool pin)
        {
            lock (SyncRoot)
            {
                pinned |= pin;
                try
                {
                    return Read(sql, args);
                }
                finally
                {
                    Release();
                }
            }
        }

        SelectedData Read(string sql, object[] args)
        {
            using (var cmd = Command(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                var sets = new List<SelectStatementResult>();
                do
                {
                    if (reader.FieldCount == 0)
                        continue;
                    var rows = new List<SelectStatementResultRow>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(new SelectStatementResultRow { Values = values.Select(v => v is DBNull ? null : v).ToArray() });
                    }
                    sets.Add(new SelectStatementResult { Rows = rows.ToArray() });
                } while (reader.NextResult());
                if (sets.Count == 0)
                    sets.Add(new SelectStatementResult { Rows = new SelectStatementResultRow[0] });
                return new SelectedData { ResultSet = sets.ToArray() };
            }
        }

        public virtual void Dispose() => connection.Close();
    }
}
