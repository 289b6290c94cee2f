using MelviRix.Data.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 채널당 생성되고, 채널에 해당되는 데이타를 저장, 관리하는 클래스임
    /// 채널에 들어오는 데이타 저장시 다양한 알고리듬을 적용할 수 있게 됨
    /// </summary>
    [DataContract()]
    [KnownType("GetTypes")]
    internal class ChannelData<T> : IChannel where T : new()
    {
        #region 멤버변수
        /// <summary>
        /// MAX Data 개수
        /// (DataBuffer에서)
        /// </summary>
        [DataMember()]
        private int maxDataNum;
        /// <summary>
        /// 채널에 속한 Data 리스트
        /// </summary>
        [DataMember()]
        private List<T> dataList;
        /// <summary>
        /// 채널에 속한 status 리스트
        /// </summary>
        [DataMember()]
        private List<ushort> statusList;
        /// <summary>
        /// 채널의 TagInfo 정보
        /// </summary>
        [DataMember()]
        private TagInfo tagInfo;
        /// <summary>
        /// 채널에 속한 Data 들의 시작 No
        /// </summary>
        [DataMember()]
        private long originNo;
        /// <summary>
        /// 시작 No에 해당 되는 Data 기록 시간
        /// </summary>
        [DataMember()]
        private DateTime originTime;
        /// <summary>
        /// 채널의 Data 저장 간격 (단위 msecond)
        /// </summary>
        [DataMember()]
        private double interval;
        /// <summary>
        /// 채널에 알람 발생 후 유지 상태 표시
        /// </summary>
        [DataMember()]
        private bool alarmHold;
        /// <summary>
        /// 직전 상태를 저장
        /// </summary>
        [DataMember()]
        private ushort prevStatus = 0;

        /// <summary>
        /// 채널 데이터 최소값
        /// </summary>
        [DataMember()]
        private double minValue = double.NaN;

        /// <summary>
        /// 채널 데이터 최대값
        /// </summary>
        [DataMember()]
        private double maxValue = double.NaN;

        /// <summary>
        /// 채널 데이터 최소값 (DataNo)
        /// </summary>
        [DataMember()]
        private long minValueDataNo = -1;

        /// <summary>
        /// 채널 데이터 최대값 (DataNo)
        /// </summary>
        [DataMember()]
        private long maxValueDataNo = -1;

        /// <summary>
        /// 압축이 최종 완료된 데이터의 번호
        /// </summary>
        private long compressEndDataNo = -1;

        /// <summary>
        /// 하나의 압축 데이터로 묶이는 데이터 수
        /// </summary>
        public const int dataNumToCompress = 100;

        /// <summary>
        /// 압축된 데이터의 최소값 리스트
        /// </summary>
        private List<float> compressDataMinList;

        /// <summary>
        /// 압축된 데이터의 최대값 리스트
        /// </summary>
        private List<float> compressDataMaxList;

        /// <summary>
        /// 압축된 데이터의 상태 리스트
        /// </summary>
        private List<ushort> compressDataStatusList;
        #endregion

        /// <summary>
        /// Builds an empty channel whose first entry will get number originNo, recorded at
        /// originTime. With statusExist false, statusList stays null. Each scan-buffer entry then
        /// has no leading two status bytes, and every status read falls back to 0.
        /// </summary>
        public ChannelData(TagInfo tagInfo, long originNo, DateTime originTime,
                            double interval, int maxDataNum, bool statusExist = true)
        {
            this.tagInfo = tagInfo;
            dataList = new List<T>();
            if (statusExist)
            {
                statusList = new List<ushort>();
            }
            else
            {
                statusList = null;
            }
            this.originNo = originNo;
            this.originTime = originTime;
            this.interval = interval;
            this.maxDataNum = maxDataNum;

            alarmHold = false;
            prevStatus = 0;
            minValue = double.NaN;
            maxValue = double.NaN;
            minValueDataNo = -1;
            maxValueDataNo = -1;
            compressEndDataNo = -1;
            compressDataMinList = new List<float>();
            compressDataMaxList = new List<float>();
            compressDataStatusList = new List<ushort>();
        }

        /// <summary>
        /// 데이터 계약으로 복원된 후, 직렬화되지 않는 압축 데이터를 다시 만듦
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            compressEndDataNo = -1;
            compressDataMinList = new List<float>();
            compressDataMaxList = new List<float>();
            compressDataStatusList = new List<ushort>();
            CompressData();
        }

        #region IChannel 구현
        /// <summary>
        /// Data상태(여기서는 채널이 속한 DataBuffer에 저장되는 Data들이 StatusInfo를 포함하는지 검사함)
        /// </summary>
        public bool DataStatusExist
        {
            get
            {
                return statusList != null;
            }
        }

        /// <summary>
        /// 채널의 TagInfo 정보 반환
        /// </summary>
        /// <returns></returns>
        public TagInfo GetTagInfo()
        {
            return tagInfo;
        }

        /// <summary>
        /// 채널에 설정된 알람 정보를 GetChannelInfo()을 통해 찾지 않고 채널 Data 내에 유지하다 그 요청시 바로 제공
        /// (성능 향상을 위해)
        /// </summary>
        /// <param name="level">알람 Level</param>
        /// <param name="alarm">결과</param>
        public void GetAlarmSetting(int level, out AlarmSetting alarm)
        {
            alarm = new AlarmSetting();
            // level indexes the alarm arrays directly, so an out-of-range level throws.
            alarm.type = this.tagInfo.channelInfo.alarmTypes[level];
            alarm.value = this.tagInfo.channelInfo.alarmValues[level];

            return ;
        }

        /// <summary>
        /// 채널의 데이터 타입 반환(DataType은 plc 쪽 dataType 4바이트를 2개로 쪼개서 저장함, 자세한 내용은 struct AREAINFO 참고)
        /// </summary>
        /// <returns></returns>
        public int GetDataType()
        {
            return this.tagInfo.dataType;
        }

        /// <summary>
        /// 채널의 소수점 자리수 반환
        /// </summary>
        /// <returns></returns>
        public int GetDeciPos()
        {
            return this.tagInfo.channelInfo.decimalPoint;
        }

        /// <summary>
        /// 채널의 Unit 반환
        /// </summary>
        /// <returns></returns>
        public string GetUnit()
        {
            string unit = this.tagInfo.channelInfo.unit;
            // A missing unit is returned as an empty string.
            return unit == null ? "" : unit;
        }

        /// <summary>
        /// 채널 Data별 DataNo의 시작 No을 반환
        /// </summary>
        /// <returns></returns>
        public long GetOriginNo()
        {
            return originNo;
        }

        /// <summary>
        /// 채널 Data별 DataNo의 시작 No 정보 설정
        /// </summary>
        /// <param name="no"></param>
        public void SetOriginNo(long no)
        {
            this.originNo = no;
        }

        /// <summary>
        /// 다음 Data 번호를 얻는다
        /// </summary>
        /// <returns></returns>
        public long GetNextNo()
        {
            // One past the last stored number. It equals originNo on an empty list.
            return originNo + dataList.Count;
        }

        /// <summary>
        /// 채널 Data별 DataNo의 시작 No에 해당 되는 Data 기록 시간 반환
        /// </summary>
        /// <returns></returns>
        public DateTime GetOriginTime()
        {
            return originTime;
        }

        /// <summary>
        /// 채널 Data별 DataNo의 시작 No에 해당 되는 Data 기록 시간 정보 설정
        /// </summary>
        /// <param name="time"></param>
        public void SetOriginTime(DateTime time)
        {
            originTime = time;
        }

        /// <summary>
        /// 채널의 Data 저장 간격 (단위 msecond)
        /// </summary>
        /// <returns></returns>
        public double GetInterval()
        {
            return interval;
        }

        /// <summary>
        /// 채널의 Data 저장 간격 (단위 msecond)
        /// </summary>
        /// <param name="interval"></param>
        public void SetInterval(double interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// 채널에 속한 Data 개수
        /// </summary>
        /// <returns></returns>
        public int GetDataNum()
        {
            return dataList.Count;
        }

        /// <summary>
        /// 주어진 데이터 번호의 데이터를 반환
        /// 결과 (값, 상태, 알람)
        /// </summary>
        /// <param name="no"></param>
        /// <param name="data"></param>
        /// <param name="status"></param>
        /// <param name="alarm"></param>
        public void GetData(long no, out double data, out DataStatus status, out byte alarm)
        {
            data = 0;
            status = DataStatus.Nodata;
            alarm = 0;

            // Outside the stored range this returns 0 with Nodata and no alarm.
            if (dataList.Count > 0)
            {
                long min = originNo;
                long max = originNo + dataList.Count - 1;
                if (no >= min && no <= max)
                {
                    int index = (int)(no - min);
                    data = TransDataByDeciPos(GetValue(index));

                    ushort statusValue = GetStatusValue(index);
                    // A stored status word holds the DataStatus in bits 8 to 11 and the alarm bits
                    // in the low byte. For example, 0x0105 gives status field 1 and alarm 0x05.
                    // Masking with 0xf00 also drops the 0x8000 flag that NeedAppendNoDataMask
                    // adds.
                    status = (DataStatus)(byte)((statusValue & 0xf00) >> 8);
                    alarm = (byte)(statusValue & 0xff);

                    //statusList가 NULL이면
                    if ((statusList == null) && double.IsNaN(data))
                    {
                        // nodata
                        status = DataStatus.Nodata;
                    }
                }
            }
        }

        /// <summary>
        /// 주어진 데이터 번호의 데이터를 반환
        /// 결과 (값, 상태)
        /// </summary>
        /// <param name="no"></param>
        /// <param name="data"></param>
        /// <param name="status"></param>
        public void GetData(long no, out double data, out ushort status)
        {
            data = double.NaN;
            // This overload returns the raw stored word, 0x8000 flag included. Outside the stored
            // range it returns NaN with Nodata in the high byte.
            status = (ushort)((byte)DataStatus.Nodata << 8);

            if (dataList.Count > 0)
            {
                long min = originNo;
                long max = originNo + dataList.Count - 1;
                if (no >= min && no <= max)
                {
                    int index = (int)(no - min);
                    data = TransDataByDeciPos(GetValue(index));

                    status = GetStatusValue(index);
                }
            }
        }

        /// <summary>
        /// 마지막 Data 를 가져옴
        /// </summary>
        /// <param name="data"></param>
        /// <param name="status"></param>
        /// <param name="alarm"></param>
        public void GetData(out double data, out DataStatus status, out byte alarm)
        {
            data = 0;
            status = DataStatus.Nodata;
            alarm = 0;

            if (dataList.Count > 0)
            {
                // Reads the newest entry only. On an empty list the defaults above are returned.
                int index = dataList.Count - 1;
                data = TransDataByDeciPos(GetValue(index));

                status = (DataStatus)GetStatus(index);
                alarm = GetAlarm(index);
            }
        }

        /// <summary>
        /// 주어진 데이터 번호의 알람 반환
        /// </summary>
        /// <param name="no"></param>
        /// <param name="alarm"></param>
        public void GetAlarm(long no, out byte alarm)
        {
            long min = originNo;
            long max = originNo + dataList.Count - 1;
            // Numbers outside the stored range report no alarm.
            if (no >= min && no <= max)
            {
                int index = (int)(no - min);
                alarm = GetAlarm(index);
            }
            else
            {
                alarm = 0;
            }
            return;
        }

        /// <summary>
        /// 주어진 범위의 최대, 최소 데이터 반환
        /// </summary>
        /// <param name="start">시작 번호</param>
        /// <param name="end">끝 번호(포함)</param>
        /// <param name="min">최소 데이터(double.MaxValue 인 경우 모두 Nodata라는 뜻)</param>
        /// <param name="max">최대 데이터(double.MinValue 인 경우 모두 Nodata라는 뜻)</param>
        /// <param name="status">주어진 범위 전부에 적용되는 상태로 Normal, Tooshort 만 표시됨
        /// 여기서는 min 또는 max가 PositiveInfinity, NegitiveInfinity가 아니면 Normal 그렇지 않으면 Tooshort
        /// </param>
        /// <param name="alarm"></param>
        public void GetMinMax(long start, long end, 
            out double min, out double max, out DataStatus status, out byte alarm)
        {
            min = double.MaxValue;
            max = double.MinValue;
            // A min/max status packs two DataStatus values into one byte: the min side in the high
            // nibble, the max side in the low nibble. This start value means Nodata on both sides,
            // and it is kept when the range is empty or before originNo.
            status = (DataStatus)(((byte)DataStatus.Nodata << 4) | (byte)DataStatus.Nodata);
            alarm = 0;

            if (start <= end && end >= originNo)
            {
                // Clamps both ends into the stored range. With an empty list the upper bound is
                // originNo - 1, so end falls below start and the raw scan below reads nothing.
                LimitDataNo(ref start);
                LimitDataNo(ref end);

                int dataIndexMin = (int)(start - originNo);
                int dataIndexMax = (int)(end - originNo);
                //압축된 데이터 index
                int compressedDataIndexMin = dataIndexMin / dataNumToCompress;
                int compressedDataIndexMax = dataIndexMax / dataNumToCompress;

                // A range that lies inside one block, or a channel with no compressed blocks yet,
                // is scanned entry by entry.
                if (compressDataMinList.Count <= 0 || compressDataMaxList.Count <= 0
                    || (compressedDataIndexMax - compressedDataIndexMin) < 1)
                {
                    double minData, maxData;
                    DataStatus minStatus, maxStatus;

                    GetMinMaxData(start, end, out minData, out maxData, out minStatus, out maxStatus, out alarm);

                    if ((minStatus != DataStatus.Nodata) && (maxStatus != DataStatus.Nodata))
                    {
                        min = TransDoubleDataByStatus(minStatus, minData);
                        max = TransDoubleDataByStatus(maxStatus, maxData);
                    }

                    MergeMinMaxStatus(minStatus, maxStatus, ref status);
                }
                else
                {
                    // Head part: when start is not on a block boundary, the rest of its block is
                    // scanned raw and that block is skipped. In the example, 1050 to 1099 are
                    // scanned and the first block used becomes 1.
                    long tempDataNoMin = originNo + dataIndexMin;
                    long tempDataNoMax = originNo + (compressedDataIndexMin + 1) * dataNumToCompress;

                    //압축 시작 전처리
                    //압축된 min, max DataIndex가 데이터 index와 일치하지 않으면
                    if (dataIndexMin % dataNumToCompress != 0)
                    {
                        double preCompressDataMin, preCompressDataMax;
                        DataStatus preCompressMinStatus, preCompressMaxStatus;
                        byte tempAlarm = 0;

                        GetMinMaxData(tempDataNoMin, tempDataNoMax - 1, 
                            out preCompressDataMin, out preCompressDataMax, out preCompressMinStatus, out preCompressMaxStatus, out tempAlarm);

                        if ((preCompressMinStatus != DataStatus.Nodata) && (preCompressMaxStatus != DataStatus.Nodata))
                        {
                            preCompressDataMin = TransDoubleDataByStatus(preCompressMinStatus, preCompressDataMin);
                            preCompressDataMax = TransDoubleDataByStatus(preCompressMaxStatus, preCompressDataMax);

                            MergeMaxMin(ref min, ref max, preCompressDataMin, preCompressDataMax);
                        }

                        DataStatus tempStatus = DataStatus.Normal;
                        MergeMinMaxStatus(preCompressMinStatus, preCompressMaxStatus, ref tempStatus);
                        MergeStatus(ref status, tempStatus);

                        alarm = (byte)(alarm | tempAlarm);

                        compressedDataIndexMin++;
                    }

                    //압축 끝 후처리
                    //압축된 min, max DataIndex가 데이터 index와 일치하지 않으면
                    long tempDataNoMinLast = originNo + compressedDataIndexMax * dataNumToCompress;
                    // Tail part: when end is not the last number of its block, the start of that
                    // block up to end is scanned raw. In the example, 1300 to 1349 are scanned and
                    // the last block used becomes 2, so blocks 1 and 2 cover 1100 to 1299.
                    long tempDataNoMaxLast = originNo + dataIndexMax;

                    if (((dataIndexMax + 1) % dataNumToCompress) != 0)
                    {
                        double afterCompressDataMin, afterCompressDataMax;
                        DataStatus afterCompressMinStatus, afterCompressMaxStatus;
                        byte tempAlarm = 0;

                        GetMinMaxData(tempDataNoMinLast, tempDataNoMaxLast,
                            out afterCompressDataMin, out afterCompressDataMax, out afterCompressMinStatus, out afterCompressMaxStatus, out tempAlarm);

                        if ((afterCompressMinStatus != DataStatus.Nodata) && (afterCompressMaxStatus != DataStatus.Nodata))
                        {
                            afterCompressDataMin = TransDoubleDataByStatus(afterCompressMinStatus, afterCompressDataMin);
                            afterCompressDataMax = TransDoubleDataByStatus(afterCompressMaxStatus, afterCompressDataMax);

                            MergeMaxMin(ref min, ref max, afterCompressDataMin, afterCompressDataMax);
                        }

                        DataStatus tempStatus = DataStatus.Normal;
                        MergeMinMaxStatus(afterCompressMinStatus, afterCompressMaxStatus, ref tempStatus);
                        MergeStatus(ref status, tempStatus);

                        alarm = (byte)(alarm | tempAlarm);

                        compressedDataIndexMax--;
                    }

                    //압출 데이터 계산
                    for (int compressedDataIndex = compressedDataIndexMin; compressedDataIndex <= compressedDataIndexMax; compressedDataIndex++)
                    {
                        // The high byte of a compressed entry is the packed min/max status built
                        // in CompressData, and the low byte is the OR of the block's alarms. Every
                        // index up to the last block must already exist in the lists, or the
                        // indexer throws ArgumentOutOfRangeException.
                        DataStatus compressStatus = (DataStatus)(byte)((compressDataStatusList[compressedDataIndex]) >> 8);
                        byte preStatusIndex = (byte)((byte)compressStatus << 4);
                        DataStatus compressMaxStatus = (DataStatus)((byte)compressStatus & 0x0f);

                        if ((preStatusIndex != (byte)DataStatus.Nodata) && (compressMaxStatus != DataStatus.Nodata))
                        {
                            if (compressDataMinList[compressedDataIndex] < min)
                            {
                                min = compressDataMinList[compressedDataIndex];
                            }

                            if (compressDataMaxList[compressedDataIndex] > max)
                            {
                                max = compressDataMaxList[compressedDataIndex];
                            }
                        }

                        // Statuses are combined even for blocks that had no usable value, so a
                        // Nodata block does not hide infinity or mixed states from other parts.
                        MergeStatus(ref status, compressStatus);

                        byte alarmByte = (byte)((compressDataStatusList[compressedDataIndex]) & 0x00ff);
                        alarm = (byte)(alarm | alarmByte);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// 주어진 범위의 최대, 최소 데이터 반환(Nodata, Tooshort 상태인 데이터는 배제됨)
        /// </summary>
        /// <param name="start">시작 번호</param>
        /// <param name="end">끝 번호(포함)</param>
        /// <param name="min">최소 데이터(double.MaxValue 인 경우 모두 Nodata 또는 Tooshort 라는 뜻)</param>
        /// <param name="max">최대 데이터(double.MinValue 인 경우 모두 Nodata 또는 Tooshort 라는 뜻)</param>
        /// <param name="status">주어진 범위 전부에 적용되는 상태로 Normal, Tooshort 만 표시됨</param>
        /// <param name="alarm"></param>
        public void GetNormalMinMax(long start, long end, 
            out double min, out double max, out DataStatus status, out byte alarm)
        {
            min = double.MaxValue;
            max = double.MinValue;
            status = (DataStatus)(((byte)DataStatus.Nodata << 4) | (byte)DataStatus.Nodata);
            alarm = 0;

            if (start <= end && end >= originNo)
            {
                LimitDataNo(ref start);
                LimitDataNo(ref end);

                DataStatus tmpMinStatus, tmpMaxStatus;
                // Only Normal entries count here. The status becomes Normal on both sides if any
                // exist, and Nodata on both sides otherwise.
                GetNormalMinMaxData(start, end, out min, out max, out tmpMinStatus, out tmpMaxStatus, out alarm);

                MergeMinMaxStatus(tmpMinStatus, tmpMaxStatus, ref status);
            }
            return;
        }

        /// <summary>
        /// 채널 최대값 반환
        /// </summary>
        /// <param name="dataNo"></param>
        /// <returns></returns>
        public double GetMax(out long dataNo)
        {
            dataNo = maxValueDataNo;
            return maxValue;
        }

        /// <summary>
        /// 채널 최소값 반환
        /// </summary>
        /// <param name="dataNo"></param>
        /// <returns></returns>
        public double GetMin(out long dataNo)
        {
            dataNo = minValueDataNo;
            return minValue;
        }

        /// <summary>
        /// 채널 평균 데이터 반환
        /// </summary>
        /// <param name="dataNum">평균계산에 사용된 데이터 수(정상이 아닌 데이터는 평균 계산 제외)</param>
        /// <returns></returns>
        public double GetAverage(out int dataNum)
        {
            return GetAverage(originNo, GetNextNo() - 1, out dataNum);
        }

        /// <summary>
        /// 주어진 범위의 평균 데이터 반환
        /// </summary>
        /// <param name="start">시작 번호</param>
        /// <param name="end">끝 번호(포함)</param>
        /// <param name="dataNum">평균계산에 사용된 데이터 수(정상이 아닌 데이터는 평균 계산 제외)</param>
        /// <returns></returns>
        public double GetAverage(long start, long end, out int dataNum)
        {
            double avgData = 0;
            dataNum = 0;

            if (start <= end && end >= originNo)
            {
                int tmpNum = 0;
                double sum = 0;
                LimitDataNo(ref start);
                LimitDataNo(ref end);

                // Values come from GetRealValue, which is not yet scaled by the decimal point, so
                // the scaling is applied once to the average. Example: raw 1234 and 1236 with
                // decimal point 2 give 12.35.
                int indexMin = (int)(start - originNo);
                int indexMax = (int)(end - originNo);
                // 평균 범위를 체크한다
                for (int index = indexMin; index <= indexMax; index++)
                {
                    double data = GetRealValue(index);
                    if (!Double.IsNaN(data))
                    {
                        sum += data;
                        tmpNum++;
                    }
                }

                // 실패: NaN 처리
                if (tmpNum > 0)
                {
                    // A NaN or infinite sum is returned without decimal scaling. No valid entry,
                    // or an empty range, returns 0 with dataNum 0.
                    if (Double.IsNaN(sum) || Double.IsNegativeInfinity(sum) || Double.IsPositiveInfinity(sum))
                    {
                        avgData = sum / tmpNum;
                    }
                    else
                    {
                        avgData = TransDataByDeciPos(sum / tmpNum);
                    }
                }

                dataNum = tmpNum;
            }

            return avgData;
        }

        /// <summary>
        /// 채널의 Data 리스트 반환
        /// </summary>
        /// <returns></returns>
        public object GetDataList()
        {
            return dataList;
        }

        /// <summary>
        /// 채널의 상태 리스트 반환
        /// </summary>
        /// <returns></returns>
        public List<ushort> GetStatusList()
        {
            return statusList;
        }

        /// <summary>
        /// PLC로부터 받아서 DataBuffer에 저장하는 형식의 Data 크기 반환
        /// (Data상태 정보가 포함된 바이트 수 포함)
        /// </summary>
        /// <returns></returns>
        public int GetScanSize()
        {
            // The low byte of the data type is the value size in bytes. Two bytes are added when
            // status words exist. ParseDataPart and MakeScanData use the same layout.
            int size = tagInfo.dataType & 0xff;
            if (this.DataStatusExist)
            {
                // Data상태 정보(2바이트) 추가
                size += 2;
            }

            return size;
        }

        /// <summary>
        /// 주어진 데이터 번호(no)에 해당 되는 데이터를 버퍼형태로 반환
        /// (Data상태 정보가 포함된 바이트 수 포함)
        /// </summary>
        /// <param name="dataNo">데이터 번호</param>
        /// <returns></returns>
        public byte[] GetScanData(long dataNo)
        {
            double dataValue;
            ushort statusValue;

            GetData(dataNo, out dataValue, out statusValue);

            return MakeScanData(dataValue, statusValue);
        }

        /// <summary>
        /// 주어진 데이터 번호(dataNo)가 속한 버퍼(buffer)로부터 데이터 부분(data)를 읽어서 DataBuffer에 추가
        /// (호출 전에 pos의 값은 유효해야 함, 즉 Data상태 정보(dataStatus)가 포함된 경우 상태 정보 바이트 수 건너 뛴 상태여야 함)
        /// </summary>
        /// <param name="dataNo">데이터 번호</param>
        /// <param name="buffer">하나의 데이터에 대한 버퍼</param>
        /// <param name="pos">DataStatus의 바이트를 건너 뛴 시작 위치(호출 전 추가가 원하는 버퍼의 위치여야 됨, 호출 후 ifData 데이터 부분 바이트 수 만큼 증가됨)</param>
        public void AppendData(long dataNo, byte[] buffer, ref int pos)
        {
            ushort status = 0;

            if (DataStatusExist)
            {
                status = BitConverter.ToUInt16(buffer, pos);
                pos += sizeof(ushort);
            }

            // 중간에 Data가 빠졌다면...
            AppendLackData(dataNo);

            //Data 읽어서 DataBuffer에 추가
            T data = ParseDataPart(buffer, ref pos);

            // AppendLackData has already padded the list, so this entry lands at index dataNo -
            // originNo. A dataNo below GetNextNo() adds no padding, and the entry is still placed
            // at the end.
            dataList.Add(data);

            if (statusList != null)
            {
                // Only words whose status is not Normal or an infinity get the 0x8000 flag.
                // prevStatus below keeps the word without the flag.
                ushort appendStatus = NeedAppendNoDataMask(status) ? (ushort)(status | 0x8000) : status;

                statusList.Add(appendStatus);

                //오래된 값으로 변경되었다면 알람 상태가 채널에 유지되지 않은 상태라면...
                if (alarmHold == false)
                {
                    // alarmHold is set when an alarm bit is on now and was off in the previous
                    // word. Example: prev 0x0101 and new 0x0103 give (0x0002 & 0x0103 & 0xff) =
                    // 0x02, so hold is set. Once set, it is cleared only by AckAlarm or
                    // SetAlarmHold.
                    alarmHold = (((status ^ prevStatus) & status & 0xff) > 0) ? true : false;
                }

                prevStatus = status;
            }

            // Statistics are updated from dataNo to the last entry, so padded Nodata entries are
            // included but do not change min or max.
            UpdateStatistic(dataNo);
        }

        /// <summary>
        /// 주어진 데이터 번호(dataNo)가 속한 버퍼(buffer)로부터 데이터 부분(data)를 읽어서 DataBuffer에 추가
        /// (호출 전에 pos의 값은 유효해야 함, 즉 Data상태 정보(dataStatus)가 포함된 경우 상태 정보 바이트 수 건너 뛴 상태여야 함)
        /// </summary>
        /// <param name="dataNo">데이터 번호</param>
        /// <param name="buffer">하나의 데이터에 대한 버퍼</param>
        /// <param name="pos">DataStatus의 바이트를 건너 뛴 시작 위치(호출 전 추가가 원하는 버퍼의 위치여야 됨,
        /// 호출 후 ifData 데이터 부분 바이트 수 만큼 증가됨)</param>
        public bool UpdateData(long dataNo, byte[] buffer, ref int pos)
        {
            bool bRet = false;
            ushort status = 0;

            if (DataStatusExist)
            {
                // The status bytes are consumed even when dataNo is outside the stored range. In
                // that case pos moves by two only, and the data part stays unread.
                status = BitConverter.ToUInt16(buffer, pos);
                pos += sizeof(ushort);
            }

            int index = (int)(dataNo - originNo);
            if (index >= 0 && index < GetDataNum())
            {
                T data = ParseDataPart(buffer, ref pos);

                // Statistics and compressed blocks are not refreshed here. CompressData(startNo,
                // endNo) rewrites the blocks that cover the changed numbers.
                dataList[index] = data;

                ushort appendStatus = NeedAppendNoDataMask(status) ? (ushort)(status | 0x8000) : status;

                //최초 Data Append시 statusInfo가 Data의 Status가 모르는 상태이므로 다시 한번 Status를 설정
                if (statusList != null)
                {
                    statusList[index] = appendStatus;
                }

                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// 채널 데이터번호의 맨 끝에 주어진 데이터 리스트와 상태리스트를 추가함
        /// 이후 중복되는 것이 있을 수 있으므로 바로 사용하지 말고 RemoveDuplicates를 호출할것
        /// </summary>
        public void AppendData(long dataNo, object dataList, List<ushort> statusList)
        {
            //중간에 Data가 빠졌다면...
            AppendLackData(dataNo);

            // 데이터 리스트인 경우
            this.dataList.AddRange((List<T>)dataList);

            // dataList must be a List<T>, or the cast above throws InvalidCastException. The
            // status list must have one word per data entry to keep the two lists index-aligned.
            // When either status list is null, no status is added.
            if (((statusList != null) && (this.statusList != null)))
            {
                // DataStatus
                for (int j = 0; j < statusList.Count; j++)
                {
                    ushort status = statusList[j];
                    ushort appendStatus = NeedAppendNoDataMask(status) ? (ushort)(status | 0x8000) : status;
                    this.statusList.Add(appendStatus);

                    //이전 알람 상태가 유지 상태가 아니고 오래된 값으로 변경되었다면...
                    if (alarmHold == false)
                    {
                        alarmHold = (((status ^ prevStatus) & status & 0xff) > 0) ? true : false;
                    }

                    prevStatus = status;
                }
            }

            UpdateStatistic(dataNo);
        }

        /// <summary>
        /// 원래 Data가 들어오지 않은 경우 Data없음을 표시할 수 있도록 구성
        /// </summary>
        /// <param name="dataNo"></param>
        public void AppendLackData(long dataNo)
        {
            long next = GetNextNo();
            if (dataNo > next)
            {
                T nilValue = new T();
                ushort nilStatus = (ushort)((byte)DataStatus.Nodata << 8);

                // Gaps shorter than maxDataNum + 100 are filled with default T entries that carry
                // Nodata in the high status byte. Without a status list, the gap is marked only by
                // the default value.
                int lackDataCount = (int)(dataNo - next);
                if (lackDataCount < maxDataNum + dataNumToCompress)
                {
                    while (lackDataCount-- > 0)
                    {
                        dataList.Add(nilValue);
                        if (statusList != null)
                        {
                            statusList.Add(nilStatus);
                        }
                    }
                    return;
                }

                // 만약 비정상 상황으로 인해 너무 많은 Data가 누락되면(예를 들어 1개 추가해야 될 상황에서 수백만개가 추가되어야 된다면) Shortcut 적용
                // 이전에 가장 많이 사용할 최대 Data수 만큼만 앞쪽에 Append 하도록 directive 처리
                // 버퍼에는 최대 수 만큼만 읽어 들이도록 제한하기에 처음에 읽어 들인 버퍼는 이 분기를 거치지 않기 때문
                long newNo = originNo + (dataNo - originNo) / dataNumToCompress * dataNumToCompress - maxDataNum;
                // Larger gaps restart the channel instead of padding millions of entries. The new
                // origin is dataNo rounded down to a 100-step from the old origin, minus
                // maxDataNum. Example: originNo 0, maxDataNum 1000, dataNo 5,000,050 give newNo
                // 4,999,000 and 1050 padded entries.
                DateTime newTime = DataProviderHelper.AddInterval(originTime, this.interval, (int)(newNo - originNo));

                dataList.Clear();
                // The status list is cleared together with the data list so the two stay
                // index-aligned.
                if (statusList != null)
                {
                    statusList.Clear();
                }
                // All compressed blocks refer to the old origin, so they are dropped.
                // compressEndDataNo is reset so the next CompressData starts at the new originNo.
                if (null != compressDataMinList)
                {
                    compressDataMinList.Clear();
                    compressDataMaxList.Clear();
                    compressDataStatusList?.Clear();
                    compressEndDataNo = -1;
                }

                int shortcutCount = (int)(dataNo - newNo);
                for (int i = 0; i < shortcutCount; i++)
                {
                    dataList.Add(nilValue);
                    if (statusList != null)
                    {
                        statusList.Add(nilStatus);
                    }
                }

                Trace.WriteLine(string.Format(
                    "Append lack data through shortcut, pre originNo: {0}, new originNo: {1}, pre originTime: {2}, new originTime: {3}.",
                    originNo, newNo, originTime, newTime));

                // The origin is moved only after the padding, which was counted from dataNo -
                // newNo.
                this.originNo = newNo;
                this.originTime = newTime;
            }
        }

        /// <summary>
        /// Data의 수가 MaxDataNum을 넘지 않도록함
        /// </summary>
        public void LimitDataNum()
        {
            // CalcDataNumToRemove decides how many of the oldest entries go, and they are removed
            // from the front.
            int removeNum = DataReleaseAlgorithm.CalcDataNumToRemove(this.maxDataNum, GetDataNum());
            if (removeNum > 0)
            {
                RemoveData(removeNum);
            }

            // Only whole blocks are dropped from the compressed lists. Example: removing 250
            // entries drops 2 blocks while originNo moves by 250.
            if (removeNum >= dataNumToCompress)
            {

                int compressDataNumToRemove = removeNum / dataNumToCompress;
                if (compressDataNumToRemove > 0)
                {
                    compressDataMaxList.RemoveRange(0, compressDataNumToRemove);
                    compressDataMinList.RemoveRange(0, compressDataNumToRemove);
                    compressDataStatusList.RemoveRange(0, compressDataNumToRemove);
                }
            }
        }

        /// <summary>
        /// 알람 알림 유지 상태 제거
        /// </summary>
        public void AckAlarm()
        {
            alarmHold = false;
        }

        /// <summary>
        /// 알람 알림 유지 상태 반환
        /// </summary>
        /// <returns></returns>
        public bool GetAlarmHold()
        {
            return alarmHold;
        }

        /// <summary>
        /// 알람 알림 유지 상태 설정
        /// </summary>
        /// <param name="hold"></param>
        public void SetAlarmHold(bool hold)
        {
            alarmHold = hold;
        }

        /// <summary>
        /// 채널 데이터 압축 알고리즘
        /// </summary>
        public void CompressData()
        {
            double min = 0;
            double max = 0;
            DataStatus compressStatus = 0;

            byte tmpalarm = 0;
            int tmpMergeStatus = 0;
            long startNo = 0;

            // compressEndDataNo is an absolute data number, so it stays valid when RemoveData
            // moves originNo.
            if (compressEndDataNo < 0)
            {
                startNo = originNo;
            }
            else
            {
                startNo = compressEndDataNo + 1;
            }

            long lastNo = GetNextNo() - 1;
            // Only full blocks of 100 are compressed, and a partial tail waits for later calls.
            // Example: originNo 0 with 250 entries compresses 0 to 99 and 100 to 199, leaves 200
            // to 249, and sets compressEndDataNo to 199.
            for (long dataNo = startNo; dataNo <= lastNo; dataNo += dataNumToCompress)
            {
                long start = dataNo;
                // Blocks always start at startNo, which keeps them aligned to originNo while
                // compressEndDataNo stays on a block end.
                long end = dataNo + dataNumToCompress - 1;
                if (end <= lastNo)
                {
                    double tempMinData;
                    double tempMaxData;

                    DataStatus tempMinStatus;
                    DataStatus tempMaxStatus;

                    GetMinMaxData(start, end, out tempMinData, out tempMaxData, out tempMinStatus, out tempMaxStatus, out tmpalarm);

                    if ((tempMinStatus != DataStatus.Nodata) && (tempMaxStatus != DataStatus.Nodata))
                    {
                        min = TransDoubleDataByStatus(tempMinStatus, tempMinData);
                        max = TransDoubleDataByStatus(tempMaxStatus, tempMaxData);
                    }

                    MergeMinMaxStatus(tempMinStatus, tempMaxStatus, ref compressStatus);
                    // Each compressed entry stores the packed min/max status in the high byte and
                    // the OR of the block's alarms in the low byte.
                    tmpMergeStatus = ((ushort)((byte)compressStatus << 8) | tmpalarm);

                    compressDataMinList.Add((float)min);
                    compressDataMaxList.Add((float)max);
                    compressDataStatusList.Add((ushort)tmpMergeStatus);

                    //즉, 다음 압축은 compressEndDataNo + 1 번짜 데이터 부터 압출을 시작하면 됨
                    compressEndDataNo = end;
                }
            }
        }

        /// <summary>
        /// 지정된 데이터 번호 범위 안의 데이터들을 선택해서 압축
        /// </summary>
        /// <param name="startNo"></param>
        /// <param name="endNo"></param>
        public void CompressData(long startNo, long endNo)
        {
            double min = 0;
            double max = 0;
            DataStatus compressStatus = 0;

            byte tmpalarm = 0;
            int tmpMergeStatus = 0;

            // Both ends are widened to block boundaries relative to originNo. Example: originNo 0,
            // startNo 130, endNo 250 give dataNoMin 100 and dataNoMax 199, which then becomes 299,
            // so blocks 1 and 2 are recomputed.
            long dataNoMin = originNo + (startNo - originNo) / dataNumToCompress * dataNumToCompress;

            long dataNoMax = originNo + (endNo - originNo) / dataNumToCompress * dataNumToCompress - 1;

            if (dataNoMax < endNo)
            {
                // Extends the upper bound to the end of the block that holds endNo.
                dataNoMax += dataNumToCompress;
            }
            for (long dataNo = dataNoMin; dataNo <= dataNoMax; dataNo += dataNumToCompress)
            {
                long start = dataNo;
                long end = dataNo + dataNumToCompress - 1;
                // Block index relative to the current originNo, matching the layout that GetMinMax
                // reads.
                int index = (int)((start - this.originNo) / dataNumToCompress);

                if (end <= dataNoMax)
                {
                    DataStatus tempMinStatus, tempMaxStatus;
                    double tempMinData, tempMaxData;
                    GetMinMaxData(start, end, out tempMinData, out tempMaxData, out tempMinStatus, out tempMaxStatus, out tmpalarm);

                    if ((tempMinStatus != DataStatus.Nodata) && (tempMaxStatus != DataStatus.Nodata))
                    {
                        min = TransDoubleDataByStatus(tempMinStatus, tempMinData);
                        max = TransDoubleDataByStatus(tempMaxStatus, tempMaxData);
                    }

                    MergeMinMaxStatus(tempMinStatus, tempMaxStatus, ref compressStatus);
                    tmpMergeStatus = ((ushort)((byte)compressStatus << 8) | tmpalarm);

                    // Only blocks that CompressData() has already created are overwritten. Blocks
                    // past the end of the lists are skipped, not added.
                    if (index < compressDataMinList.Count && index < compressDataMaxList.Count && index < compressDataStatusList.Count)
                    {
                        compressDataMinList[index] = (float)min;
                        compressDataMaxList[index] = (float)max;
                        compressDataStatusList[index] = (ushort)tmpMergeStatus;
                    }
                }
            }
        }

        /// <summary>
        /// IChannel interface 정의 참조
        /// </summary>
        /// <param name="value"></param>
        /// <param name="status"></param>
        /// <param name="alarm"></param>
        /// <returns></returns>
        public byte[] ConvertToDataBuffer(double value, DataStatus status, byte alarm)
        {
            // Integer casts in MakeScanData cannot hold NaN or infinity, so the value becomes 0.
            // The status byte carries the meaning instead.
            if (Double.IsInfinity(value) || Double.IsNaN(value))
            {
                value = 0;
            }

            ushort statusvalue = CombineStatus(status, alarm);
            return MakeScanData(value, statusvalue);
        }
        #endregion

        /// <summary>
        /// Named by the KnownType attribute on the class, so the serializer finds this closed
        /// generic type.
        /// </summary>
        static Type[] GetTypes()
        {
            return new Type[] { typeof(ChannelData<T>) };
        }

        #region 기본적인 정보 추출
        /// <summary>
        /// 채널의 Data리스트가 존재하지 않을 때 0 반환되므로 주의
        /// Data수도 체크할것
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double GetValue(int index)
        {
            double value = 0;

            if ((index >= 0) && (index < dataList.Count))
            {
                value = Convert.ToDouble(dataList[index]);
            }

            return value;
        }

        /// <summary>
        /// 유효성을 체크한 후의 사용자에게 보여지는 값 반환
        /// Data수도 체크할것
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double GetRealValue(int index)
        {
            double value = 0;
            ushort status = 0;

            if ((index >= 0) && (index < dataList.Count))
            {
                value = Convert.ToDouble(dataList[index]);

                if (statusList != null)
                {
                    // The status byte is passed on with the 0x8000 flag and without the alarm
                    // byte.
                    status = statusList[index];
                }
            }

            return DataHelper.GetRealValue(value, (DataStatus)((byte)(status >> 8)));
        }

        /// <summary>
        /// 채널의 상태리스트가 존재하지 않을 때 0에 해당 되는 상태(Data없음) 반환되므로 주의
        /// Data수도 체크할것
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte GetStatus(int index)
        {
            // Masking with 0xf00 leaves out the 0x8000 flag and the alarm byte.
            return (byte)((GetStatusValue(index) & 0xf00) >> 8);
        }

        /// <summary>
        /// 채널의 상태리스트가 존재하지 않을 때 0에 해당 되는 알람(알람없음) 반환되므로 주의
        /// Data수도 체크할것
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte GetAlarm(int index)
        {
            return (byte)(GetStatusValue(index) & 0xff);
        }

        /// <summary>
        /// 채널의 상태리스트가 존재하지 않을 때 0 반환되므로 주의
        /// Data수도 체크할것
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ushort GetStatusValue(int index)
        {
            ushort status = 0;

            // Returns 0 when there is no status list or the index is out of range. Callers cannot
            // tell that apart from a stored 0 word.
            if ((null != statusList) && ((index >= 0) && (index < statusList.Count)))
            {
                status = statusList[index];
            }

            return status;
        }
        #endregion

        /// <summary>
        /// 특별한 처리는 하지 않고 주어진 구간의 Data중 극값, 상태값을 찾아서 반환
        /// </summary>
        /// <param name="start">시작 번호</param>
        /// <param name="end">끝 번호(포함)</param>
        /// <param name="min">최소값(출력)</param>
        /// <param name="max">최대값(출력)</param>
        /// <param name="minStatus">최소값에 대한 상태(출력)</param>
        /// <param name="maxStatus">최대값에 대한 상태(출력)</param>
        /// <param name="alarmSts">발생한 알람(출력)</param>
        private void GetMinMaxData(long start, long end,
            out double min, out double max, out DataStatus minStatus, out DataStatus maxStatus, out byte alarmSts)
        {
            min = double.MaxValue;
            max = double.MinValue;
            minStatus = DataStatus.Nodata;
            maxStatus = DataStatus.Nodata;
            alarmSts = 0;

            for (long dataNo = start; dataNo <= end; dataNo++)
            {
                double data = 0;
                DataStatus dataStatus = DataStatus.Nodata;
                byte alarm = 0;
                GetData(dataNo, out data, out dataStatus, out alarm);

                // Only Normal and the two infinity states take part, and only they add alarm bits.
                // Infinity entries set the side status but never change the numeric min or max.
                if (dataStatus == DataStatus.Normal || dataStatus == DataStatus.PositiveInfinity || dataStatus == DataStatus.NegitiveInfinity)
                {
                    if (dataStatus == DataStatus.Normal)
                    {
                        min = min < data ? min : data;
                        max = max > data ? max : data;
                    }
                    alarmSts = (byte)(alarmSts | alarm);

                    if (dataStatus == DataStatus.PositiveInfinity)
                    {
                        maxStatus = DataStatus.PositiveInfinity;
                    }
                    else if (dataStatus == DataStatus.NegitiveInfinity)
                    {
                        minStatus = DataStatus.NegitiveInfinity;
                    }
                    else if (dataStatus == DataStatus.Normal)
                    {
                        if (minStatus == DataStatus.Nodata)
                        {
                            minStatus = DataStatus.Normal;
                        }

                        if (maxStatus == DataStatus.Nodata)
                        {
                            maxStatus = DataStatus.Normal;
                        }
                    }
                }
            }

            // If only one side was seen, for example only PositiveInfinity entries, the other side
            // copies its status. The result is Nodata on both sides only when no usable entry
            // exists in the range.
            if (minStatus == DataStatus.Nodata)
            {
                minStatus = maxStatus;
            }

            if (maxStatus == DataStatus.Nodata)
            {
                maxStatus = minStatus;
            }

            return;
        }

        /// <summary>
        /// 특별한 처리는 하지 않고 주어진 구간의 Data중 극값, 상태값을 찾아서 반환(Normal인 값만 찾도록 특화된 함수)
        /// </summary>
        /// <param name="start">시작 번호</param>
        /// <param name="end">끝 번호(포함)</param>
        /// <param name="min">최소값(출력)</param>
        /// <param name="max">최대값(출력)</param>
        /// <param name="minStatus">최소값에 대한 상태(출력)</param>
        /// <param name="maxStatus">최대값에 대한 상태(출력)</param>
        /// <param name="alarmSts">발생한 알람(출력)</param>
        private void GetNormalMinMaxData(long start, long end,
            out double min, out double max, out DataStatus minStatus, out DataStatus maxStatus, out byte alarmSts)
        {
            min = double.MaxValue;
            max = double.MinValue;
            minStatus = DataStatus.Nodata;
            maxStatus = DataStatus.Nodata;
            alarmSts = 0;

            for (long dataNo = start; dataNo <= end; dataNo++)
            {
                double data = 0;
                DataStatus status = DataStatus.Nodata;
                byte alarm = 0;
                GetData(dataNo, out data, out status, out alarm);

                if (status == DataStatus.Normal)
                {
                    min = min < data ? min : data;
                    max = max > data ? max : data;

                    alarmSts = (byte)(alarmSts | alarm);

                    minStatus = DataStatus.Normal;
                    maxStatus = DataStatus.Normal;
                }
            }
            return;
        }

        /// <summary>
        /// 주어진 극값을 DataStatus에 따라 double.MaxValue/double.MinValue로 변환
        /// </summary>
        /// <param name="status"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private double TransDoubleDataByStatus(DataStatus status, double data)
        {
            double temp = data;
            // Infinity statuses become double.MaxValue or double.MinValue, so they win every
            // numeric comparison when merged with other parts.
            if (status == DataStatus.PositiveInfinity)
            {
                temp = Double.MaxValue;
            }
            else if (status == DataStatus.NegitiveInfinity)
            {
                temp = Double.MinValue;
            }

            return temp;
        }

        /// <summary>
        /// 최소, 최대 데이터에 대한 상태를 하나로 합침
        /// 최대값이 상태값에 넣을수가 없으므로(즉, 메모리가 부족하므로) 최대, 최소에 대한 상태값을 넣는 방식으로 사용함
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="status"></param>
        private void MergeMinMaxStatus(DataStatus min, DataStatus max, ref DataStatus status)
        {
            // If either side has data, a Nodata side is read as Normal. Both sides Nodata stays
            // Nodata in both nibbles. Example: min NegitiveInfinity and max Nodata give
            // NegitiveInfinity in the high nibble and Normal in the low one.
            if ((min != DataStatus.Nodata) || (max != DataStatus.Nodata))
            {
                min = (min == DataStatus.Nodata) ? DataStatus.Normal : min;
                max = (max == DataStatus.Nodata) ? DataStatus.Normal : max;
            }
            // The result is a packed byte: the min side in the high nibble, the max side in the
            // low nibble.
            status = (DataStatus)((byte)((byte)min << 4 | (byte)max));
        }

        /// <summary>
        /// 최소값과 최대값을 합침
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="newMin"></param>
        /// <param name="newMax"></param>
        private void MergeMaxMin(ref double min, ref double max, double newMin, double newMax)
        {
            // newMin and newMax are both checked against both bounds, so the order of the two
            // values does not matter.
            if (newMin < min)
            {
                min = newMin;
            }
            if (newMax < min)
            {
                min = newMax;
            }
            if (newMin > max)
            {
                max = newMin;
            }
            if (newMax > max)
            {
                max = newMax;
            }
        }

        /// <summary>
        /// 상태값 합침
        /// </summary>
        /// <param name="sts"></param>
        /// <param name="newSts"></param>
        private void MergeStatus(ref DataStatus sts, DataStatus newSts)
        {
            DataStatus minStatus = (DataStatus)((byte)sts >> 4);
            DataStatus maxStatus = (DataStatus)((byte)sts & 0x0f);

            DataStatus newMinStatus = (DataStatus)((byte)newSts >> 4);
            DataStatus newMaxStatus = (DataStatus)((byte)newSts & 0x0f);

            // Merge rules per side: infinity wins over everything, Nodata yields the other value,
            // two differing non-Normal values give Nonetiquette, and only two Normal values stay
            // Normal.
            if (minStatus == DataStatus.NegitiveInfinity || newMinStatus == DataStatus.NegitiveInfinity)
            {
                minStatus = DataStatus.NegitiveInfinity;
            }
            else if (minStatus == DataStatus.Nodata || newMinStatus == DataStatus.Nodata)
            {
                minStatus = (minStatus == DataStatus.Nodata) ? newMinStatus : minStatus;
            }
            else if (minStatus != DataStatus.Normal || newMinStatus != DataStatus.Normal)
            {
                minStatus = DataStatus.Nonetiquette;
            }
            else
            {
                minStatus = DataStatus.Normal;
            }

            if (maxStatus == DataStatus.PositiveInfinity || newMaxStatus == DataStatus.PositiveInfinity)
            {
                maxStatus = DataStatus.PositiveInfinity;
            }
            else if (maxStatus == DataStatus.Nodata || newMaxStatus == DataStatus.Nodata)
            {
                maxStatus = (maxStatus == DataStatus.Nodata) ? newMaxStatus : maxStatus;
            }
            else if (maxStatus != DataStatus.Normal || newMaxStatus != DataStatus.Normal)
            {
                maxStatus = DataStatus.Nonetiquette;
            }
            else
            {
                maxStatus = DataStatus.Normal;
            }

            // The result is packed again, so a side still Nodata becomes Normal when the other
            // side has data.
            MergeMinMaxStatus(minStatus, maxStatus, ref sts);
        }

        /// <summary>
        /// 읽어올 수 있는 데이터 번호 제한
        /// </summary>
        /// <param name="dataNo"></param>
        private void LimitDataNo(ref long dataNo)
        {
            if (dataNo < originNo)
            {
                // Clamps into the range from originNo to the last stored number.
                dataNo = originNo;
            }
            else if (dataNo > originNo + dataList.Count - 1)
            {
                dataNo = originNo + dataList.Count - 1;
            }
            return;
        }

        /// <summary>
        /// 앞의 num개의 데이터 Remove
        /// </summary>
        /// <param name="num"></param>
        private void RemoveData(int num)
        {
            // Asking for more than the stored count removes everything.
            int removeNum = (num < dataList.Count) ? num : dataList.Count;

            // Data, statusInfo 제거
            dataList.RemoveRange(0, removeNum);
            if (DataStatusExist)
            {
                // statusList is shortened by the same count so indexes stay aligned with dataList.
                statusList.RemoveRange(0, removeNum);
            }

            //capacity가 크게 남아 있으면 용량을 줄임.
            if ((dataList.Capacity > maxDataNum * 2) &&
                (dataList.Capacity > dataList.Count * 2))
            {
                dataList.TrimExcess();
                statusList?.TrimExcess();
            }

            // originNo, originTime 설정
            this.originNo += removeNum;
            // originTime moves by removeNum intervals, so it keeps matching the new originNo.
            this.originTime = DataProviderHelper.AddInterval(originTime, this.interval, removeNum);
        }

        /// <summary>
        /// 10의 배수를 미리 계산해 놓아 고속 연산에 사용되는 변수 배열
        /// 이 배열을 넘는 값에 대해서는 Math.Pow(10,deciPos)를 적용해야 됨
        /// </summary>
        private static int[] deciPosRatios = new int[]{
                                                              1
                                                            , 10
                                                            , 100
                                                            , 1000
                                                            , 10000
                                                            , 100000
                                                            , 1000000
                                                            , 10000000
                                                            , 100000000
                                                            , 1000000000
                                                     };

        /// <summary>
        /// Plc data를 소수점 자리수 만큼 제한
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual double TransDataByDeciPos(double data)
        {
            int dp = GetDeciPos();

            int type = this.tagInfo.dataType;

            // Bit 0x100 is always cleared, and bit 0x1000 is cleared unless all bits of 0x1801 are
            // set, before the type is compared with the BuildinType values.
            if ((type & 0x1801) != 0x1801)
            {
                type &= ~0x1000;
            }
            type &= ~0x100;

            double shiftedData = data;

            // Only integer types are scaled. Example: raw 12345 with decimal point 2 gives 123.45.
            // A decimal point above 9 is past the end of deciPosRatios and throws
            // IndexOutOfRangeException.
            if (type == (int)BuildinType.Short || type == (int)BuildinType.UShort || type == (int)BuildinType.Int || type == (int)BuildinType.UInt)
            {
                if (dp > 0)
                {
                    shiftedData = TransDeciPos(data, dp);
                }
            }

            return shiftedData;
        }

        /// <summary>
        /// (TransDataByDeciPos의 역연산)
        /// Data를 다시 plc data 형식으로 설정
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual double RetransDataByDeciPos(double data)
        {
            int dp = GetDeciPos();

            int type = this.tagInfo.dataType;

            if ((type & 0x1801) != 0x1801)
            {
                type &= ~0x1000;
            }
            type &= ~0x100;

            double shiftedData = data;

            // Inverse of TransDataByDeciPos. Example: 123.45 with decimal point 2 gives 12345,
            // which MakeScanData then rounds to the integer type.
            if (type == (int)BuildinType.Short || type == (int)BuildinType.UShort || type == (int)BuildinType.Int || type == (int)BuildinType.UInt)
            {
                if (dp > 0)
                {
                    shiftedData = RetransDeciPos(data, dp);
                }
            }

            return shiftedData;
        }

        /// <summary>
        /// Buffer에서 Data 부분 해석(예를 들면 plc에서 비트 1개는 8비트(1바이트로 저장됨) 해석시 이를 처리한다)
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        protected virtual T ParseDataPart(byte[] buffer, ref int pos)
        {
            T result;

            int type = GetDataType();

            if ((type & 0x1801) != 0x1801)
            {
                type &= ~0x1000;
            }

            if (type == (int)BuildinType.Bool)     // bit
            {
                result = (T)(object)(buffer[pos] > 0 ? (byte)1 : (byte)0);
            }
            else if (type == (int)BuildinType.Short || type == (int)OpcDaBuildinType.Int16)    // short
            {
                result = (T)(object)BitConverter.ToInt16(buffer, pos);
            }
            else if (type == (int)BuildinType.UShort || type == (int)OpcDaBuildinType.UInt16)    // ushort
            {
                result = (T)(object)BitConverter.ToUInt16(buffer, pos);
            }
            else if (type == (int)BuildinType.Int || type == (int)OpcDaBuildinType.Int32)    // int
            {
                result = (T)(object)BitConverter.ToInt32(buffer, pos);
            }
            else if (type == (int)BuildinType.UInt || type == (int)OpcDaBuildinType.UInt32)    // uint
            {
                result = (T)(object)BitConverter.ToUInt32(buffer, pos);
            }
            else if (type == (int)BuildinType.Float || type == (int)OpcDaBuildinType.Float || type == (int)SiemensBuildinType.Float)    // float
            {
                result = (T)(object)BitConverter.ToSingle(buffer, pos);
            }
            else if (type == (int)BuildinType.Double || type == (int)OpcDaBuildinType.Double)    // double
            {
                result = (T)(object)BitConverter.ToDouble(buffer, pos);
            }
            else
            {
                result = new T();
            }

            // The low byte of the data type is the byte size of the value part, and pos always
            // advances by it. For an unknown type, pos still advances and the result is a default
            // T.
            pos += (type & 0xff);

            return result;
        }

        /// <summary>
        /// (데이터 오염) 방지 알고리듬
        /// 이전 데이터가 정상 이상에 대한 데이터인지(status가 Normal이거나 오염 또는 알수없음인 지(No Data출력임))
        ///확인 비트는어느 방향으로 진행되는지 확인
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private bool NeedAppendNoDataMask(ushort status)
        {
            // Returns true for every status except Normal and the two infinities, so such words
            // get the 0x8000 flag on append.
            DataStatus s = (DataStatus)((byte)((status & 0xf00) >> 8));

            switch (s)
            {
                case DataStatus.Normal:
                case DataStatus.PositiveInfinity:
                case DataStatus.NegitiveInfinity:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Data 소숫점 지정(자리수 만큼만 적용)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="deciPos"></param>
        /// <returns></returns>
        private static double TransDeciPos(double value, int deciPos)
        {
            // deciPos must be between 0 and 9, the range of deciPosRatios.
            return value / deciPosRatios[deciPos];
        }

        /// <summary>
        /// TransDeciPos에 대한 역연산(PLC로 Write시 사용)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="deciPos"></param>
        /// <returns></returns>
        static internal double RetransDeciPos(double value, int deciPos)
        {
            return value * deciPosRatios[deciPos];
        }

        #region Buffer변환
        /// <summary>
        /// 각 채널의 Data 통계 관리(최대, 최소값)
        /// </summary>
        /// <param name="startDataNo">No.</param>
        private void UpdateStatistic(long startDataNo)
        {
            // minValue and maxValue only grow outward from NaN. They are never reset, so they keep
            // values whose entries RemoveData has since removed.
            for (long dataNo = startDataNo; dataNo < GetNextNo(); dataNo++)
            {
                int i = (int)(dataNo - originNo);

                DataStatus status = DataStatus.Normal;
                if (statusList != null)
                {
                    // The shift keeps the 0x8000 flag in the byte. The flag is set only on words
                    // that are already non-Normal and non-infinity, so the comparisons below give
                    // the same result as long as DataStatus values fit the four bits used for
                    // packing.
                    status = (DataStatus)(byte)(statusList[i] >> 8);
                }

                if (status == DataStatus.Normal)
                {
                    double value = TransDataByDeciPos(GetValue(i));

                    if ((Double.IsNaN(minValue)) || value < minValue)
                    {
                        minValue = value;
                        minValueDataNo = dataNo;
                    }

                    if ((Double.IsNaN(maxValue)) || value > maxValue)
                    {
                        maxValue = value;
                        maxValueDataNo = dataNo;
                    }
                }
                else if (status == DataStatus.PositiveInfinity)
                {
                    // An infinity status always replaces the stored extreme, even if an infinity
                    // was seen before, so the data number points to the latest such entry.
                    maxValue = Double.MaxValue;
                    maxValueDataNo = dataNo;
                }
                else if (status == DataStatus.NegitiveInfinity)
                {
                    minValue = Double.MinValue;
                    minValueDataNo = dataNo;
                }


            }


            return;
        }

        #region GetScanData 호출시 사용
        /// <summary>
        /// Date 변환
        /// 주어지 double 정보를 저장하는 형식이 ichannel의 type에 저장된 형식으로 변형해서 바이트로 저장
        /// </summary>
        /// <param name="dvalue">값</param>
        /// <param name="status">상태</param>
        /// <returns></returns>
        private byte[] MakeScanData(double dvalue, ushort status)
        {
            dvalue = RetransDataByDeciPos(dvalue);

            // The buffer is the status word, in BitConverter byte order, followed by the value
            // part. For a type not matched below, the value bytes stay zero.
            byte[] retBuf = new byte[GetScanSize()];
            int type = tagInfo.dataType;

            if ((type & 0x1801) != 0x1801)
            {
                type &= ~0x1000;
            }

            // Data상태 정보가 유효하다면
            int posStatus = 0;
            if (DataStatusExist)
            {
                // The status word is written first, matching the order AppendData reads it.
                byte[] statusBytes = BitConverter.GetBytes(status);
                int statusSize = sizeof(ushort);
                Array.Copy(statusBytes, 0, retBuf, 0, statusSize);
                posStatus += statusSize;
            }

            ///////////
            // 값에 대한 처리
            if (type == (int)BuildinType.Bool)     // bit
            {
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                retBuf[posStatus] = (byte)Math.Round(dvalue);
            }
            else if (type == (int)BuildinType.Short || type == (int)OpcDaBuildinType.Int16)    // short
            {
                byte[] temp = BitConverter.GetBytes((Int16)Math.Round(dvalue));
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }
            else if (type == (int)BuildinType.UShort || type == (int)OpcDaBuildinType.UInt16)    // ushort
            {
                byte[] temp = BitConverter.GetBytes((UInt16)Math.Round(dvalue));
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }
            else if (type == (int)BuildinType.Int || type == (int)OpcDaBuildinType.Int32)    // int
            {
                byte[] temp = BitConverter.GetBytes((Int32)Math.Round(dvalue));
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }
            else if (type == (int)BuildinType.UInt || type == (int)OpcDaBuildinType.UInt32)    // uint
            {
                byte[] temp = BitConverter.GetBytes((UInt32)Math.Round(dvalue));
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }
            else if (type == (int)BuildinType.Float || type == (int)OpcDaBuildinType.Float || type == (int)SiemensBuildinType.Float)    // float
            {
                byte[] temp = BitConverter.GetBytes((Single)dvalue);
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }
            else if (type == (int)BuildinType.Double || type == (int)OpcDaBuildinType.Double)    // double
            {
                byte[] temp = BitConverter.GetBytes(dvalue);
                Array.Copy(temp, 0, retBuf, posStatus, temp.Length);
            }


            return retBuf;
        }
        #endregion

        /// <summary>
        /// Status와 Alarm을 하나의 ushort 형태로 저장함
        /// (이 함수가 필요해 진 이유는 A/D 변환 범위를 벗어나거나 Infinity 값은 double.NaN으로 DataProvider에서 표현하려 했기 때문)
        /// (즉, 그냥 원래대로 A/D 컨버전 지점에서 다른 데이터들과 두바이트 분류로 표현했다면 필요없는 함수임)
        /// </summary>
        /// <param name="status"></param>
        /// <param name="alarm"></param>
        /// <returns></returns>
        private ushort CombineStatus(DataStatus status, byte alarm)
        {
            // Status goes in the high byte and alarm in the low byte. Example: status field 1 with
            // alarm 0x05 gives 0x0105.
            return (ushort)(((byte)status << 8) + alarm);
        }

        #endregion
    }
}
