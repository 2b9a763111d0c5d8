// Stand-in for DevExpress XPO, which no registry serves here: sort order of collections.
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo
{
    public class SortProperty
    {
        public SortProperty(string propertyName, SortingDirection direction) { PropertyName = propertyName; Direction = direction; }
        public string PropertyName { get; }
        public SortingDirection Direction { get; }
    }

    public class SortingCollection : List<SortProperty>
    {
        internal IEnumerable<T> Apply<T>(IEnumerable<T> items)
        {
            IOrderedEnumerable<T> sorted = null;
            foreach (var s in this)
            {
                var path = new OperandProperty(s.PropertyName);
                object Key(T x) => path.Evaluate(x);
                bool down = s.Direction == SortingDirection.Descending;
                sorted = sorted == null
                    ? (down ? items.OrderByDescending(Key, ValueComparer.Instance) : items.OrderBy(Key, ValueComparer.Instance))
                    : (down ? sorted.ThenByDescending(Key, ValueComparer.Instance) : sorted.ThenBy(Key, ValueComparer.Instance));
            }
            return sorted ?? items;
        }
    }
}
