/*
 * Orders objects by one named property whose value is read by reflection on each item, so lists
 * can be sorted by a PropertyDescriptor and a direction. Compare fetches both values,
 * CompareAscending ranks them, and descending order negates that rank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
namespace EShared {
	public class PropertyComparer<TKey> : IComparer<TKey> {
		private PropertyDescriptor property;

		private ListSortDirection direction;

		public PropertyComparer(PropertyDescriptor property, ListSortDirection direction) {
			this.property = property;
			this.direction = direction;
		}

		public int Compare(TKey xVal, TKey yVal) {
			object xValue = this.GetPropertyValue(xVal, this.property.Name);
			object yValue = this.GetPropertyValue(yVal, this.property.Name);
			if (this.direction != ListSortDirection.Ascending) {
				return this.CompareDescending(xValue, yValue);
			}
			return this.CompareAscending(xValue, yValue);
		}
		public bool Equals(TKey xVal, TKey yVal) {
			return xVal.Equals((object)yVal);
		}
		public int GetHashCode(TKey obj) {
			return obj.GetHashCode();
		}

		private int CompareAscending(object first, object second) {
			if (first == null && second == null) {
				return 0;
			}
			// In ascending order a null value sorts after any non-null value; for example, (null,
			// 5) returns 1.
			if (first == null && second != null) {
				return 1;
			}
			if (first != null && second == null) {
				return -1;
			}
			if (first is IComparable) {
				return ((IComparable)first).CompareTo(second);
			}
			// Values that are not IComparable and not equal are ranked by their ToString text.
			if (first.Equals(second)) {
				return 0;
			}
			return first.ToString().CompareTo(second.ToString());
		}

		private int CompareDescending(object first, object second) {
			return this.CompareAscending(first, second) * -1;
		}
		private object GetPropertyValue(TKey item, string propertyName) {
			// The property is looked up by name on the item's runtime type on every call.
			return item.GetType().GetProperty(propertyName).GetValue((object)item, null);
		}
	}
}
