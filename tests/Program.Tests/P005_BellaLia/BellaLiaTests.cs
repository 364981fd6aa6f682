using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using BellaLia;
using Xunit;

namespace Program.Tests.P005_BellaLia
{
    // AppDetail and VmDetail hold WPF fields (BitmapSource, Visibility) that Mono cannot lay out, so the window's
    // collections are driven here with a row of the same shape, and OverallStat is made without its VmDetail constructor.
    public class BellaLiaTests
    {
        public class Row : INotifyPropertyChanged, IEqualityComparer<Row>, IUpdateInPlace<Row>
        {
            public int Id, Value, Prepared, Updates;
            public event PropertyChangedEventHandler PropertyChanged;
            public bool Matches(Row other) => Id == other.Id;
            public void UpdateBeforeAdding() => Prepared++;
            public void UpdateInPlaceWith(Row other) { Value = other.Value; Updates++; }
            public bool Equals(Row x, Row y) => x.Matches(y);
            public int GetHashCode(Row obj) => obj.Id;
        }

        [Fact]
        public void UpdateAllDropsObsoleteRowsUpdatesMatchingRowsInPlaceAndAddsNewOnes()
        {
            var rows = new DetailCollection<Row>();
            rows.UpdateAll(new[] { new Row { Id = 1 }, new Row { Id = 2, Value = 5 } });
            Row kept = rows[1];
            var actions = new List<NotifyCollectionChangedAction>();
            rows.CollectionChanged += (s, e) => actions.Add(e.Action);

            rows.UpdateAll(new[] { new Row { Id = 2, Value = 7 }, new Row { Id = 3 } });

            Assert.Equal(new[] { 2, 3 }, rows.Select(r => r.Id));
            Assert.Same(kept, rows[0]);
            Assert.Equal((7, 1, 1), (kept.Value, kept.Updates, kept.Prepared));
            Assert.Equal((1, 0), (rows[1].Prepared, rows[1].Updates));
            Assert.Equal(new[] { NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset }, actions.ToArray());
        }

        [Theory]
        [InlineData(0, 0, 0, 0, "Total micro-VMs: 0")]
        [InlineData(4, 2, 1, 1, "Total micro-VMs: 4 (Running: 2, Unknown: 1, CPU throttling: 1)")]
        public void VmStateSummaryListsTheNonZeroStateCountsAfterTheTotal(int total, int running, int unknown, int throttling, string expected)
        {
            var stat = (OverallStat)FormatterServices.GetUninitializedObject(typeof(OverallStat));
            stat.mVmsTotal = total;
            stat.mVmsRunning = running;
            stat.mVmsUnknown = unknown;
            stat.mVmsCPUThrottling = throttling;
            Assert.Equal(expected, stat.VmStateSummary());
        }
    }
}
