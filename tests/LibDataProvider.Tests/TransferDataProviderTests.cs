/*
 * Tests a transfer provider end to end: scans are appended one at a time or from a shared buffer,
 * copied out, merged into a memory provider, then limited by a barricade.
 */
using System;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;

namespace MelviRix.Data.Provider.Tests
{
    public class TransferDataProviderTests
    {
        [Fact]
        public void TransferKeepsScansAndALackScanMergesAsNodata()
        {
            // Each tag takes a two-byte status word and a four-byte value, so one scan is 2+4+2+4
            // = 12 bytes.
            var tags = Tags(0x0004, 0x0404);
            var transfer = new TransferDataProvider(tags, 0, Origin, 1.0, 100);
            byte[] a = Scan(Ok, 11, Ok, 1.5f), b = Scan((ushort)0x0001, 22, Ok, 2.5f), c = Scan(Ok, 33, Ok, 3.5f);
            byte[] two = b.Concat(c).ToArray();
            int pos = 0;

            Assert.Equal(12, transfer.GetScanSize());
            Assert.Equal(1, transfer.AppendData(0, a));
            // The shared position moves 12 bytes per call and reaches 24 after two calls.
            Assert.Equal(1, transfer.AppendData(1, two, ref pos));
            Assert.Equal(1, transfer.AppendData(2, two, ref pos));
            Assert.Equal(two.Length, pos);
            // Skipping scans 3 and 4 leaves a gap that the merge below must report as Nodata.
            Assert.Equal(1, transfer.AppendData(5, a));
            Assert.Equal(b, transfer.GetScanData(1));
            Assert.Equal(c, transfer.GetScanData(2));
            transfer.GetData(1, 2, out IDataProvider copy);
            Assert.Equal((1L, 3L), (copy.OriginNo, copy.NextNo));
            Assert.Equal(c, copy.GetScanData(2));
            Assert.Throws<NotSupportedException>(() => transfer.GetData(0, 1, out double _, out ushort _));

            var mem = new MemDataProvider(tags, -1, DateTime.MinValue, 0);
            mem.AppendData(transfer);
            Assert.Equal((0L, 6L, Origin), (mem.OriginNo, mem.NextNo, mem.OriginTime));
            mem.GetData(0, 1, out double value, out DataStatus status, out byte alarm);
            // Tag 0 of scan 1 comes from b, whose status word 0x0001 is expected back as alarm 1.
            Assert.Equal((22.0, DataStatus.Normal, (byte)1), (value, status, alarm));
            mem.GetData(1, 3, out double _, out status, out byte _);
            Assert.Equal(DataStatus.Nodata, status);
            Assert.Equal(a, mem.GetScanData(5));
            Assert.False(transfer.UpdataData(6, a));

            long id = transfer.CreateBarricade();
            transfer.UpdateBarricade(id, 0);
            // With capacity 100 and the barricade held at scan 0, only scans 6 to 99 fit, so 94 of
            // the 100 offered are taken.
            Assert.Equal(94, transfer.AppendData(6, Enumerable.Repeat(c, 100).SelectMany(s => s).ToArray()));
            Assert.Equal(0, transfer.AppendData(100, c));
            transfer.RemoveBarricade(id);
            // Once the barricade is removed, scan 100 is accepted again.
            Assert.Equal(1, transfer.AppendData(100, c));
            Assert.Equal(100, transfer.OriginNo);
        }
    }
}
