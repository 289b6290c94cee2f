/*
 * Provides static helpers around IDataProvider: a readiness check, copying stored samples out as
 * packed scan records, building a MemDataProvider from channel descriptions, and time arithmetic
 * on sample intervals. Both ConstructDataProvider overloads turn each ChannelInfo into a TagInfo,
 * map the channel type to a data type through ConvertTo, and size the provider with
 * CalcMaxDataNum. The range form of MakeScanData first reconciles the requested bounds with the
 * provider's stored range, then concatenates one GetScanData result per data number.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 数据服务访问辅助类
    /// </summary>
    public class DataProviderHelper
    {
        /// <summary>
        /// 是否DataProvider已就绪
        /// </summary>
        /// <param name="provider">provider</param>
        /// <returns>是否就绪</returns>
        public static bool IsDataProviderReady(IDataProvider provider)
        {
            if (provider == null)
            {
                return false;
            }
            // A negative OriginNo counts as not ready, even when the provider is non-null.
            if (provider.OriginNo < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建指定序号的ScanPoint格式的数据
        /// </summary>
        /// <param name="provider">数据生成器</param>
        /// <param name="dataNo">数据序号</param>
        /// <returns>数据(ScanPoint格式)</returns>
        public static byte[] MakeScanData(IDataProvider provider, long dataNo)
        {
            return provider.GetScanData(dataNo);
        }

        /// <summary>
        /// 创建范围数据
        /// </summary>
        /// <param name="provider">Provider</param>
        /// <param name="startNo">strtNo</param>
        /// <param name="endNo">endNo</param>
        /// <param name="maxReqNum">最大请求数据条数</param>
        /// <returns>数据(ScanPoint格式)</returns>
        public static byte[] MakeScanData(IDataProvider provider, ref long startNo, ref long endNo, int maxReqNum = Int32.MaxValue)
        {
            long pStartNo;
            long pEndNo;
            // pStartNo..pEndNo is the inclusive range of data numbers the provider holds.
            provider.GetDataRange(out pStartNo, out pEndNo);

            // A bound of -1 means the first or the last stored number. startNo is also raised to
            // the first stored number, but endNo is never lowered, so an endNo past pEndNo makes
            // the call return null.
            if (startNo == -1)
            {
                startNo = pStartNo;
            }

            if (startNo < pStartNo)
            {
                startNo = pStartNo;
            }

            if (endNo == -1)
            {
                endNo = pEndNo;
            }
            // Caps the count at maxReqNum by pulling endNo in. Example: stored range 100..199,
            // both bounds -1 and maxReqNum 50 give startNo 100, endNo 149 and a 50-record buffer.
            if (endNo - startNo + 1 > maxReqNum)
            {
                endNo = startNo + maxReqNum - 1;
            }

            byte[] res = null;
            // Returns null when the adjusted range is empty or not fully inside the stored range.
            // Because startNo and endNo are ref parameters, the caller sees their adjusted values
            // either way.
            if (startNo >= pStartNo && startNo <= pEndNo && endNo >= pStartNo && endNo <= pEndNo
                && endNo >= startNo)
            {
                int onePointSize = provider.GetScanSize();
                int pointNum = (int)(endNo - startNo + 1);
                res = new byte[onePointSize * pointNum];
                for (int i = 0; i < pointNum; ++i)
                {
                    // Each record is copied to offset i*onePointSize, so GetScanData must return
                    // at least onePointSize bytes.
                    Buffer.BlockCopy(provider.GetScanData(startNo + i), 0, res, i * onePointSize, onePointSize);
                }
            }
            return res;
        }

        /// <summary>
        ///  构造一个Provider
        /// </summary>
        /// <param name="originTime">起始时间</param>
        /// <param name="interval">采样间隔</param>
        /// <param name="channels">保存通道信息</param>
        /// <param name="originNo">起始序号</param>
        /// <returns>Provider对象</returns>
        public static IDataProvider ConstructDataProvider(DateTime originTime, TimeSpan interval, List<ChannelInfo> channels, long originNo = 0)
        {
            List<TagInfo> tagInfos = new List<TagInfo>();

            // The tag index is the position in channels, while devChNo keeps the channel's own
            // number.
            for (int i = 0; i < channels.Count; ++i)
            {
                ChannelInfo channel = channels[i];
                TagInfo tag = new TagInfo()
                {
                    channelInfo = channel,
                    index = (short)i,
                    devIndex = 0,
                    devChNo = channel.no,
                    dataType = (int)ConvertTo((ChannelType)channel.type),
                    tagNo = channel.tagNo,
                    tagComment = channel.tagComment,
                    decimalPoint = (short)channel.decimalPoint,
                };
                tagInfos.Add(tag);
            }

            // interval.TotalSeconds converts the TimeSpan into the seconds that CalcMaxDataNum and
            // MemDataProvider take.
            int maxDataNum = CalcMaxDataNum(interval.TotalSeconds); 
            return new MemDataProvider(tagInfos, originNo, originTime, interval.TotalSeconds, maxDataNum);
        }

        /// <summary>
        /// 构造一个Provider
        /// </summary>
        /// <param name="channels">保存ChannelInfo</param>
        /// <param name="interval">采样间隔</param>
        /// <returns>Provider</returns>
        public static IDataProvider ConstructDataProvider(List<ChannelInfo> channels, double interval)
        {
            List<TagInfo> tagInfos = new List<TagInfo>();

            for (int i = 0; i < channels.Count; ++i)
            {
                ChannelInfo channel = channels[i];
                TagInfo tag = new TagInfo()
                {
                    channelInfo = channel,
                    index = (short)i,
                    devIndex = 0,
                    devChNo = channel.no,
                    dataType = (int)ConvertTo((ChannelType)channel.type),
                    tagNo = channel.tagNo,
                    tagComment = channel.tagComment,
                    decimalPoint = (short)channel.decimalPoint,
                };
                tagInfos.Add(tag);
            }

            int maxDataNum = CalcMaxDataNum(interval);
            // This overload passes no origin number or time to MemDataProvider.
            return new MemDataProvider(tagInfos, maxDataNum);
        }

        /// <summary>
        /// Number of samples that fit into timeSpan seconds at the given interval, clamped to
        /// 1000..100000. Interval 0.01 gives 3000; interval 1 gives 30, raised to 1000; interval
        /// 0.0001 gives 300000, cut to 100000. A zero or negative interval yields 100000.
        /// </summary>
        public static int CalcMaxDataNum(double interval, double timeSpan = 30)
        {
            int maxDataNum = 0;
            if (interval > 0)
            {
                maxDataNum = (int)(timeSpan / interval);
                if (maxDataNum < 1000)
                    maxDataNum = 1000;
                if (maxDataNum > 100000)
                    maxDataNum = 100000;
            }
            else
            {
                maxDataNum = 100000;
            }
            return maxDataNum;
        }

        /// <summary>
        /// 添加时间间隔(秒)
        /// </summary>
        /// <param name="time"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static DateTime AddInterval(DateTime time, double interval)
        {
            // Seconds are converted to 100 ns ticks, 10,000,000 per second, and truncated: 0.5 s
            // adds 5,000,000 ticks.
            return time.AddTicks((long)(interval * 1000.0f * 10000));
        }

        /// <summary>
        /// 添加时间间隔(秒)及其次数
        /// </summary>
        /// <param name="time"></param>
        /// <param name="interval"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DateTime AddInterval(DateTime time, double interval, int count)
        {
            // Truncation happens once, after multiplying by count: 0.1 s times 3 adds 3,000,000
            // ticks.
            return time.AddTicks((long)(interval * 1000.0f * 10000 * count));
        }

        /// <summary>
        /// 计算整数时间
        /// </summary>
        /// <param name="time"></param>
        /// <param name="sampleInterval"></param>
        /// <returns></returns>
        public static DateTime CalcIntegralTime(DateTime time, double sampleInterval)
        {
            // Rounds time up to the next multiple of sampleInterval seconds, counted from midnight
            // of the same day. For example, 10:00:07 (36007 s) with interval 5 becomes 10:00:10,
            // and a time already on a multiple is returned unchanged.
            DateTime start = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);
            TimeSpan span1 = time - start;
            DateTime res = start.AddSeconds(Math.Ceiling(span1.TotalSeconds / sampleInterval) * sampleInterval);
            // Guards against floating-point rounding leaving the result just before time.
            if (res < time)
                res = res.AddSeconds(sampleInterval);
            return res;
        }

        /// <summary>
        /// 通道类型转换为数据类型
        /// </summary>
        /// <param name="chType"></param>
        /// <returns></returns>
        private static DataType ConvertTo(ChannelType chType)
        {
            DataType type = new DataType();
            // The bit of DataType.FLAG_STATUS_EXIST is masked off the channel type so the switch
            // sees the base type. The same bit is put back on the result at the end.
            switch ((ChannelType)((int)chType & ~(int)DataType.FLAG_STATUS_EXIST))
            {
                case ChannelType.DigitalInput:
                    type = DataType.BCD;
                    break;
                case ChannelType.AnalogInput:
                    type = DataType.SHORT;
                    break;
                case ChannelType.AnalogInputU:
                    type = DataType.USHORT;
                    break;
                case ChannelType.HexByte:
                    type = DataType.INT;
                    break;
                case ChannelType.UnsignedInt:
                    type = DataType.UINT;
                    break;
                case ChannelType.Float:
                    type = DataType.FLOAT;
                    break;
                case ChannelType.Double:
                    type = DataType.DOUBLE;
                    break;
                // Channel types not listed are treated as SHORT.
                default:
                    type = DataType.SHORT;
                    break;
            }
            if (((int)chType & (int)DataType.FLAG_STATUS_EXIST) != 0)
            {
                type |= DataType.FLAG_STATUS_EXIST;
            }
            return type;
        }
    }
}
