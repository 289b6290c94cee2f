/*
 * Builds in-memory providers filled with synthetic test waveforms, and keeps a small registry of
 * data-number marks. For each data number, GenerateData and GenerateAbnormalData ask CalcData for
 * one value per tag and choose a status word. GetScanData then encodes the value in the format the
 * provider's channel reports, and the tags are concatenated into one scan record that is appended
 * to the MemDataProvider. The tag-count overload of GenerateData first builds TagInfo and
 * ChannelInfo entries, then delegates to the tag-list overload. Barricade stands apart: it issues
 * ids, stores a data number per id and reports the smallest one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 数据生成管理器
    /// </summary>
    public class DataProviderGenerator
    {
        /// <summary>
        /// 波形类型
        /// </summary>
        public enum WaveType
        {
            /// <summary>
            /// Each member selects one branch of CalcData. Sin and Square repeat every 360 data
            /// numbers, Triangle and Slope repeat every period samples, and Ln repeats every 50000.
            /// </summary>
            Sin = 0,
            Triangle = 1,
            Square = 2,
            Slope = 3,
            Ln = 4,
        }

        /// <summary>
        /// 生成数据Provider接口
        /// </summary>
        /// <param name="waveType">波形类型</param>
        /// <param name="tags">Tag信息</param>
        /// <param name="dataStatusExist">是否添加数据状态</param>
        /// <param name="fastMode">是否快速模式</param>
        /// <param name="startNo">起始序号</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="dataNum">生成数据个数</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="interval">间隔 (秒)</param>
        /// <param name="period">周期 (秒)</param>
        /// <returns>IDataProvider</returns>
        public IDataProvider GenerateData(WaveType waveType, List<TagInfo> tags, bool dataStatusExist, bool fastMode, long startNo, DateTime startTime, int dataNum, double min, double max, double interval, double period = 10.0f)
        {
            // Numbering starts at startNo, so the data numbers passed to AppendData run from
            // startNo to startNo+dataNum-1. The 100000 sits in the same argument position where
            // ConstructDataProvider passes the result of CalcMaxDataNum.
            IDataProvider provider = new MemDataProvider(tags, startNo, startTime, interval, 100000, dataStatusExist, fastMode);

            // Size of one full scan record across all tags. The per-tag buffers copied below must
            // add up to no more than this, or Array.Copy throws.
            int scanPointSize = provider.GetScanSize();
            // With batchDataNum fixed at 1, each record is appended once per data number and
            // dataNo advances by one.
            int batchDataNum = 1;
            byte[] oneDataBuffer = new byte[scanPointSize];
            byte[] batchDataBuffer = new byte[scanPointSize * batchDataNum];

            long dataNo = startNo;
            // A dataNum of zero or less skips the loop and returns a provider with nothing
            // appended.
            while ( dataNo < startNo + dataNum )
            {
                int pos = 0;
                for ( int tagIndex = 0; tagIndex < tags.Count; ++tagIndex )
                {
                    // period is converted from seconds to a count of samples: period 10 with
                    // interval 0.5 gives 20. If the quotient truncates to 0 because period is
                    // shorter than interval, CalcData falls back to its default period for Slope
                    // and Triangle.
                    double dvalue = CalcData(waveType, tagIndex, min, max, dataNo, (int)(period / interval));

                    ushort status = 0;
                    // Only tag 0 gets a non-zero status. It is 1 when the value is above half of
                    // max, and 8 is ORed in when the value is below minus half of max; with max 10
                    // that means above 5 or below -5.
                    if (tagIndex == 0 && dvalue > max / 2.0f)
                        status = 1;
                    if ( tagIndex == 0 && dvalue < -max / 2.0f )
                        status |= 8;

                    // Encoding follows the type, status flag and decimal position that the
                    // provider's channel reports, not the method arguments. Tags of different
                    // types therefore produce values of different widths inside the record.
                    IChannel channel = provider.GetChannel(tagIndex);
                    int dataType = channel.GetDataType();
                    bool dataStatusExist_ = channel.DataStatusExist;
                    int deciPos = channel.GetDeciPos();

                    byte[] valueBuffer = GetScanData(dataType, dataStatusExist_, deciPos, dvalue, status);
                    // pos walks through oneDataBuffer, so the tag values sit back to back in tag
                    // order.
                    Array.Copy(valueBuffer, 0, oneDataBuffer, pos, valueBuffer.Length);
                    pos += valueBuffer.Length;
                }

                // 把一个数据连续拷贝BatchNum份
                pos = 0;
                for ( int i = 0; i < batchDataNum; ++i )
                {
                    Array.Copy(oneDataBuffer, 0, batchDataBuffer, pos, scanPointSize);
                    pos += scanPointSize;
                }

                // 写入数据
                provider.AppendData(dataNo, batchDataBuffer);

                dataNo += batchDataNum; 
            }
            return provider;
        }

        /// <summary>
        /// 生成异常数据的Provider
        /// </summary>
        /// <param name="waveType">波形类型</param>
        /// <param name="tags">Tag信息</param>
        /// <param name="dataStatusExist">是否添加数据状态</param>
        /// <param name="fastMode">是否快速模式</param>
        /// <param name="startNo">起始序号</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="dataNum">生成数据个数</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="interval">间隔 (秒)</param>
        /// <returns>IDataProvider</returns>
        public IDataProvider GenerateAbnormalData(WaveType waveType, List<TagInfo> tags, bool dataStatusExist, bool fastMode, long startNo, DateTime startTime, int dataNum, double min, double max, double interval)
        {
            // Setup is the same as in GenerateData. The differences are that CalcData gets period
            // -1 and that status words follow a fixed schedule.
            IDataProvider provider = new MemDataProvider(tags, startNo, startTime, interval, 100000, dataStatusExist, fastMode);

            int scanPointSize = provider.GetScanSize();
            int batchDataNum = 1;
            byte[] oneDataBuffer = new byte[scanPointSize];
            byte[] batchDataBuffer = new byte[scanPointSize * batchDataNum];

            long dataNo = startNo;
            while (dataNo < startNo + dataNum)
            {
                int pos = 0;
                for (int tagIndex = 0; tagIndex < tags.Count; ++tagIndex)
                {
                    // Period -1 makes Slope use 3600 samples and Triangle 240; Sin, Square and Ln
                    // ignore the argument.
                    double dvalue = CalcData(waveType, tagIndex, min, max, dataNo, -1);

                    ushort status = 0;
                    // Tag 0 keeps the status-1 rule from GenerateData, but without the 8 flag.
                    if (tagIndex == 0 && dvalue > max / 2.0f)
                        status = 1;

                    // Tag 1 gets a fixed status during fifteen windows of 50 data numbers:
                    // [100,150), [200,250) and so on up to [1500,1550). Outside those windows its
                    // status stays 0. With fewer than two tags, none of these statuses is ever
                    // written.
                    int testTagIndex = 1;

                    if (tagIndex == testTagIndex && dataNo >= 100 && dataNo < 150)
                        status = 257;
                    else if (tagIndex == testTagIndex && dataNo >= 200 && dataNo < 250)
                        status = 514;
                    else if (tagIndex == testTagIndex && dataNo >= 300 && dataNo < 350)
                        status = 771;
                    else if (tagIndex == testTagIndex && dataNo >= 400 && dataNo < 450)
                        status = 1028;
                    else if (tagIndex == testTagIndex && dataNo >= 500 && dataNo < 550)
                        status = 1285;
                    else if (tagIndex == testTagIndex && dataNo >= 600 && dataNo < 650)
                        status = 1542;
                    else if (tagIndex == testTagIndex && dataNo >= 700 && dataNo < 750)
                        status = 1799;
                    else if (tagIndex == testTagIndex && dataNo >= 800 && dataNo < 850)
                        status = 2056;
                    else if (tagIndex == testTagIndex && dataNo >= 900 && dataNo < 950)
                        status = 2313;
                    else if (tagIndex == testTagIndex && dataNo >= 1000 && dataNo < 1050)
                        status = 2570;
                    else if (tagIndex == testTagIndex && dataNo >= 1100 && dataNo < 1150)
                        status = 2827;
                    else if (tagIndex == testTagIndex && dataNo >= 1200 && dataNo < 1250)
                        status = 3084;
                    else if (tagIndex == testTagIndex && dataNo >= 1300 && dataNo < 1350)
                        status = 13;
                    else if (tagIndex == testTagIndex && dataNo >= 1400 && dataNo < 1450)
                        status = 14;
                    else if (tagIndex == testTagIndex && dataNo >= 1500 && dataNo < 1550)
                        status = 15;

                    IChannel channel = provider.GetChannel(tagIndex);
                    int dataType = channel.GetDataType();
                    bool dataStatusExist_ = channel.DataStatusExist;
                    int deciPos = channel.GetDeciPos();

                    byte[] valueBuffer = GetScanData(dataType, dataStatusExist_, deciPos, dvalue, status);
                    Array.Copy(valueBuffer, 0, oneDataBuffer, pos, valueBuffer.Length);
                    pos += valueBuffer.Length;
                }

                // 把一个数据连续拷贝BatchNum份
                pos = 0;
                for (int i = 0; i < batchDataNum; ++i)
                {
                    Array.Copy(oneDataBuffer, 0, batchDataBuffer, pos, scanPointSize);
                    pos += scanPointSize;
                }

                // 写入数据
                provider.AppendData(dataNo, batchDataBuffer);

                dataNo += batchDataNum;
            }
            return provider;
        }

        /// <summary>
        /// 生成数据Provider接口
        /// </summary>
        /// <param name="waveType">波形类型</param>
        /// <param name="tagNum">通道数量</param>
        /// <param name="dataStatusExist">是否添加数据状态</param>
        /// <param name="fastMode">是否快速模式</param>
        /// <param name="startNo">起始序号</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="dataNum">生成数据个数</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="interval">间隔 (秒)</param>
        /// <returns>IDataProvider</returns>
        public IDataProvider GenerateData(WaveType waveType, int tagNum, bool dataStatusExist, bool fastMode, long startNo, DateTime startTime, int dataNum, double min, double max, double interval)
        {
            // Builds tagNum tags named tag1..tagN with comments tagcomment1..N, all typed INT, so
            // GetScanData writes them as Int32 values.
            List<TagInfo> tags = new List<TagInfo>();
            for ( int tagIndex = 0; tagIndex < tagNum; ++tagIndex )
            {
                TagInfo tag = new TagInfo()
                {
                    index = (short)tagIndex,
                    tagNo = string.Format("tag{0}", tagIndex + 1),
                    tagComment = string.Format("tagcomment{0}", tagIndex + 1),
                    decimalPoint = 3,
                    dataType = (int)DataType.INT,
                };
                // Both range ends are scaled by 1.2: min -10 and max 10 give a range of -12..12.
                tag.channelInfo = new ChannelInfo()
                {
                    no = tagIndex,
                    decimalPoint = 4,
                    unit = "V",
                    type = (int)ChannelType.HexByte,
                    rangeMin = min * 1.2,
                    rangeMax = max * 1.2,
                };
                // Only tag 0 gets a high alarm, set at max/2, which is the same threshold at which
                // the generator sets status 1.
                if ( tagIndex == 0 )
                {
                    tag.channelInfo.alarmTypes[0] = (int)AlarmType.H;
                    tag.channelInfo.alarmValues[0] = max / 2.0f;
                }
                tags.Add(tag);
            }

            // The default 10-second period applies, converted to samples using interval.
            return GenerateData(waveType, tags, dataStatusExist, fastMode, startNo, startTime, dataNum, min, max, interval);
        }

        /// <summary>
        /// 获取扫描格式的模拟通道数据
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <param name="dataStatusExist">是否记录数据状态</param>
        /// <param name="deciPos">小数点</param>
        /// <param name="dvalue">数值</param>
        /// <param name="status">数据状态</param>
        /// <returns>byte[]</returns>
        private byte[] GetScanData(int dataType, bool dataStatusExist, int deciPos, double dvalue, ushort status)
        {
            // The value width is taken from the low 8 bits of dataType, and 2 more bytes are added
            // when a status word is stored. For example, a low byte of 4 with status gives a
            // 6-byte buffer.
            int nBytes = (dataType & 0xFF);
            if (dataStatusExist)
                nBytes += 2;

            byte[] valueBuffer = new byte[nBytes];
            int valuePos = 0;

            // 扫描数据状态
            if (dataStatusExist)
            {
                // BitConverter writes the status in machine byte order, and the value follows at
                // offset 2.
                byte[] statusBuffer = BitConverter.GetBytes(status);
                int statusSize = 2;
                Array.Copy(statusBuffer, valueBuffer, statusSize);
                valuePos += statusSize;
            }

            if (dataType == (int)DataType.BCD)
            {
                // BCD stores only the value truncated to a single byte.
                valueBuffer[valuePos] = (byte)dvalue;
            }
            else if (dataType == (int)DataType.SHORT)
            {
                // Signed integer types store dvalue scaled by 10^deciPos and truncated toward
                // zero: 1.2345 with deciPos 3 becomes 1234.
                byte[] temp = BitConverter.GetBytes((Int16)(dvalue * Math.Pow(10, deciPos)));
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            else if (dataType == (int)DataType.USHORT)
            {
                // Unsigned types store the absolute scaled value, so -2.5 with deciPos 1 is
                // written as 25.
                byte[] temp = BitConverter.GetBytes((UInt16)(Math.Abs(dvalue * Math.Pow(10, deciPos))));
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            else if (dataType == (int)DataType.INT)
            {
                byte[] temp = BitConverter.GetBytes((Int32)(dvalue * Math.Pow(10, deciPos)));
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            else if (dataType == (int)DataType.UINT)
            {
                byte[] temp = BitConverter.GetBytes((UInt32)(Math.Abs(dvalue * Math.Pow(10, deciPos))));
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            else if (dataType == (int)DataType.FLOAT)
            {
                // FLOAT and DOUBLE ignore deciPos and store the value itself, with FLOAT narrowed
                // to single precision.
                byte[] temp = BitConverter.GetBytes((Single)dvalue);
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            else if (dataType == (int)DataType.DOUBLE)
            {
                byte[] temp = BitConverter.GetBytes(dvalue);
                Array.Copy(temp, 0, valueBuffer, valuePos, temp.Length);
            }
            // When dataType matches none of the branches, the value bytes stay zero.
            return valueBuffer;
        }

        /// <summary>
        /// 计算数据值
        /// </summary>
        /// <param name="waveType">波形类型</param>
        /// <param name="tagIndex">通道序号</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="dataNo">数据序号</param>
        /// <param name="period">周期 (数据个数)</param>
        /// <returns>数值</returns>
        private double CalcData(WaveType waveType, int tagIndex, double min, double max, long dataNo, int period)
        {
            double dvalue = 0;
            if ( waveType == WaveType.Sin )
            {
                // Sine over min..max that advances one degree per data number, so it repeats every
                // 360 numbers. tagIndex is added in radians, which gives each tag its own phase.
                // Tag 0 at dataNo 90 gives max.
                dvalue = (max - min) / 2.0f * ( 1.0f + Math.Sin( tagIndex + dataNo * Math.PI / 180.0f ) ) + min;
            }
            else if (waveType == WaveType.Square)
            {
                // Square clips the same sine at the outer thirds. With min 0 and max 30 the limits
                // are 20 and 10, so a sine value of 25 becomes 20, 5 becomes 10, and anything
                // between 10 and 20 becomes 0.
                dvalue = (max - min) / 2.0f * (1.0f + Math.Sin(tagIndex + dataNo * Math.PI / 180.0f)) + min;
                double maxLimit = max - (max - min) / 3.0f;
                double minLimit = min + (max - min) / 3.0f;
                if ( dvalue > maxLimit )
                    dvalue = maxLimit;
                else if ( dvalue < minLimit )
                    dvalue = minLimit;
                else
                    dvalue = 0;
            }
            else if (waveType == WaveType.Slope)
            {
                // A period of zero or less, as passed by GenerateAbnormalData or left after
                // truncation, defaults to 3600 samples.
                if (period <= 0)
                    period = 3600;

                // Sawtooth rising from min toward max over period samples, with each tag shifted
                // by 3 samples. With period 10, min 0, max 100 and tag 0, dataNo 7 gives 70 and
                // dataNo 10 wraps back to 0.
                dvalue = ((max - min) * ((tagIndex*3 + dataNo) % period) / period) + min;
            }
            else if (waveType == WaveType.Triangle)
            {
                // A period of zero or less defaults to 240 samples.
                if (period <= 0)
                    period = 240;
                //三角波
                int p = (int)((tagIndex * 3 + dataNo) % period );
                // Rises over the first half of the period and falls over the second, peaking at
                // max when p equals period/2. With period 240, min 0 and max 100, p=60 and p=180
                // both give 50, and p=120 gives 100.
                if (p < period/2)
                {
                    dvalue = 2.0f * (max - min) * p / period + min;
                }
                else
                {
                    dvalue = 2.0f * (max - min) * (period - p) / period + min;
                }
            }
            else if (waveType == WaveType.Ln)
            {
                int maxDataValue = 50000;
                // Logarithmic ramp that repeats every 50000 samples. The offset x runs 0..49999,
                // and ln(x+1)/ln(50000) goes from 0 at x=0 to exactly 1 at x=49999, so the values
                // span min..max.
                dvalue = (max - min) * Math.Log((tagIndex * 3 + dataNo) % maxDataValue + 1, Math.E) / Math.Log(maxDataValue, Math.E) + min;
            }
            return dvalue;
        }
    }

    /// <summary>
    /// 障碍物
    /// </summary>
    class Barricade
    {
        /// <summary>
        /// Marks an id that has been issued but not yet given a data number. GetBarricadeDataNo
        /// also returns it when no id has a number.
        /// </summary>
        public const long INVALID_DATANO = -1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Barricade()
        {
            barricadeDict = new Dictionary<long, long>();
            nextBarricadeId = 0;
        }

        /// <summary>
        /// 增加障碍物
        /// </summary>
        /// <returns>障碍物ID</returns>
        public long AddBarricade()
        {
            // Ids are issued in increasing order and are not reused after removal. A new id starts
            // unset.
            long barricadeId = nextBarricadeId;
            ++nextBarricadeId;
            barricadeDict[barricadeId] = INVALID_DATANO;

            return barricadeId;
        }

        /// <summary>
        /// 更新障碍物
        /// </summary>
        /// <param name="id">障碍物ID</param>
        /// <param name="dataNo">数据序号</param>
        /// <returns>是否成功</returns>
        public bool UpdateBarricade(long id, long dataNo)
        {
            bool ret = false;
            // An unknown or removed id is not re-added, and the call returns false. Passing
            // INVALID_DATANO puts an id back into the unset state.
            if (barricadeDict.ContainsKey(id))
            {
                barricadeDict[id] = dataNo;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 删除障碍物
        /// </summary>
        /// <param name="id">障碍物ID</param>
        /// <returns>是否成功</returns>
        public bool RemoveBarricade(long id)
        {
            return barricadeDict.Remove(id);
        }

        /// <summary>
        /// 获取障碍物对应的数据No
        /// </summary>
        /// <returns>数据序号</returns>
        public long GetBarricadeDataNo()
        {
            // Returns the smallest data number among ids that have one: {0:-1, 1:500, 2:300} gives
            // 300. With no ids, or only unset ones, it returns INVALID_DATANO.
            long dataNo = INVALID_DATANO;
            foreach ( KeyValuePair<long,long> pair in barricadeDict )
            {
                if (pair.Value == INVALID_DATANO)
                    continue;
                if (dataNo == INVALID_DATANO)
                    dataNo = pair.Value;
                else
                    dataNo = Math.Min(pair.Value, dataNo);
            }
            return dataNo;
        }

        /// <summary>
        /// Maps each barricade id to its data number, which is INVALID_DATANO until the id is
        /// updated.
        /// </summary>
        private Dictionary<long, long> barricadeDict;
        private long nextBarricadeId;
    }
}
