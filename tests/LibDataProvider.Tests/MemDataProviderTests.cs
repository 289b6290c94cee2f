using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;
using static MelviRix.Data.Provider.Tests.TestData;

namespace MelviRix.Data.Provider.Tests
{
    public class MemDataProviderTests
    {
        private const ushort Ok = 0;

        [Fact]
        public void J1_BuildsOneChannelPerKnownTagTypeAndRoundsMaxDataNum()
        {
            int[] types = { 0x1801, 0x0002, 0x0802, 0x0004, 0x0804, 0x0404, 0x0408, 0x0102, 0x0902, 0x0104, 0x0904, 0x0504, 0x0508, 0x0604 };

            var withStatus = new MemDataProvider(Tags(types), 0, Origin, 1.0, 1500, true, false);
            var withoutStatus = new MemDataProvider(Tags(types), 0, Origin, 1.0, 1500, false, false);

            Assert.Equal(types.Length, withStatus.TagNum);
            Assert.Equal(types.Sum(t => (t & 0xff) + 2), withStatus.GetScanSize());
            Assert.Equal(types.Sum(t => t & 0xff), withoutStatus.GetScanSize());

            int dataNum = 500;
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
        public void J1_ConstructDataProviderMapsChannelTypesAndKeepsStatusFlag()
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
            };

            IDataProvider timed = DataProviderHelper.ConstructDataProvider(Origin, TimeSpan.FromMilliseconds(100), channels, 7);
            IDataProvider untimed = DataProviderHelper.ConstructDataProvider(channels, 0.5);

            Assert.Equal(new[] { 0x1801, 0x0002, 0x0802, 0x0004, 0x0804, 0x0404, 0x0408, 0x0102 }, timed.Tags.Select(t => t.dataType));
            Assert.Equal(9, timed.Tags[7].devChNo);
            Assert.Equal(channels.Count, timed.TagNum);
            Assert.Equal(7, timed.OriginNo);
            Assert.Equal(Origin, timed.OriginTime);
            Assert.Equal(0.1, timed.Interval, 9);
            Assert.Equal(channels.Count, untimed.TagNum);
            Assert.Equal(-1, untimed.OriginNo);

            Assert.Equal(30000, DataProviderHelper.CalcMaxDataNum(0.001));
            Assert.Equal(1000, DataProviderHelper.CalcMaxDataNum(1));
            Assert.Equal(100000, DataProviderHelper.CalcMaxDataNum(0.0001));
            Assert.Equal(100000, DataProviderHelper.CalcMaxDataNum(0));
        }

        [Fact]
        public void J2_AppendedScansReadBackPerType()
        {
            var tags = new List<TagInfo> { Tag(0x1801), Tag(0x0002, 1), Tag(0x0802, 2), Tag(0x0004, 3), Tag(0x0804, 1), Tag(0x0404), Tag(0x0408) };
            var provider = new MemDataProvider(tags, 10, Origin, 0.5);
            byte[] first = Scan(Ok, (byte)1, Ok, (short)-123, (ushort)0x0003, (ushort)4567, Ok, -89012, Ok, 345u, Ok, 1.25f, Ok, -2.5e10);
            byte[] second = Scan(Ok, (byte)0, Ok, (short)7, Ok, (ushort)1, Ok, 2, Ok, 3u, Ok, 4f, Ok, 5.0);
            byte[] third = Scan(Ok, (byte)1, Ok, (short)-1, Ok, (ushort)2, Ok, -3, Ok, 4u, Ok, -5f, Ok, 6.5);
            byte[] buffer = new byte[3].Concat(third).ToArray();
            int pos = 3;

            Assert.Equal(2, provider.AppendData(10, first.Concat(second).ToArray()));
            Assert.Equal(1, provider.AppendData(12, buffer, ref pos));

            Assert.Equal(buffer.Length, pos);
            double[] expected = { 1, -12.3, 45.67, -89.012, 34.5, 1.25, -2.5e10 };
            for (int ch = 0; ch < tags.Count; ch++)
            {
                provider.GetData(ch, 10, out double value, out DataStatus status, out byte alarm);
                Assert.Equal(expected[ch], value, 6);
                Assert.Equal(DataStatus.Normal, status);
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
            Assert.Equal(12, provider.GetDataNo(Origin.AddSeconds(1.1)));
            Assert.Equal(-1, provider.GetDataNo(Origin.AddSeconds(5)));
        }
    }
}
