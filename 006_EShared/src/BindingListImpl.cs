/*
 * Adds in-place sorting by a property descriptor, plus a name and an id, to BindingList.
 * ApplySortCore sorts the wrapped List<T> with PropertyComparer and records the state the Core
 * overrides read back, then raises Reset so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EShared
{
    [Serializable]
    public class BindingListImpl<T> : BindingList<T>
    {
        /// <summary>
        /// Not serialized, so after deserialization SortPropertyCore is null and the direction is
        /// Ascending while isSorted keeps its stored value.
        /// </summary>
        [NonSerialized]
        private PropertyDescriptor _property;
        [NonSerialized]
        private ListSortDirection _direction;
        private string _listName;
        private int _id;
        private bool isSorted;

        public int Id { get { return _id; } set { _id = value; }}
        public string ListName
        {
            get { return _listName;}
            set { _listName = value; }
        }

        public List<T> InnerList
        {
            // Null when the wrapped list is not a List<T>.
            get {return this.Items as List<T>;}
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            List<T> list = this.Items as List<T>;
            if (list != null)
            {
                PropertyComparer<T> pc = new PropertyComparer<T>(prop, direction);
                list.Sort(pc);
                _property = prop;
                _direction = direction;
                isSorted = true;
            }
            else
            {
                // Nothing is sorted here, yet Reset is still raised below.
                isSorted = false;
            }

            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // Each Add raises its own ListChanged event.
                base.Add(item);
            }
        }
        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return isSorted; }
        }

        protected override void RemoveSortCore()
        {
            // Only clears the flag; item order stays as sorted.
            isSorted = false;
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return _direction; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _property; }
        }

        /// <summary>
        /// Hides rather than overrides, so calls through object still use the inherited ToString.
        /// </summary>
        public new string ToString()
        {
            return _listName;
        }

    }

}
