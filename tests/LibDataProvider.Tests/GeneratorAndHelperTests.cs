/*
 * Checks the waves DataProviderGenerator writes at chosen data numbers, along with the alarms and
 * abnormal status blocks it fills in. Also checks DataProviderHelper's readiness test, scan
 * cutting and time stepping. Value reads one point through IDataProvider and rounds it to three
 * places, so expected wave values can be written as short decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;
using WaveType = MelviRix.Data.Provider.DataProviderGenerator.WaveType;

namespace MelviRix.Data.Provider.Tests
{
    public class GeneratorAndHelperTests
    {
        private static double Value(IDataProvider provider, int channel, long no)
        {
            provider.GetData(channel, no, out double value, out DataStatus _, out byte _);
            return Math.Round(value, 3);
        }

        [Fact]
        public void GeneratorFillsTheWavesWithAlarmsAndAbnormalStatusBlocks()
        {
            var generator = new DataProviderGenerator();

            // At the checked points, channel 0 matches a sine read in degrees: 0 at 0, 100 at 90
            // and -100 at 270.
            IDataProvider sin = generator.GenerateData(WaveType.Sin, 2, true, false, 0, Origin, 400, -100, 100, 0.1);
            IDataProvider slope = generator.GenerateData(WaveType.Slope, new List<TagInfo> { Tag(0x0404), Tag(0x0002, 1) }, false, false, 5, Origin, 20, 0, 10, 1.0);
            IDataProvider abnormal = generator.GenerateAbnormalData(WaveType.Sin, Tags(0x0002, 0x0002), true, false, 0, Origin, 1600, -100, 100, 0.1);
            IDataProvider ln = generator.GenerateData(WaveType.Ln, 1, false, false, 49990, Origin, 20, -100, 100, 0.1);

            Assert.Equal((2, 400, "V"), (sin.TagNum, sin.DataNum, sin.GetChannel(0).GetUnit()));
            Assert.Equal((0.0, 100.0, -100.0, 84.147), (Value(sin, 0, 0), Value(sin, 0, 90), Value(sin, 0, 270), Value(sin, 1, 0)));
            // Sin is the only provider here whose alarms are checked. Channel 0 reads 1 at the
            // peak and 8 at the trough, and channel 1 reads 0.
            sin.GetAlarm(0, 90, out byte high);
            sin.GetAlarm(0, 270, out byte low);
            sin.GetAlarm(1, 90, out byte other);
            Assert.Equal((1, 8, 0), (high, low, other));
            // Slope starts at data number 5, so its 20 points run up to NextNo 25. Channel 1,
            // whose tag has one decimal, reads 8 where channel 0 reads 5.
            Assert.Equal((5L, 25L), (slope.OriginNo, slope.NextNo));
            Assert.Equal((5.0, 8.0, 0.0), (Value(slope, 0, 5), Value(slope, 1, 5), Value(slope, 0, 10)));
            Assert.Equal((100.0, -100.0), (Value(ln, 0, 49999), Value(ln, 0, 50000)));
            for (int n = 1; n <= 15; n++)
            {
                // Each block n ends at 100n+49. There channel 1 has alarm n and status n, but only
                // up to 12; 13..15 read back as 0. Point 100n+50 is Normal again, so n = 3 gives
                // status and alarm 3 at 349.
                abnormal.GetData(1, 100 * n + 49, out double _, out DataStatus status, out byte alarm);
                Assert.Equal((n <= 12 ? n : 0, n), ((int)status, (int)alarm));
                abnormal.GetData(1, 100 * n + 50, out double _, out status, out alarm);
                Assert.Equal((DataStatus.Normal, (byte)0), (status, alarm));
            }
        }

        [Theory]
        [InlineData(WaveType.Triangle, new[] { 0, 25, 50, 75, 47 }, new[] { -100.0, 0.0, 100.0, 0.0, 100.0 })]
        [InlineData(WaveType.Square, new[] { 0, 90, 270, 60 }, new[] { 0.0, 33.333, -33.333, 33.333 })]
        [InlineData(WaveType.Slope, new[] { 0, 50, 99, 100, 97 }, new[] { -100.0, 0.0, 98.0, -100.0, -100.0 })]
        [InlineData(WaveType.Ln, new[] { 0, 220 }, new[] { -100.0, 0.032 })]
        public void GeneratorWaveShapes(WaveType wave, int[] dataNos, double[] expected)
        {
            IDataProvider provider = new DataProviderGenerator().GenerateData(wave, 2, false, false, 0, Origin, 300, -100, 100, 0.1);

            // the last point of each case is read on channel 1, whose wave starts 3 points later
            Assert.Equal(expected, dataNos.Select((no, i) => Value(provider, i == dataNos.Length - 1 ? 1 : 0, no)));
        }

        [Fact]
        public void HelpersCheckReadinessCutScansAndStepTime()
        {
            IDataProvider provider = new DataProviderGenerator().GenerateData(WaveType.Slope, 1, true, false, 10, Origin, 20, 0, 100, 1.0);
            IDataProvider unset = DataProviderHelper.ConstructDataProvider(new List<ChannelInfo> { new ChannelInfo() }, 1.0);
            long start = -1, end = -1;

            Assert.True(DataProviderHelper.IsDataProviderReady(provider));
            Assert.False(DataProviderHelper.IsDataProviderReady(unset));
            Assert.False(DataProviderHelper.IsDataProviderReady(null));
            Assert.Equal(provider.GetScanData(12), DataProviderHelper.MakeScanData(provider, 12));
            // With both ends at -1 and a limit of 3, the cut returns the oldest three points,
            // 10..12, joined in order.
            byte[] range = DataProviderHelper.MakeScanData(provider, ref start, ref end, 3);
            Assert.Equal((10L, 12L), (start, end));
            Assert.Equal(Enumerable.Range(10, 3).SelectMany(no => provider.GetScanData(no)), range);
            // The stored numbers are 10..29 (origin 10, 20 points), so 5..40 lies partly outside
            // and gives null.
            start = 5;
            end = 40;
            Assert.Null(DataProviderHelper.MakeScanData(provider, ref start, ref end));
            Assert.Equal(Origin.AddSeconds(0.5), DataProviderHelper.AddInterval(Origin, 0.5));
            // With a count, the step is multiplied: 0.5 s × 4 = 2 s.
            Assert.Equal(Origin.AddSeconds(2), DataProviderHelper.AddInterval(Origin, 0.5, 4));
            // 7.3 s moves up to the next multiple of 5, which is 10 s; a time already at 10 s
            // stays.
            Assert.Equal(Origin.AddSeconds(10), DataProviderHelper.CalcIntegralTime(Origin.AddSeconds(7.3), 5));
            Assert.Equal(Origin.AddSeconds(10), DataProviderHelper.CalcIntegralTime(Origin.AddSeconds(10), 5));
        }
    }
}
