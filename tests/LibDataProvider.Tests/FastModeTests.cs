/*
 * Checks a provider whose channels are FastChannelData. Raw shorts are written straight into each
 * channel and read back through that channel's Scale and Offset. Scans come out as floats without
 * status words. Updates, min/max, range copies, averages and the release of one overfull channel
 * are each checked against worked numbers.
 */
using System;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;

namespace MelviRix.Data.Provider.Tests
{
    public class FastModeTests
    {
        [Fact]
        public void FastModeKeepsRawShortsScaledAndFloatScans()
        {
            // The last flag gives FastChannelData channels, and the cast below relies on it. The
            // flag before it leaves status words out, so each scan is two 4-byte floats.
            var provider = new MemDataProvider(Tags(0x0404, 0x0404), 0, Origin, 1.0, 10000, false, true);
            short[] raw = Enumerable.Range(0, 3500).Select(i => (short)i).ToArray();
            byte[] rawBytes = new byte[raw.Length * 2];
            Buffer.BlockCopy(raw, 0, rawBytes, 0, rawBytes.Length);
            provider.AppendData(0, 0, rawBytes);
            provider.AppendData(1, 0, rawBytes);
            var ch0 = (FastChannelData)provider.GetChannel(0);
            // Only channel 0 is scaled. Raw 3000 reads 3000·0.5+10 = 1510, and raw 1 reads 10.5.
            // Points 0..99 have a raw mean of 49.5, which reads 34.75. Channel 1 keeps its raw
            // values.
            ch0.Scale = 0.5;
            ch0.Offset = 10;

            provider.GetData(0, 3000, out double value, out DataStatus status, out byte _);
            Assert.Equal(1510, value);
            Assert.Equal(DataStatus.RecentValue, status);
            Assert.Equal(10.5f, ch0.GetFloatDataList()[1]);
            provider.GetData(0, 5, 7, out byte[] bytes);
            // Raw reads skip scaling: points 5..7 are bytes 10..15 of the shorts written.
            Assert.Equal(rawBytes.Skip(10).Take(6), bytes);
            provider.GetAverage(0, 0, 99, out int dataNum, out double average);
            Assert.Equal((100, 34.75), (dataNum, average));

            // Channel 0's scaled 1510 sits beside channel 1's raw 3000.
            Assert.Equal(Scan(1510f, 3000f), provider.GetScanData(3000));
            Assert.Equal(1, provider.AppendData(3500, Scan(20f, -7f)));
            Assert.Equal(Scan(20f, -7f), provider.GetScanData(3500));
            provider.GetData(0, 3500, 3500, out bytes);
            // Scaled and raw agree here because 20·0.5+10 = 20.
            Assert.Equal(BitConverter.GetBytes((short)20), bytes);

            // across the compressed blocks 0..999 and 1000..1999, then among the newest, uncompressed points
            Assert.True(provider.UpdataData(900, Scan(Enumerable.Repeat<object>(5000f, 2 * 201).ToArray())));
            Assert.True(provider.UpdataData(3200, Scan(5000f, 5000f)));
            provider.GetMinMax(1, 0, 1999, out double min, out double max, out DataStatus _, out byte _);
            Assert.Equal((0.0, 5000.0), (min, max));
            // Points 900..1100 now hold 5000, so the minimum over 1000..2999 is the first
            // untouched value, 1101.
            provider.GetMinMax(1, 1000, 2999, out min, out max, out DataStatus _, out byte _);
            Assert.Equal((1101.0, 5000.0), (min, max));
            provider.GetMinMax(1, 3000, 3500, out min, out max, out DataStatus _, out byte _);
            Assert.Equal((-7.0, 5000.0), (min, max));

            provider.GetData(3000, 3500, out IDataProvider copy);
            Assert.Equal(501, copy.DataNum);
            Assert.Equal(provider.GetScanData(3200), copy.GetScanData(3200));

            // a gap is left out of the statistics; channel 1 released alone, so the range and times follow both channels
            provider.AppendData(3502, Scan(1f, 1f));
            // Only -7 and 1 count, so two points average to -3.
            provider.GetAverage(1, 3500, 3502, out dataNum, out average);
            Assert.Equal((2, -3.0), (dataNum, average));
            // 6500 points starting at 3503 carry channel 1 up to number 10002. Range 0..999 then
            // has no data on that channel and returns the MaxValue/MinValue sentinels.
            provider.AppendData(1, 3503, new byte[2 * 6500]);
            Assert.True(provider.GetTime(2000, out DateTime time));
            Assert.Equal(Origin.AddSeconds(2000), time);
            provider.GetMinMax(1, 0, 999, out min, out max, out DataStatus _, out byte _);
            Assert.Equal((double.MaxValue, double.MinValue), (min, max));
        }
    }
}
