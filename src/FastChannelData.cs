/*
 * Stores one channel's samples as 16-bit raw values and converts them to floats on read with value
 * = raw*scale + offset, so changing Scale or Offset reinterprets all stored data. dataList index 0
 * is data number originNo. Gaps are filled with illegalDataValue, which reads as NaN and is
 * skipped by the statistics. Appends update a running raw min and max; CompressData condenses each
 * complete 1000-sample block into float min and max values, which GetMinMax uses for long ranges.
 * LimitDataNum drops the oldest samples together with whole leading blocks, and the compressed
 * lists are rebuilt after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 快速通道数据类
    /// </summary>
    [DataContract]
    public class FastChannelData : IChannel
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tagInfo">通道Tag信息</param>
        /// <param name="originNo">数据起始序号</param>
        /// <param name="originTime">起始数据时间</param>
        /// <param name="interval">序号间隔</param>
        /// <param name="maxDataNum">最大数据条数</param>
        public FastChannelData(TagInfo tagInfo, long originNo, DateTime originTime, double interval, int maxDataNum)
        {
            this.dataList = new List<short>();
            // originNo - 1 means no block has been compressed yet, so the first CompressData call
            // starts at originNo.
            this.compressEndDataNo = originNo - 1;
            this.compressDataMinList = new List<float>();
            this.compressDataMaxList = new List<float>();
            // The running raw extremes start at opposite sentinels, so the first valid sample
            // replaces both. Until then GetMin reads float.MaxValue and GetMax reads NaN.
            this.minValue = maxDataValue;
            this.maxValue = illegalDataValue;

            this.minValueDataNo = -1;
            this.maxValueDataNo = -1;

            this.tagInfo = tagInfo;
            this.originNo = originNo;
            this.originTime = originTime;
            this.interval = interval;
            this.maxDataNum = maxDataNum;

            this.alarmHold = false;
        }

        /// <summary>
        /// 数据契约反序列化后，重建未序列化的压缩数据
        /// </summary>
        /// <param name="context">序列化上下文</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer runs neither field initializers nor the constructor, and the
            // compression fields carry no DataMember. They are therefore rebuilt here from the
            // deserialized dataList.
            this.compressEndDataNo = this.originNo - 1;
            this.compressDataMinList = new List<float>();
            this.compressDataMaxList = new List<float>();
            CompressData();
        }

        /// <summary>
        /// 获取float型列表格式的整个通道数据
        /// </summary>
        /// <returns>float型列表格式的整个通道数据</returns>
        public List<float> GetFloatDataList()
        {
            // Converts every raw sample, so gaps come out as NaN.
            List<float> fDataList = new List<float>(dataList.Count);
            dataList.ForEach(d =>
            {
                fDataList.Add(CalcValue(d));
            });
            return fDataList;
        }

        #region IChannel Members

        /// <summary>
        /// 是否记录数据状态
        /// </summary>
        public bool DataStatusExist
        {
            get
            {
                // Fast channels store no status words; a scan record holds only the 4-byte float.
                return false;
            }
        }

        /// <summary>
        /// 比例
        /// </summary>
        public double Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
            }
        }

        /// <summary>
        /// 偏移
        /// </summary>
        public double Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                this.offset = value;
            }
        }

        /// <summary>
        /// 获取Tag信息
        /// </summary>
        /// <returns>Tag信息</returns>
        public TagInfo GetTagInfo()
        {
            return this.tagInfo;
        }

        /// <summary>
        /// 获取报警设定
        /// </summary>
        /// <param name="level">报警级别</param>
        /// <param name="alarm">报警设定</param>
        public void GetAlarmSetting(int level, out AlarmSetting alarm)
        {
            alarm = new AlarmSetting();
            // level indexes the channel's alarm arrays directly and must be within their bounds.
            alarm.type = this.tagInfo.channelInfo.alarmTypes[level];
            alarm.value = this.tagInfo.channelInfo.alarmValues[level];
        }

        /// <summary>
        /// 获取数据类型
        /// </summary>
        /// <returns>DataType</returns>
        public int GetDataType()
        {
            return this.tagInfo.dataType;
        }

        /// <summary>
        /// 获取小数点
        /// </summary>
        /// <returns>小数点</returns>
        public int GetDeciPos()
        {
            // The decimal position comes from the channel info, not from tagInfo.decimalPoint.
            return this.tagInfo.channelInfo.decimalPoint;
        }

        /// <summary>
        /// 获取单位
        /// </summary>
        /// <returns>单位</returns>
        public string GetUnit()
        {
            string unit = this.tagInfo.channelInfo.unit;
            if (unit == null)
                unit = "";
            return unit;
        }

        /// <summary>
        /// 获取起始序号
        /// </summary>
        /// <returns>起始序号</returns>
        public long GetOriginNo()
        {
            return originNo;
        }

        /// <summary>
        /// 设置起始序号
        /// </summary>
        /// <param name="no">起始序号</param>
        public void SetOriginNo(long no)
        {
            this.originNo = no;
        }

        /// <summary>
        /// 获取序号
        /// </summary>
        /// <returns>序号</returns>
        public long GetNextNo()
        {
            // One past the last stored data number, and the index where gap filling aligns the
            // next append.
            return originNo + this.dataList.Count;
        }

        /// <summary>
        /// 获取起始时间
        /// </summary>
        /// <returns>起始时间</returns>
        public DateTime GetOriginTime()
        {
            return originTime;
        }

        /// <summary>
        /// 设置起始时间
        /// </summary>
        /// <param name="time">起始时间</param>
        public void SetOriginTime(DateTime time)
        {
            this.originTime = time;
        }

        /// <summary>
        /// 获取采样间隔
        /// </summary>
        /// <returns></returns>
        public double GetInterval()
        {
            return interval;
        }

        /// <summary>
        /// 设置采样间隔
        /// </summary>
        /// <returns></returns>
        public void SetInterval(double interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// 获取数据个数
        /// </summary>
        /// <returns>数据个数</returns>
        public int GetDataNum()
        {
            return dataList.Count;
        }

        /// <summary>
        /// 获取指定序号的数据
        /// </summary>
        /// <param name="no">指定的数据序号</param>
        /// <param name="data">输出数据</param>
        /// <param name="status">数据状态</param>
        /// <param name="alarm">报警状态</param>
        public void GetData(long no, out double data, out DataStatus status, out byte alarm)
        {
            data = 0;
            // An empty channel or an out-of-range number reports ManualValue|InvalidValue with
            // data 0. A stored gap reads as NaN with RecentValue.
            status = DataStatus.ManualValue | DataStatus.InvalidValue;
            alarm = 0;
            if (dataList.Count > 0)
            {
                long endNo = this.originNo + dataList.Count - 1;
                if (no >= originNo && no <= endNo)
                {
                    int pos = (int)(no - originNo);
                    data = CalcValue(this.dataList[pos]);
                    status = DataStatus.RecentValue;
                    alarm = 0;
                }
            }
        }

        /// <summary>
        /// 获取指定序号的数据
        /// </summary>
        /// <param name="no">指定的数据序号</param>
        /// <param name="data">输出数据</param>
        /// <param name="status">数据状态</param>
        public void GetData(long no, out double data, out ushort status)
        {
            data = 0;
            // Reports 768 for numbers outside the stored range and 0 for stored ones. data stays 0
            // when the number is not found.
            status = 768;
            if (dataList.Count > 0)
            {
                long endNo = this.originNo + dataList.Count - 1;
                if (no >= originNo && no <= endNo)
                {
                    int pos = (int)(no - originNo);
                    data = CalcValue(this.dataList[pos]);
                    status = 0;
                }
            }
        }

        /// <summary>
        /// 获取最新的数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="status">数据状态</param>
        /// <param name="alarm">报警状态</param>
        public void GetData(out double data, out DataStatus status, out byte alarm)
        {
            data = 0;
            status = DataStatus.ManualValue | DataStatus.InvalidValue;
            alarm = 0;

            if (dataList.Count > 0)
            {
                // Latest means the last list entry, which can be a filled gap that reads as NaN.
                int pos = this.dataList.Count - 1;
                data = CalcValue(this.dataList[pos]);
                status = DataStatus.RecentValue;
                alarm = 0;
            }
        }

        /// <summary>
        /// 获取指定序号的报警状态
        /// </summary>
        /// <param name="no"></param>
        /// <param name="alarm"></param>
        public void GetAlarm(long no, out byte alarm)
        {
            // Fast channels keep no alarm state, so this is always 0.
            alarm = 0;
        }

        /// <summary>
        /// 获取指定范围的最小值/最大值及其状态
        /// </summary>
        /// <param name="start">起始数据序号</param>
        /// <param name="end">终止数据序号</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="status">对应最大值的数据状态</param>
        /// <param name="alarm">对应最大值的报警状态</param>
        public void GetMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm)
        {
            min = double.MaxValue;
            max = double.MinValue;
            status = DataStatus.RecentValue;
            alarm = 0;

            // Requires a non-empty list, start <= end, and end not before originNo. start and end
            // are then clamped into the stored range, so a start past the last sample collapses to
            // a one-sample range.
            if (start <= end && end >= this.originNo && dataList.Count > 0)
            {
                LimitDataNo(ref start);
                LimitDataNo(ref end);

                int startPos = (int)(start - originNo);
                int endPos = (int)(end - originNo);

                // Block index of each end position; block k covers positions k*1000 to k*1000+999.
                int startIndex = startPos / dataNumToCompress;
                int endIndex = endPos / dataNumToCompress; 

                // A range inside one block, or a channel with no compressed data, is scanned
                // sample by sample. NaN samples never win a < or > comparison, so gaps are
                // skipped.
                if ((compressDataMinList.Count <= 0) || (compressDataMaxList.Count <= 0) || ((endIndex - startIndex) < 1))
                {
                    for (int i = startPos; i <= endPos; ++i)
                    {
                        double value = CalcValue(this.dataList[i]);
                        if (value < min)
                            min = value;
                        if (value > max)
                            max = value;
                    }
                }
                else
                {
                    // A partial leading block is scanned from startPos to the block's end and then
                    // skipped in the compressed pass. Example: positions 1500..3499 span blocks
                    // 1..3; 1500..1999 is scanned raw, and blocks 2 and 3 come from the compressed
                    // lists, since 3499 ends block 3 exactly.
                    int tailStart = startPos;
                    int tailEnd = (startIndex + 1) * dataNumToCompress;
                    if (tailStart % dataNumToCompress != 0)
                    {
                        for (int i = tailStart; i < tailEnd; ++i)
                        {
                            double value = CalcValue(this.dataList[i]);
                            if (value < min)
                                min = value;
                            if (value > max)
                                max = value;
                        }
                        ++startIndex;
                    }

                    int headStart = endIndex * dataNumToCompress;
                    int headEnd = endPos;
                    // A partial trailing block is scanned raw when endPos is not the last position
                    // of its block.
                    if ((headEnd + 1) % dataNumToCompress != 0)
                    {
                        for (int i = headStart; i <= headEnd; ++i)
                        {
                            double value = CalcValue(this.dataList[i]);
                            if (value < min)
                                min = value;
                            if (value > max)
                                max = value;
                        }
                        --endIndex;
                    }

                    // Compressed entries are read by block index, so CompressData must already
                    // have produced blocks startIndex..endIndex.
                    for (int i = startIndex; i <= endIndex; ++i)
                    {
                        if (this.compressDataMinList[i] < min)
                            min = this.compressDataMinList[i];

                        if (this.compressDataMaxList[i] > max)
                            max = this.compressDataMaxList[i];
                    }
                }

                // A range with no valid sample reports NaN instead of the seed values.
                if (min == double.MaxValue)
                {
                    min = double.NaN;
                }
                if (max == double.MinValue)
                {
                    max = double.NaN;
                }
            }
            else
            {
                // Status for an empty channel, an inverted range or a range ending before
                // originNo. min and max keep their seeds, double.MaxValue and double.MinValue.
                status = DataStatus.RecentValue | DataStatus.InvalidValue | DataStatus.ByPass | DataStatus.AlarmEqupFail;
            }
        }

        /// <summary>
        /// 获取指定范围的最小值/最大值及其状态
        /// </summary>
        /// <param name="start">起始数据序号</param>
        /// <param name="end">终止数据序号</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="status">对应最大值的数据状态</param>
        /// <param name="alarm">对应最大值的报警状态</param>
        public void GetNormalMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm)
        {
            // Same result as GetMinMax; no separate handling for normal values.
            GetMinMax(start, end, out min, out max, out status, out alarm);
        }

        /// <summary>
        /// 获取全部数据当中的最大值
        /// </summary>
        /// <param name="dataNo">最大值对应的数据序号</param>
        /// <returns>最大值</returns>
        public double GetMax(out long dataNo)
        {
            dataNo = this.maxValueDataNo;
            // Reads the running raw extreme kept by UpdateStatistic rather than rescanning. dataNo
            // stays -1 until a valid sample has been appended.
            return CalcValue(this.maxValue);
        }

        /// <summary>
        /// 获取全部数据当中的最小值
        /// </summary>
        /// <param name="dataNo">最小值对应的数据序号</param>
        /// <returns>最小值</returns>
        public double GetMin(out long dataNo)
        {
            dataNo = this.minValueDataNo;
            return CalcValue(this.minValue);
        }

        /// <summary>
        /// 获取全部数据的平均值
        /// </summary>
        /// <param name="dataNum">参与计算的数据个数</param>
        /// <returns>平均值</returns>
        public double GetAverage(out int dataNum)
        {
            // Covers the whole stored range. An empty list gives end = originNo - 1, so the result
            // is 0 with dataNum 0.
            return GetAverage(this.originNo, GetNextNo() - 1, out dataNum);
        }

        /// <summary>
        /// 获取指定范围的平均值(无效数据不参与计算)
        /// </summary>
        /// <param name="start">起始数据序号</param>
        /// <param name="end">终止数据序号</param>
        /// <param name="dataNum">参与计算的数据个数</param>
        /// <returns>平均值</returns>
        public double GetAverage(long start, long end, out int dataNum)
        {
            double sum = 0;
            dataNum = 0;
            if (start <= end && end >= this.originNo && dataList.Count > 0)
            {
                LimitDataNo(ref start);
                LimitDataNo(ref end);

                for (int i = (int)(start - originNo); i <= (int)(end - originNo); ++i)
                {
                    // Gaps are left out of both the sum and the count.
                    if (this.dataList[i] != illegalDataValue)
                    {
                        sum += CalcValue(this.dataList[i]);
                        ++dataNum;
                    }
                }
            }
            return dataNum > 0 ? sum / dataNum : 0;
        }

        /// <summary>
        /// 获取数据列表
        /// </summary>
        /// <returns>数据列表</returns>
        public object GetDataList()
        {
            // Returns the internal list itself, so callers see later appends, and changes they
            // make alter the stored data.
            return this.dataList;
        }

        /// <summary>
        /// 获取指定范围的数据
        /// </summary>
        /// <param name="startNo">起始数据序号</param>
        /// <param name="endNo">终止数据序号</param>
        /// <returns>数据列表</returns>
        public object GetDataList(long startNo, long endNo)
        {
            int start = (int)(startNo - originNo);
            int end = (int)(endNo - originNo);
            // Both ends must lie within the stored data, and the result is a new List<short>
            // holding copies of the raw values. end may not be more than one before start, or
            // GetRange throws.
            if (start >= 0 && start < dataList.Count && end >= 0 && end < dataList.Count)
            {
                int dataNum = end - start + 1;
                return this.dataList.GetRange(start, dataNum);
            }
            return null;
        }

        /// <summary>
        /// 获取状态列表(不记录数据状态)
        /// </summary>
        /// <returns>null</returns>
        public List<ushort> GetStatusList()
        {
            return null;
        }

        /// <summary>
        /// 获取扫描格式数据的尺寸
        /// </summary>
        /// <returns>Scan格式数据的尺寸</returns>
        public int GetScanSize()
        {
            // Fixed at 4 bytes per sample, the float written by GetScanData and read by AppendData
            // and UpdateData.
            return 4;
        }

        /// <summary>
        /// 获取扫描格式的一个数据点数据
        /// </summary>
        /// <param name="dataNo">序号</param>
        /// <returns>扫描格式的一个数据点数据</returns>
        public byte[] GetScanData(long dataNo)
        {
            double data;
            UInt16 status;
            GetData(dataNo, out data, out status);
            // Numbers outside the stored range encode 0.0f, and the status from GetData is
            // discarded.
            return BitConverter.GetBytes((float)data);
        }

        /// <summary>
        /// 从扫描格式数据添加一个数据点
        /// </summary>
        /// <param name="dataNo">序号</param>
        /// <param name="buffer">扫描格式数据</param>
        /// <param name="pos">数据点的位置(添加后移到下一个通道)</param>
        public void AppendData(long dataNo, byte[] buffer, ref int pos)
        {
            // Reads one 4-byte float at pos and moves pos to the next channel's value in the
            // record.
            float value = BitConverter.ToSingle(buffer, pos);
            pos += GetScanSize();

            // Order matters: gaps are filled first so the new sample lands at index dataNo -
            // originNo, then the statistics are updated over the added numbers.
            this.AppendLackData(dataNo);
            this.dataList.Add(CalcRawData(value));
            this.UpdateStatistic(dataNo);
        }

        /// <summary>
        /// 用扫描格式数据覆盖一个数据点
        /// </summary>
        /// <param name="dataNo">序号</param>
        /// <param name="buffer">扫描格式数据</param>
        /// <param name="pos">数据点的位置(覆盖后移到下一个通道)</param>
        /// <returns>序号是否在数据范围内</returns>
        public bool UpdateData(long dataNo, byte[] buffer, ref int pos)
        {
            float value = BitConverter.ToSingle(buffer, pos);
            // pos advances even when the number is out of range and the call returns false.
            pos += GetScanSize();

            int index = (int)(dataNo - this.originNo);
            if (index < 0 || index >= this.dataList.Count)
                return false;

            // Only the raw sample changes. The running min and max and the compressed block values
            // stay as they were until something recomputes them, such as CompressData(startNo,
            // endNo) for the blocks.
            this.dataList[index] = CalcRawData(value);
            return true;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="dataNo">开始序号</param>
        /// <param name="dataList">数据值</param>
        /// <param name="statusList">数据状态(未使用)</param>
        public void AppendData(long dataNo, object dataList, List<ushort> statusList)
        {
            this.AppendLackData(dataNo);
            // dataList must be a List<short> of raw values; any other type makes the cast throw
            // InvalidCastException.
            this.dataList.AddRange((List<short>)dataList);
            this.UpdateStatistic(dataNo);
        }

        /// <summary>
        /// 补充缺失数据
        /// </summary>
        /// <param name="dataNo">添加的数据序号</param>
        public void AppendLackData(long dataNo)
        {
            // Pads with illegalDataValue up to dataNo: next number 105 and dataNo 108 adds three
            // gaps, for 105..107. A dataNo at or before the next number adds nothing.
            long no = GetNextNo();
            if (dataNo > no)
            {
                int reNum = (int)(dataNo - no);
                while (reNum-- > 0)
                {
                    this.dataList.Add(illegalDataValue);
                }
            }
        }

        /// <summary>
        /// 转换为扫描格式的数据(float数值, 无状态)
        /// </summary>
        /// <param name="value">数值</param>
        /// <param name="status">数据状态(未使用)</param>
        /// <param name="alarm">报警状态(未使用)</param>
        /// <returns>扫描格式的数据</returns>
        public byte[] ConvertToDataBuffer(double value, DataStatus status, byte alarm)
        {
            // status and alarm are ignored; only the float is encoded, matching GetScanSize.
            return BitConverter.GetBytes((float)value);
        }

        #endregion

        #region 内部功能

        /// <summary>
        /// 数据个数限制
        /// </summary>
        public void LimitDataNum()
        {
            // Trims the oldest samples once the count exceeds maxDataNum, in chunks sized by
            // DataReleaseAlgorithm. RemoveData caps the amount at the stored count.
            int removeDataNum = DataReleaseAlgorithm.CalcDataNumToRemove(this.maxDataNum, GetDataNum());
            if (removeDataNum > 0)
            {
                RemoveData(removeDataNum);
            }

            // Drops removeDataNum/1000 leading compressed blocks, so removing 2300 samples drops 2
            // blocks.
            if (removeDataNum >= dataNumToCompress)
            {
                if ((this.compressDataMaxList.Count > 0) && (this.compressDataMinList.Count > 0))
                {
                    int compressRemoveDataNum = removeDataNum / dataNumToCompress;
                    if (compressRemoveDataNum > 0)
                    {
                        this.compressDataMaxList.RemoveRange(0, compressRemoveDataNum);
                        this.compressDataMinList.RemoveRange(0, compressRemoveDataNum);
                    }
                }
            }
        }

        /// <summary>
        /// 清理报警
        /// </summary>
        public void AckAlarm()
        {
            this.alarmHold = false;
        }

        /// <summary>
        /// 获取是否报警抑制
        /// </summary>
        /// <returns></returns>
        public bool GetAlarmHold()
        {
            return this.alarmHold;
        }

        /// <summary>
        /// 设置是否报警抑制
        /// </summary>
        /// <param name="hold"></param>
        public void SetAlarmHold(bool hold)
        {
            this.alarmHold = hold;
        }

        /// <summary>
        /// 数据压缩
        /// </summary>
        public void CompressData()
        {
            // Works incrementally: it continues after the last compressed number and appends only
            // complete 1000-sample blocks, leaving a shorter tail for a later call.
            long start = this.compressEndDataNo + 1;
            long end = GetNextNo() - 1;
            int num = (int)(end - start + 1);
            if (num / dataNumToCompress > 0)
            {
                short minValue = maxDataValue;
                short maxValue = illegalDataValue;

                for (long i = start; i <= end; ++i)
                {
                    int pos = (int)(i - originNo);
                    // Gaps are skipped, so a block made only of gaps leaves both sentinels in
                    // place.
                    if (this.dataList[pos] != illegalDataValue && this.dataList[pos] < minValue)
                        minValue = this.dataList[pos];

                    if (this.dataList[pos] != illegalDataValue && this.dataList[pos] > maxValue)
                        maxValue = this.dataList[pos];

                    // At the end of a block, its min and max are stored as floats, or NaN when the
                    // block held only gaps, and the block is marked compressed.
                    if ((i - start + 1) % dataNumToCompress == 0)
                    {
                        if (minValue != maxDataValue)
                            this.compressDataMinList.Add(CalcValue(minValue));
                        else
                            this.compressDataMinList.Add(Single.NaN);

                        if (maxValue != illegalDataValue)
                            this.compressDataMaxList.Add(CalcValue(maxValue));
                        else
                            this.compressDataMaxList.Add(Single.NaN);

                        this.compressEndDataNo = i;

                        minValue = maxDataValue;
                        maxValue = illegalDataValue;

                        // Example: 2500 uncompressed samples produce blocks for 0..999 and
                        // 1000..1999. The loop then breaks because the next block would pass end,
                        // and 500 samples remain.
                        if (i + dataNumToCompress > end)
                            break; // 如果下次已经超过end，则不再计算
                    }
                }
            }
        }

        /// <summary>
        /// 数据压缩
        /// </summary>
        public void CompressData(long startNo, long endNo)
        {
            // Recomputes existing blocks that overlap startNo..endNo, in place. start and end are
            // widened to block boundaries relative to originNo, and end is capped at
            // compressEndDataNo, so no new block is added. With originNo 0, startNo 1500, endNo
            // 2200 and compressEndDataNo 2999, the blocks 1000..1999 and 2000..2999 are rebuilt.
            long start = this.originNo + (startNo - this.originNo) / dataNumToCompress * dataNumToCompress;
            long end = this.originNo + (endNo - this.originNo) / dataNumToCompress * dataNumToCompress - 1;
            if (end < endNo)
                end += dataNumToCompress;
            if (end > this.compressEndDataNo)
                end = this.compressEndDataNo;
            int num = (int)(end - start + 1);
            // Index in the compressed lists of the first block being rebuilt.
            int startNumCompressData = (int)((start - this.originNo) / dataNumToCompress);
            if (num / dataNumToCompress > 0)
            {
                short minValue = maxDataValue;
                short maxValue = illegalDataValue;
                for (long i = start; i <= end; ++i)
                {
                    int pos = (int)(i - originNo);
                    if (this.dataList[pos] != illegalDataValue && this.dataList[pos] < minValue)
                        minValue = this.dataList[pos];

                    if (this.dataList[pos] != illegalDataValue && this.dataList[pos] > maxValue)
                        maxValue = this.dataList[pos];

                    if ((i - start + 1) % dataNumToCompress == 0)
                    {
                        // Same gap rule as CompressData(): a block made only of gaps is stored as
                        // NaN.
                        if (minValue != maxDataValue)
                            this.compressDataMinList[startNumCompressData] = CalcValue(minValue);
                        else
                            this.compressDataMinList[startNumCompressData] = Single.NaN;

                        if (maxValue != illegalDataValue)
                            this.compressDataMaxList[startNumCompressData] = CalcValue(maxValue);
                        else
                            this.compressDataMaxList[startNumCompressData] = Single.NaN;

                        ++startNumCompressData;
                        minValue = maxDataValue;
                        maxValue = illegalDataValue;

                        if (i + dataNumToCompress > end)
                            break; // 如果下次已经超过end，则不再计算
                    }
                }
            }
        }

        #endregion

        #region 内部函数

        /// <summary>
        /// 计算数值
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        private float CalcValue(short rawData)
        {
            float value = 0;
            // The sentinel raw values map to NaN, float.MaxValue and float.MinValue instead of
            // being scaled.
            if (rawData == illegalDataValue)
            {
                value = Single.NaN;
            }
            else if (rawData == maxDataValue)
            {
                value = Single.MaxValue;
            }
            else if (rawData == minDataValue)
            {
                value = Single.MinValue;
            }
            else
            {
                value = (float)(rawData * this.scale + this.offset);
            }
            return value;
        }

        /// <summary>
        /// 计算原始数据(CalcValue的逆运算)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private short CalcRawData(float value)
        {
            if (Single.IsNaN(value))
                return illegalDataValue;
            // Inverse of CalcValue, rounded to the nearest raw step and clamped to
            // minDataValue..maxDataValue so a real value never becomes the gap sentinel. With
            // scale 0.1, 5.0 stores 50, while 4000 would give 40000, be clamped to 32767 and read
            // back as float.MaxValue.
            return (short)Math.Max(minDataValue, Math.Min(maxDataValue, Math.Round((value - this.offset) / this.scale)));
        }

        /// <summary>
        /// 确保不会超出范围
        /// </summary>
        /// <param name="dataNo">输入数据序号</param>
        private void LimitDataNo(ref long dataNo)
        {
            // Clamps to the stored range; with an empty list the upper bound is originNo - 1.
            if (dataNo < this.originNo)
            {
                dataNo = this.originNo;
            }
            else if (dataNo > this.originNo + dataList.Count - 1)
            {
                dataNo = this.originNo + dataList.Count - 1;
            }
        }

        /// <summary>
        /// 移除指定条数据
        /// </summary>
        /// <param name="num">数据个数</param>
        private void RemoveData(int num)
        {
            // Removal is capped at the stored count. originNo and originTime move forward by the
            // same number of samples, so the remaining numbers keep their times: interval 0.5 with
            // 300 removed shifts the time by 150000 ms.
            int removeNum = num < this.dataList.Count ? num : this.dataList.Count;

            this.dataList.RemoveRange(0, removeNum);
            this.originNo += removeNum;
            this.originTime += new TimeSpan(0, 0, 0, 0, (int)(this.interval * 1000 * removeNum));
        }

        private void UpdateStatistic(long startDataNo)
        {
            // Scans from startDataNo to the last sample. The strict comparisons keep the earliest
            // data number when an extreme repeats.
            for (long i = startDataNo; i < GetNextNo(); ++i)
            {
                int pos = (int)(i - originNo);
                short value = this.dataList[pos];
                if (value != illegalDataValue)
                {
                    if (value < minValue)
                    {
                        minValue = value;
                        minValueDataNo = i;
                    }
                    if (value > maxValue)
                    {
                        maxValue = value;
                        maxValueDataNo = i;
                    }
                }
            }
        }
        #endregion

        #region 字段
        /// <summary>
        /// 最大数据条数
        /// </summary>
        [DataMember]
        int maxDataNum;

        /// <summary>
        /// 数据
        /// </summary>
        [DataMember]
        List<short> dataList;

        /// <summary>
        /// Running raw extremes over everything appended. minValue starts at maxDataValue and
        /// maxValue at illegalDataValue, which mark that no valid sample has been seen.
        /// </summary>
        [DataMember]
        short minValue;
        [DataMember]
        short maxValue;

        /// <summary>
        /// 最小值对应的数据序号
        /// </summary>
        [DataMember]
        long minValueDataNo = -1;
        /// <summary>
        /// 最大值对应的数据序号
        /// </summary>
        [DataMember]
        long maxValueDataNo = -1;

        /// <summary>
        /// 比例
        /// </summary>
        [DataMember]
        double scale = 1.0f;
        /// <summary>
        /// 偏移
        /// </summary>
        [DataMember]
        double offset;
        [DataMember]
        TagInfo tagInfo;
        /// <summary>
        /// Data number of dataList[0]; it moves forward when old data is removed.
        /// </summary>
        [DataMember]
        long originNo;
        [DataMember]
        DateTime originTime;
        [DataMember]
        double interval;
        [DataMember]
        private bool alarmHold;

        /// <summary>
        /// 压缩的最后一个数据序号
        /// </summary>
        private long compressEndDataNo;
        /// <summary>
        /// 使用压缩时使用的每块数据个数
        /// </summary>
        public const int dataNumToCompress = 1000;
        /// <summary>
        /// 压缩后的极小值
        /// </summary>
        private List<float> compressDataMinList;
        /// <summary>
        /// 压缩后的极大值
        /// </summary>
        private List<float> compressDataMaxList;

        /// <summary>
        /// 无效数据的缺省值
        /// </summary>
        private const Int16 illegalDataValue = Int16.MinValue;
        /// <summary>
        /// 最大值的缺省值
        /// </summary>
        private const Int16 maxDataValue = Int16.MaxValue;
        /// <summary>
        /// 最小值的缺省值
        /// </summary>
        private const Int16 minDataValue = (Int16)(Int16.MinValue + 1);
        #endregion
    }
}
