/*
 * Joins a string list with ", " (["a","b"] gives "a, b"); null gives an empty string.
 */
using System.Collections.Generic;
namespace EShared {
	public static class FormatUtility {
		public static string StringListToCsv(List<string> list) {
			return list == null ? string.Empty : string.Join(", ", list);
		}
	}
}
