/*
 * Sorts rows, one with a null Name, by their Name property through PropertyComparer in each
 * direction. The test checks that the null sorts last when ascending and first when descending.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EShared;
using Xunit;

namespace Security.Tests
{
	public class PropertyComparerTests
	{
		public class Row { public string Name { get; set; } }

		private static List<string> Sorted(ListSortDirection direction)
		{
			// The null row sits in the middle, so the sort has to move it in both directions.
			var rows = new List<Row> { new Row { Name = "b" }, new Row(), new Row { Name = "a" } };
			rows.Sort(new PropertyComparer<Row>(TypeDescriptor.GetProperties(typeof(Row))["Name"], direction));
			return rows.ConvertAll(r => r.Name);
		}

		[Fact]
		public void AscendingPutsNullsLastAndDescendingFirst()
		{
			Assert.Equal(new[] { "a", "b", null }, Sorted(ListSortDirection.Ascending));
			Assert.Equal(new[] { null, "b", "a" }, Sorted(ListSortDirection.Descending));
		}
	}
}
