/*
 * Exercises MemDataProvider through IDataProvider. Covers one channel per tag type and the scan
 * layout that follows, appends read back per data type, gaps read as Nodata, and min/max and
 * averages checked against plain point-by-point answers. Also covers infinities and other
 * non-normal statuses, decimal scaling, the alarm hold, in-place updates, and the stepwise release
 * of old data held back by barricades. The rest are range copies and merges, marks, and
 * DataContract serialization of a whole provider and of one FastChannelData channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;

namespace MelviRix.Data.Provider.Tests
{
    public class MemDataProviderTests
    {
        /// <summary>
        /// Channel 0: short with one decimal and a status word; channel 1: float n.
        /// </summary>
        private static MemDataProvider Provider(int count, Func<int, short> raw, Func<int, ushort> status = null, int maxDataNum = 10000)
        {
            var provider = new MemDataProvider(new List<TagInfo> { Tag(0x0002, 1), Tag(0x0404) }, 0, Origin, 1.0, maxDataNum);
            provider.AppendData(0, Enumerable.Range(0, count).SelectMany(n => Scan(status?.Invoke(n) ?? Ok, raw(n), Ok, (float)n)).ToArray());
            return provider;
        }

        /// <summary>
        /// Reference for GetMinMax: reads each point of the range and keeps only the Normal ones.
        /// LINQ's Min and Max throw on an empty list, so the range must hold at least one Normal
        /// point.
        /// </summary>
        private static (double Min, double Max) PlainMinMax(IDataProvider provider, int channel, long start, long end)
        {
            var values = new List<double>();
            for (long no = start; no <= end; no++)
            {
                provider.GetData(channel, no, out double value, out DataStatus status, out byte _);
                if (status == DataStatus.Normal)
                {
                    values.Add(value);
                }
            }
            return (values.Min(), values.Max());
        }

        private static void AssertScansEqual(IDataProvider expected, IDataProvider actual, long start, long end)
        {
            for (long no = start; no <= end; no++)
            {
                Assert.Equal(expected.GetScanData(no), actual.GetScanData(no));
            }
        }

        [Fact]
        public void BuildsOneChannelPerKnownTagTypeAndRoundsMaxDataNum()
        {
            // The DataType codes come first, then the OPC DA and Siemens codes. The low byte of
            // each is the value's byte count.
            int[] types = { 0x1801, 0x0002, 0x0802, 0x0004, 0x0804, 0x0404, 0x0408, 0x0102, 0x0902, 0x0104, 0x0904, 0x0504, 0x0508, 0x0604 };

            var withStatus = new MemDataProvider(Tags(types), 0, Origin, 1.0, 1500, true, false);
            var withoutStatus = new MemDataProvider(Tags(types), 0, Origin, 1.0, 1500, false, false);

            Assert.Equal(types.Length, withStatus.TagNum);
            // With status words, each channel adds 2 bytes, so 0x0408 takes 8+2 = 10 bytes.
            // Without them only the low byte counts.
            Assert.Equal(types.Sum(t => (t & 0xff) + 2), withStatus.GetScanSize());
            Assert.Equal(types.Sum(t => t & 0xff), withoutStatus.GetScanSize());

            int dataNum = 500;
            // The limit rounds up to a multiple of 1000: 500 becomes 1000 and 1500 becomes 2000.
            // With the flag set, 15000 becomes 20000, where a 1000 step would have kept it at
            // 15000.
            MemDataProvider.CheckMaxDataNum(ref dataNum, false);
            Assert.Equal(1000, dataNum);
            dataNum = 1500;
            MemDataProvider.CheckMaxDataNum(ref dataNum, false);
            Assert.Equal(2000, dataNum);
            dataNum = 15000;
            MemDataProvider.CheckMaxDataNum(ref dataNum, true);
            Assert.Equal(20000, dataNum);
        }

        [Fact]
        public void ConstructDataProviderMapsChannelTypesAndKeepsStatusFlag()
        {
            var channels = new List<ChannelInfo>
            {
                new ChannelInfo { type = (int)ChannelType.DigitalInput },
                new ChannelInfo { type = (int)ChannelType.AnalogInput },
                new ChannelInfo { type = (int)ChannelType.AnalogInputU },
                new ChannelInfo { type = (int)ChannelType.HexByte },
                new ChannelInfo { type = (int)ChannelType.UnsignedInt },
                new ChannelInfo { type = (int)ChannelType.Float },
                new ChannelInfo { type = (int)ChannelType.Double },
                new ChannelInfo { type = (int)ChannelType.AnalogInput | (int)DataType.FLAG_STATUS_EXIST, no = 9 },
                new ChannelInfo { type = (int)ChannelType.Float | (int)DataType.FLAG_STATUS_EXIST },
            };

            // The timed overload takes an origin time, an interval and an origin number: 100 ms
            // becomes Interval 0.1, with origin 7. The other overload leaves the origin number at
            // -1.
            IDataProvider timed = DataProviderHelper.ConstructDataProvider(Origin, TimeSpan.FromMilliseconds(100), channels, 7);
            IDataProvider untimed = DataProviderHelper.ConstructDataProvider(channels, 0.5);

            // Channel types map in order to the DataType codes, and FLAG_STATUS_EXIST survives as
            // bit 0x0100. AnalogInput's 0x0002 becomes 0x0102, and Float's 0x0404 becomes 0x0504.
            // The channel's no goes into the tag's devChNo.
            Assert.Equal(new[] { 0x1801, 0x0002, 0x0802, 0x0004, 0x0804, 0x0404, 0x0408, 0x0102, 0x0504 }, timed.Tags.Select(t => t.dataType));
            Assert.Equal(9, timed.Tags[7].devChNo);
            Assert.Equal(channels.Count, timed.TagNum);
            Assert.Equal(7, timed.OriginNo);
            Assert.Equal(Origin, timed.OriginTime);
            Assert.Equal(0.1, timed.Interval, 9);
            Assert.Equal(channels.Count, untimed.TagNum);
            Assert.Equal(-1, untimed.OriginNo);

            Assert.Equal(30000, DataProviderHelper.CalcMaxDataNum(0.001));
            Assert.Equal(1000, DataProviderHelper.CalcMaxDataNum(1));
            // 0.0001 and 0 both give 100000.
            Assert.Equal(100000, DataProviderHelper.CalcMaxDataNum(0.0001));
            Assert.Equal(100000, DataProviderHelper.CalcMaxDataNum(0));
        }

        [Fact]
        public void AppendedScansReadBackPerType()
        {
            // Decimals per channel are short 1, ushort 2, int 3 and uint 1. The 0x1801, float and
            // double channels have none.
            var tags = new List<TagInfo> { Tag(0x1801), Tag(0x0002, 1), Tag(0x0802, 2), Tag(0x0004, 3), Tag(0x0804, 1), Tag(0x0404), Tag(0x0408) };
            // Origin number is 10 and the interval half a second, so number n falls at Origin +
            // (n-10)·0.5 s.
            var provider = new MemDataProvider(tags, 10, Origin, 0.5);
            byte[] first = Scan(Ok, (byte)1, Ok, (short)-123, (ushort)0x0003, (ushort)4567, Ok, -89012, Ok, 345u, Ok, 1.25f, Ok, -2.5e10);
            byte[] second = Scan(Ok, (byte)0, Ok, (short)7, Ok, (ushort)1, Ok, 2, Ok, 3u, Ok, 4f, Ok, 5.0);
            byte[] third = Scan(Ok, (byte)1, Ok, (short)-1, Ok, (ushort)2, Ok, -3, Ok, 4u, Ok, -5f, Ok, 6.5);
            // The third scan sits after 3 filler bytes. Reading from pos 3 must consume exactly
            // one scan and leave pos at the end of the buffer.
            byte[] buffer = new byte[3].Concat(third).ToArray();
            int pos = 3;

            // AppendData returns the number of scans taken: two from the joined buffer, then one
            // from the offset read.
            Assert.Equal(2, provider.AppendData(10, first.Concat(second).ToArray()));
            Assert.Equal(1, provider.AppendData(12, buffer, ref pos));

            Assert.Equal(buffer.Length, pos);
            // Raw codes are scaled by their decimals: -123 → -12.3, 4567 → 45.67, -89012 →
            // -89.012, 345 → 34.5. Floats pass through unchanged.
            double[] expected = { 1, -12.3, 45.67, -89.012, 34.5, 1.25, -2.5e10 };
            for (int ch = 0; ch < tags.Count; ch++)
            {
                provider.GetData(ch, 10, out double value, out DataStatus status, out byte alarm);
                Assert.Equal(expected[ch], value, 6);
                Assert.Equal(DataStatus.Normal, status);
                // Channel 2's word 0x0003 has high byte 0, which is Normal, and low byte 3, which
                // is the alarm.
                Assert.Equal(ch == 2 ? 3 : 0, alarm);
            }
            provider.GetData(2, 10, out double _, out ushort word);
            Assert.Equal(0x0003, word);
            provider.GetData(6, out double latest, out DataStatus _, out byte _);
            Assert.Equal(6.5, latest);
            Assert.Equal(first, provider.GetScanData(10));
            Assert.Equal(third, provider.GetScanData(12));

            provider.GetDataRange(out long start, out long end);
            Assert.Equal((10, 12), (start, end));
            Assert.True(provider.GetTime(12, out DateTime time));
            Assert.Equal(Origin.AddSeconds(1), time);
            Assert.False(provider.GetTime(13, out DateTime _));
            // 1.1 s is 2.2 intervals past the origin and maps to 12. 5 s lies past the last point
            // and gives -1.
            Assert.Equal(12, provider.GetDataNo(Origin.AddSeconds(1.1)));
            Assert.Equal(-1, provider.GetDataNo(Origin.AddSeconds(5)));
        }

        [Fact]
        public void MissingNumbersReadBackAsNodata()
        {
            var provider = Provider(1, n => 5);

            Assert.Equal(1, provider.AppendData(3, Scan(Ok, (short)6, Ok, 2f)));
            // After points 0 and 3, numbers 1 and 2 are empty; AppendLackData(6) fills 4 and 5 and
            // returns 2.
            Assert.Equal(2, provider.AppendLackData(6));

            Assert.Equal(6, provider.NextNo);
            foreach (long no in new long[] { 1, 2, 4, 5 })
            {
                provider.GetData(0, no, out double _, out DataStatus status, out byte _);
                provider.GetData(1, no, out double _, out DataStatus floatStatus, out byte _);
                Assert.Equal((DataStatus.Nodata, DataStatus.Nodata), (status, floatStatus));
            }
            provider.GetData(0, 3, out double value, out DataStatus _, out byte _);
            Assert.Equal(0.6, value, 9);
        }

        [Fact]
        public void StatisticsMatchThePlainPointsOverShortAndCompressedRanges()
        {
            // 37 and 400 share no factor, so (n·37) % 400 visits each of 0..399 exactly once.
            // Channel 0 therefore holds every raw value from -200 to 199 (-20.0 to 19.9) in
            // scattered order.
            var provider = Provider(400, n => (short)((n * 37) % 400 - 200));

            // The last range reaches past both ends of the data and is compared against the
            // clamped range 0..399.
            foreach (var (start, end) in new[] { (10L, 20L), (0L, 399L), (200L, 399L), (105L, 398L), (-50L, 1000L) })
            {
                provider.GetMinMax(0, start, end, out double min, out double max, out DataStatus status, out byte _);
                var plain = PlainMinMax(provider, 0, Math.Max(start, 0), Math.Min(end, 399));
                Assert.Equal(plain.Min, min, 4);
                Assert.Equal(plain.Max, max, 4);
                Assert.Equal(DataStatus.Normal, status);
            }
            provider.GetChannel(0).GetNormalMinMax(-50, -1, out double noMin, out double noMax, out DataStatus noStatus, out byte _);
            // A range with no data returns the inverted sentinels MaxValue/MinValue.
            Assert.Equal((double.MaxValue, double.MinValue, (DataStatus)0xAA), (noMin, noMax, noStatus));
            provider.GetMax(0, out long maxNo, out double maxValue);
            provider.GetMin(0, out long minNo, out double minValue);
            Assert.Equal((19.9, -20.0), (maxValue, minValue));
            // The maximum lies where the permutation gives 399, and the minimum where it gives 0.
            Assert.Equal(((maxNo * 37) % 400, (minNo * 37) % 400), (399L, 0L));
            provider.GetAverage(1, out int dataNum, out double average);
            Assert.Equal((400, 199.5), (dataNum, average));
            provider.GetAverage(0, 0, 399, out dataNum, out average);
            // Channel 1 averages 0..399 to 199.5. Channel 0's raw mean is -0.5, which reads -0.05.
            Assert.Equal((400, -0.05), (dataNum, Math.Round(average, 9)));
        }

        [Fact]
        public void NonNormalPointsAreLeftOutAndInfinitiesHonoured()
        {
            ushort[] specials = { 0x0B00, 0x0C00, 0x0205 };
            // Points 250, 260 and 270 get status words 0x0B00 (PositiveInfinity), 0x0C00
            // (NegitiveInfinity) and 0x0205 (InvalidValue, alarm 5). Point 270 also holds raw
            // 9999, which would read 999.9.
            var provider = Provider(400, n => (short)(n == 270 ? 9999 : n), n => n >= 250 && n <= 270 && n % 10 == 0 ? specials[(n - 250) / 10] : Ok);
            // Appending at 405 leaves 400..404 as gaps.
            provider.AppendData(405, Scan(Ok, (short)1, Ok, 1f));

            provider.GetData(0, 250, out double _, out DataStatus status, out byte _);
            Assert.Equal(DataStatus.PositiveInfinity, status);
            provider.GetData(0, 260, out double _, out status, out byte _);
            Assert.Equal(DataStatus.NegitiveInfinity, status);
            provider.GetData(0, 270, out double _, out status, out byte alarm);
            Assert.Equal((DataStatus.InvalidValue, (byte)5), (status, alarm));
            provider.GetData(0, 402, out double _, out status, out byte _);
            Assert.Equal(DataStatus.Nodata, status);

            provider.GetMinMax(0, 265, 275, out double min, out double max, out status, out byte _);
            // Point 270 is left out, so 265..275 spans 26.5..27.5 instead of reaching 999.9.
            Assert.Equal((26.5, 27.5), (min, max));
            provider.GetMinMax(0, 100, 299, out min, out max, out status, out byte _);
            // Both infinities fall within 100..299, so min and max run out to the double extremes.
            Assert.True(min <= double.MinValue && max >= double.MaxValue);
            Assert.Equal((DataStatus)0xCB, status);
            provider.GetMinMax(0, 245, 255, out min, out max, out status, out byte _);
            Assert.Equal((24.5, double.MaxValue, DataStatus.PositiveInfinity), (min, max, status));
            // The gaps 400..404 are skipped, leaving 30.0..39.9 from points 300..399.
            provider.GetMinMax(0, 300, 404, out min, out max, out status, out byte _);
            Assert.Equal((30.0, 39.9), (min, Math.Round(max, 4)));
            provider.GetMinMax(0, 401, 404, out min, out max, out status, out byte _);
            Assert.Equal((double.MaxValue, double.MinValue), (min, max));
            Assert.Equal((DataStatus)0xAA, status);

            provider.GetAverage(0, 265, 275, out int dataNum, out double average);
            // Ten points remain after dropping 270. 26.5..27.5 sum to 297; minus 27.0 that is 270,
            // and 270/10 = 27.0.
            Assert.Equal((10, 27.0), (dataNum, Math.Round(average, 9)));
            provider.GetAverage(0, 245, 255, out dataNum, out average);
            // The infinity at 250 is counted, so all 11 points give +∞.
            Assert.Equal((11, double.PositiveInfinity), (dataNum, average));
            provider.GetMax(0, out long maxNo, out max);
            provider.GetMin(0, out long minNo, out min);
            // Whole-channel max and min land on the infinity points and are reported as MaxValue
            // and MinValue.
            Assert.Equal((250L, double.MaxValue, 260L, double.MinValue), (maxNo, max, minNo, min));
        }

        [Fact]
        public void DecimalPointScalesIntegerCodesWithFlagBitsButNotFloats()
        {
            // OPC DA and Siemens codes, all with two decimals. Integer codes read scaled (-1234 →
            // -12.34, 123456 → 1234.56), while float and double stay 12.5.
            int[] types = { 0x0102, 0x0902, 0x0104, 0x0904, 0x0504, 0x0508, 0x0604 };
            var provider = new MemDataProvider(types.Select(t => Tag(t, 2)).ToList(), 0, Origin, 1.0);
            byte[] scan = Scan(Ok, (short)-1234, Ok, (ushort)1234, Ok, -123456, Ok, 123456u, Ok, 12.5f, Ok, 12.5, Ok, 12.5f);

            provider.AppendData(0, scan);

            double[] expected = { -12.34, 12.34, -1234.56, 1234.56, 12.5, 12.5, 12.5 };
            for (int ch = 0; ch < types.Length; ch++)
            {
                provider.GetData(ch, 0, out double value, out DataStatus _, out byte _);
                Assert.Equal(expected[ch], value, 9);
            }
            // Scaled reads leave the stored scan alone, so it comes back byte for byte.
            Assert.Equal(scan, provider.GetScanData(0));
        }

        [Fact]
        public void RisingAlarmBitSetsTheHoldAndAckClearsIt()
        {
            // Alarm bits only. Point 0 has none, and points 1 and 2 have 0x01. Later appends
            // repeat 0x01 and then add 0x02, going from 1 to 3.
            ushort[] alarms = { 0, 1, 1, 1, 3 };
            var provider = Provider(3, n => 0, n => alarms[n]);

            provider.GetAlarm(0, 1, out byte alarm);
            provider.GetAlarm(1, 1, out byte floatAlarm);
            Assert.Equal((1, 0), (alarm, floatAlarm));
            // The hold is set when a bit rises: 0 → 1 sets it. After the ack, 1 → 1 leaves it
            // clear, and 1 → 3 sets it again.
            Assert.True(provider.GetAlarmHold());
            provider.AckAlarm();
            Assert.False(provider.GetAlarmHold());
            provider.AppendData(3, Scan(alarms[3], (short)0, Ok, 0f));
            Assert.False(provider.GetAlarmHold());
            provider.AppendData(4, Scan(alarms[4], (short)0, Ok, 0f));
            Assert.True(provider.GetAlarmHold());
        }

        [Fact]
        public void UpdatedPointsChangeInPlaceAndMinMaxFollows()
        {
            var provider = Provider(300, n => (short)n);

            // Two scans overwrite 150 and 151. Channel 0 gets raw 5000 and -5000, which read 500
            // and -500; channel 1 gets -1 and 2. Updating at 300, the next number, fails.
            Assert.True(provider.UpdataData(150, Scan(Ok, (short)5000, Ok, -1f, Ok, (short)-5000, Ok, 2f)));
            Assert.False(provider.UpdataData(300, Scan(Ok, (short)1, Ok, 1f)));

            provider.GetData(0, 151, out double value, out DataStatus _, out byte _);
            Assert.Equal(-500.0, value);
            Assert.Equal(300, provider.DataNum);
            provider.GetMinMax(0, 0, 299, out double min, out double max, out DataStatus _, out byte _);
            Assert.Equal((-500.0, 500.0), (min, max));
            provider.GetMinMax(1, 100, 299, out min, out max, out DataStatus _, out byte _);
            // Channel 1 now spans from the updated -1 up to 299.
            Assert.Equal((-1.0, 299.0), (min, max));
        }

        [Fact]
        public void OldDataIsReleasedInStepsUnlessABarricadeHoldsIt()
        {
            // Limit of 1000 points; each point n reads n/10 on channel 0.
            var provider = Provider(1000, n => (short)n, maxDataNum: 1000);
            byte[] one = Scan(Ok, (short)1, Ok, 1f);

            Assert.Equal(1, provider.AppendData(1000, one));
            // The 1001st point releases one step of 100: origin becomes 100, 1001-100 = 901 points
            // remain, and the origin time moves 100 s later.
            Assert.Equal((100L, 901, Origin.AddSeconds(100)), (provider.OriginNo, provider.DataNum, provider.OriginTime));
            provider.AppendData(1001, Enumerable.Repeat(one, 249).SelectMany(s => s).ToArray());
            // Steps at 1101 and 1201 bring the origin to 300, leaving 1250-300 = 950 points.
            Assert.Equal((300L, 950), (provider.OriginNo, provider.DataNum));
            provider.GetMinMax(0, 300, 699, out double min, out double max, out DataStatus _, out byte _);
            Assert.Equal((30.0, 69.9), (min, Math.Round(max, 4)));

            long id = provider.CreateBarricade();
            provider.UpdateBarricade(id, 350);
            // With the barricade at 350, points up to 1299 fit, holding 1000. The next step would
            // release 300..399, past 350, so only 50 of the 100 scans are taken and a further scan
            // gets 0.
            Assert.Equal(50, provider.AppendData(1250, Enumerable.Repeat(one, 100).SelectMany(s => s).ToArray()));
            Assert.Equal(0, provider.AppendData(1300, one));
            provider.UpdateBarricade(id, 500);
            // Moving the barricade to 500 lets the 300..399 step go, and the origin becomes 400.
            Assert.Equal(1, provider.AppendData(1300, one));
            Assert.Equal(400, provider.OriginNo);
            provider.RemoveBarricade(id);
            Assert.Equal(600, provider.AppendData(1301, Enumerable.Repeat(one, 600).SelectMany(s => s).ToArray()));
            // With no barricade left, all 600 scans go in, ending at NextNo 1901 with origin 1000
            // and 901 points.
            Assert.Equal((1000L, 901), (provider.OriginNo, provider.DataNum));
        }

        [Fact]
        public void ACopiedRangeMergesIntoAnEmptyProvider()
        {
            var source = Provider(300, n => (short)(n * 3), n => (ushort)(n % 4));

            source.GetData(100, 199, out IDataProvider copy);
            // 200..900 reaches past the end, so the copy holds 200..299.
            source.GetData(200, 900, out IDataProvider tail);
            // This empty provider (origin -1, time MinValue, interval 0) takes its origin, time
            // and interval from the first provider merged into it.
            var merged = new MemDataProvider(source.Tags, -1, DateTime.MinValue, 0);
            merged.AppendData(copy);
            merged.AppendData(tail);

            Assert.Equal((100L, 200L, Origin.AddSeconds(100)), (copy.OriginNo, copy.NextNo, copy.OriginTime));
            AssertScansEqual(source, copy, 100, 199);
            Assert.Equal((100L, 300L, Origin.AddSeconds(100), 1.0), (merged.OriginNo, merged.NextNo, merged.OriginTime, merged.Interval));
            AssertScansEqual(source, merged, 100, 299);
            merged.GetMinMax(0, 100, 299, out double min, out double max, out DataStatus _, out byte _);
            // Channel 0 holds raw 3n, so 100..299 reads 30.0..89.7.
            Assert.Equal((30.0, 89.7), (min, Math.Round(max, 4)));
        }

        [Fact]
        public void MarksAreAddedReplacedReadAndDeleted()
        {
            var provider = Provider(100, n => 0);

            provider.AppendMark(new DataMark { MarkNo = 1, dataNo = 10, groupMask = 1 });
            provider.AppendMark(new DataMark { MarkNo = 2, dataNo = 20, groupMask = 2 });
            provider.AppendMark(new DataMark { MarkNo = 3, dataNo = 30, groupMask = 1 });
            // Reusing mark number 1 replaces the first mark instead of adding one. That leaves
            // three marks, with mark 1 at 15.
            provider.AppendMark(new DataMark { MarkNo = 1, dataNo = 15, groupMask = 1 });

            Assert.Equal(3, provider.MarkNum);
            Assert.True(provider.GetMark(0, out DataMark mark));
            Assert.Equal((1, 15L), (mark.MarkNo, mark.dataNo));
            Assert.False(provider.GetMark(3, out mark));
            // A missing index returns false, with dataNo -1.
            Assert.Equal(-1, mark.dataNo);
            // Group 1 and range 0..20 remove only mark 1 at 15. Mark 2 at 20 is in group 2, and
            // mark 3 at 30 lies outside the range.
            provider.DeleteMarks(1, 0, 20);
            Assert.Equal(new[] { 2, 3 }, provider.Marks.Select(m => m.MarkNo));
        }

        [Fact]
        public void ASerializedProviderReadsBackTheSameData()
        {
            var source = Provider(250, n => (short)(n - 100), n => (ushort)(n % 3));
            source.AppendMark(new DataMark { MarkNo = 1, dataNo = 7, groupMask = 4 });
            var serializer = new DataContractSerializer(typeof(MemDataProvider));
            using var stream = new MemoryStream();

            serializer.WriteObject(stream, source);
            stream.Position = 0;
            var restored = (MemDataProvider)serializer.ReadObject(stream);

            Assert.Equal((source.OriginNo, source.NextNo, source.OriginTime), (restored.OriginNo, restored.NextNo, restored.OriginTime));
            AssertScansEqual(source, restored, 0, 249);
            Assert.Equal(source.Marks, restored.Marks);
            Assert.Equal(1, restored.Tags[0].channelInfo.decimalPoint);
            // The restored provider still appends: number 250 is taken as one scan.
            Assert.Equal(1, restored.AppendData(250, Scan(Ok, (short)500, Ok, 1f)));
            restored.GetMinMax(0, 50, 249, out double min, out double max, out DataStatus _, out byte _);
            // Raw n-100 over 50..249 reads -5.0..14.9; the appended point 250 lies outside this
            // range.
            Assert.Equal((-5.0, 14.9), (min, Math.Round(max, 4)));

            var fast = new MemDataProvider(Tags(0x0404), 0, Origin, 1.0, 10000, false, true);
            fast.AppendData(0, Enumerable.Range(0, 2500).SelectMany(n => Scan((float)n)).ToArray());
            // A single FastChannelData channel holding 2500 float points is serialized on its own.
            // Min/max over 500..2400 still gives the raw end values.
            var channelSerializer = new DataContractSerializer(typeof(FastChannelData));
            using var channelStream = new MemoryStream();
            channelSerializer.WriteObject(channelStream, fast.GetChannel(0));
            channelStream.Position = 0;
            var restoredChannel = (FastChannelData)channelSerializer.ReadObject(channelStream);
            restoredChannel.GetMinMax(500, 2400, out min, out max, out DataStatus _, out byte _);
            Assert.Equal((500.0, 2400.0), (min, max));
        }
    }
}
