/*
 * Runs the same appends and updates on a LowDelayDataProvider and a MemDataProvider with identical
 * tags. Checks that every scan, the next number and a merged copy agree, for each scan-buffer flag
 * and several concurrentAppend values.
 */
using System;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;

namespace MelviRix.Data.Provider.Tests
{
    public class LowDelayDataProviderTests
    {
        private static byte[] ScanAt(int n)
        {
            // Six channels, each with a status word before it. Channel 0's word is n % 3, so its
            // alarm varies; the others use Ok.
            return Scan((ushort)(n % 3), (short)-n, Ok, (ushort)n, Ok, n * 1000, Ok, (uint)n * 7, Ok, n / 4f, Ok, -n / 8.0);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(true, 3)]
        [InlineData(false, 3)]
        [InlineData(true, 5)]
        public void LowDelayGivesTheSameDataAndScansAsMemDataProvider(bool scanBuffer, int concurrentAppend)
        {
            var tags = Tags(0x0002, 0x0802, 0x0004, 0x0804, 0x0404, 0x0408);
            var low = new LowDelayDataProvider(tags, 0, Origin, 1.0, 1000, true, scanBuffer, concurrentAppend);
            var mem = new MemDataProvider(tags, 0, Origin, 1.0, 1000);

            foreach (IDataProvider provider in new IDataProvider[] { low, mem })
            {
                Assert.Equal(600, provider.AppendData(0, Enumerable.Range(0, 600).SelectMany(ScanAt).ToArray()));
                // Appending at 650 after 600 points leaves 600..649 as a gap.
                provider.AppendData(650, ScanAt(650));
                Assert.True(provider.UpdataData(100, ScanAt(7).Concat(ScanAt(8)).ToArray()));
                Assert.False(provider.UpdataData(provider.NextNo, ScanAt(9)));
            }

            Assert.Equal(mem.NextNo, low.NextNo);
            foreach (long no in Enumerable.Range(0, 600).Append(650))
            {
                Assert.Equal(mem.GetScanData(no), low.GetScanData(no));
            }
            // Gap point 620 has Nodata (0x0A) in the high byte of its status word.
            Assert.Equal(0x0A00, BitConverter.ToUInt16(low.GetScanData(620), 0));
            low.GetData(3, 101, out double value, out DataStatus status, out byte alarm);
            // Channel 3 is the uint channel, and point 101 was overwritten with ScanAt(8): 8·7 =
            // 56.
            Assert.Equal((56.0, DataStatus.Normal, (byte)0), (value, status, alarm));
            Assert.Throws<NotSupportedException>(() => low.SetChannel(0, low.GetChannel(0)));

            // An empty provider (origin -1, interval 0) takes its range and data from the
            // MemDataProvider merged into it.
            var merged = new LowDelayDataProvider(tags, -1, DateTime.MinValue, 0, 1000, true, scanBuffer, concurrentAppend);
            merged.AppendData(mem);
            Assert.Equal(mem.NextNo, merged.NextNo);
            Assert.Equal(mem.GetScanData(444), merged.GetScanData(444));
        }
    }
}
