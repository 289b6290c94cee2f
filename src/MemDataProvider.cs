using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using MelviRix.Data.Core;


namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 메모리상에 데이터를 보관하는 데이터 프로바이더 클래스.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ChannelData<byte>))]
    [KnownType(typeof(ChannelData<bool>))]
    [KnownType(typeof(ChannelData<Int16>))]
    [KnownType(typeof(ChannelData<UInt16>))]
    [KnownType(typeof(ChannelData<Int32>))]
    [KnownType(typeof(ChannelData<UInt32>))]
    [KnownType(typeof(ChannelData<float>))]
    [KnownType(typeof(ChannelData<double>))]
    public class MemDataProvider : IDataProvider
    {
        //! 채널별 태그 정보 개체 목록
        [DataMember]
        protected List<TagInfo> tags;

        //! 보관 데이터 최대 개수
        [DataMember]
        protected int maxDataNum;

        //! 배리케이드 개체
        private Barricade barricade;

        //! 측정 데이터 scan의 데이터 크기가 일정함을 가정하여 특정 순번의 측정 데이터 scan을 찾는 속도 개선 모드
        [DataMember]
        protected Boolean fastMode;

        //! 채널 객체 리스트
        [DataMember]
        protected List<IChannel> channels;

        //! 데이터 Mark 리스트
        [DataMember]
        protected List<DataMark> marks;

        //! 데이터 Mark 리스트
        public List<DataMark> Marks
        {
            get
            {
                return this.marks;
            }
        }

        //! 데이터 상태 존재 여부
        [DataMember]
        protected Boolean dataStatusExist = true;

        /// <summary>
        /// MemDataProvider 개체 생성자
        /// </summary>
        public MemDataProvider()
        {
            // Only the barricade is created here; channels, tags and marks stay null until set by
            // deserialization.
            this.barricade = new Barricade();
        }

        /// <summary>
        /// MemDataProvider 개체 생성자
        /// </summary>
        /// <param name="tags">채널별 태그 정보 리스트</param>
        /// <param name="maxDataNum">보관 데이터 최대 개수</param>
        public MemDataProvider(List<TagInfo> tags, int maxDataNum = 10000)
            : this(tags, -1, DateTime.MinValue, 0.0, maxDataNum, true, false)
        { }


        /// <summary>
        /// MemDataProvider 개체 생성자
        /// </summary>
        /// <param name="tags">채널별 태그 정보 리스트</param>
        /// <param name="originNo">측정 데이터 순번</param>
        /// <param name="originTime">측정 기준 시간</param>
        /// <param name="interval">측정 간격</param>
        /// <param name="maxDataNum">보관 데이터 최대 개수</param>
        /// <param name="dataStatusExist">데이터 상태 존재 여부</param>
        /// <param name="fastMode">속도 개선 모드 여부</param>
        public MemDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval,
                               int maxDataNum = 10000, Boolean dataStatusExist = true, Boolean fastMode = false)
        {
            // Rounded first, so the channels and the stored maxDataNum use the same value.
            CheckMaxDataNum(ref maxDataNum, fastMode);

            CreateChannels(tags, originNo, originTime, interval, maxDataNum, dataStatusExist, fastMode);

            this.marks = new List<DataMark>();
            this.tags = tags;
            this.maxDataNum = maxDataNum;
            this.dataStatusExist = dataStatusExist;
            this.fastMode = fastMode;
            this.barricade = new Barricade();
        }

        /// <summary>
        /// 데이터 계약으로 복원된 후, 직렬화되지 않는 배리케이드 개체를 생성한다.
        /// </summary>
        /// <param name="context">직렬화 컨텍스트</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer runs no constructors or field initializers. The barricade,
            // which is not a data member, must be created here or it stays null. For the same
            // reason a missing dataStatusExist comes back false, not true.
            this.barricade = new Barricade();
        }

        /// <summary>
        /// 목차 인덱스가 동일한 채널의 객체를 변경한다.
        /// </summary>
        /// <param name="chIndex">채널 목차 인덱스</param>
        /// <param name="ch">채널 객체</param>
        public virtual void SetChannel(Int32 chIndex, IChannel ch)
        {
            // chIndex must be below TagNum, or the list indexer throws. Replacing channel 0 also
            // changes the provider-wide origin, interval and count.
            this.channels[chIndex] = ch;
        }

        /// <summary>
        /// 측정 간격 속성
        /// </summary>
        public double Interval
        {
            get
            {
                double v = 0.0;

                // Interval, DataNum, OriginTime and OriginNo are all read from channel 0 alone.
                // With no channels they fall back to 0.0, 0, MinValue and -1.
                if (this.channels.Count > 0)
                {
                    v = this.channels[0].GetInterval();
                }

                return v;
            }	
        }

        /// <summary>
        /// 태그 개수 속성
        /// </summary>
        public Int32 TagNum
        {
            get
            {
                return this.channels.Count;
            }
        }

        /// <summary>
        /// 채널별 태그 정보 리스트 속성
        /// </summary>
        public List<TagInfo> Tags
        {
            get
            {
                return this.tags;
            }
        }

        /// <summary>
        /// 데이터 개수 속성
        /// </summary>
        public Int32 DataNum
        {
            get
            {
                Int32 v = 0;

                if (this.channels.Count > 0)
                {
                    v = this.channels[0].GetDataNum();
                }

                return v;
            }
        }

        /// <summary>
        /// 측정 시작 시간 속성
        /// </summary>
        public DateTime OriginTime
        {
            get
            {
                DateTime v = DateTime.MinValue;

                if (this.channels.Count > 0)
                {
                    v = this.channels[0].GetOriginTime();
                }

                return v;
            }
        }

        /// <summary>
        /// 측정 시작 번호 속성
        /// </summary>
        public long OriginNo
        {
            get
            {
                long v = -1;

                if (this.channels.Count > 0)
                {
                    v = this.channels[0].GetOriginNo();
                }

                return v;
            }
        }

        /// <summary>
        /// 다음 데이터 순번 속성
        /// </summary>
        public long NextNo
        {
            get
            {
                // For example OriginNo 100 and DataNum 50 give 150, one past the last stored
                // number.
                return this.OriginNo + this.DataNum;
            }
        }

        /// <summary>
        /// 사용 가능한 측정 데이터 범위을 반환한다.
        /// </summary>
        /// <param name="start">시작 순번</param>
        /// <param name="end">종료 순번</param>
        public void GetDataRange(out long start, out long end)
        {
            // OriginNo is -1 when there are no channels or no origin is set, so the fast path
            // always has a channel 0 to start from.
            if (this.OriginNo >= 0)
            {
                if (this.fastMode == false)
                {
                    start = this.OriginNo;
                    end = this.NextNo - 1;
                }
                else
                {
                    start = this.channels[0].GetOriginNo();
                    end = this.channels[0].GetNextNo() - 1;
                    // In fast mode channels can hold different ranges, so the usable range is
                    // their overlap: the latest origin and the earliest last number. For example
                    // ranges 100..199 and 120..210 give 120..199.
                    for (Int32 i = 1; i < this.channels.Count; i++)
                    {
                        start = Math.Max(start, this.channels[i].GetOriginNo());
                        end = Math.Min(end, this.channels[i].GetNextNo() - 1);
                    }

                }
            }
            else
            {
                start = -1;
                end = -1;
            }
        }

        /// <summary>
        /// 지정된 데이터 순번(dataNo)에 해당하는 측정 시간을 반환한다.
        /// </summary>
        /// <param name="dataNo">데이터 순번</param>
        /// <param name="time">측정 시간</param>
        /// <returns>데이터 순번이 유효한지 여부</returns>
        public Boolean GetTime(long dataNo, out DateTime time)
        {
            Boolean b = false;
            long start, end;

            this.GetDataRange(out start, out end);

            time = DateTime.MinValue;

            if (dataNo >= start && dataNo <= end)
            {
                // The offset is cast to Int32. OriginNo 100 and dataNo 103 add three intervals to
                // OriginTime.
                time = DataProviderHelper.AddInterval(this.OriginTime, this.Interval, (Int32)(dataNo - this.OriginNo));
                b = true;
            }

            return b;
        }

        /// <summary>
        /// 지정된 측정 시간(time)에 해당하는 데이터 순번을 반환한다.
        /// </summary>
        /// <param name="time">측정 시간</param>
        /// <returns>데이터 순번</returns>
        public long GetDataNo(DateTime time)
        {
            long no = -1;

            if (this.DataNum > 0 && this.Interval > 0.0)
            {
                // Rounds to the nearest scan: interval 0.5 and 1.26 seconds after the origin give
                // 2.52, so OriginNo + 3. An empty store, a zero interval or a result outside the
                // usable range gives -1.
                no = this.OriginNo + (long)Math.Round(((time - this.OriginTime).TotalSeconds / this.Interval));

                long start, end;

                this.GetDataRange(out start, out end);

                if (no < start || no > end)
                {
                    no = -1;
                }
            }

            return no;
        }

        /// <summary>
        /// 채널 객체를 반환한다.
        /// </summary>
        /// <param name="index">채널 인덱스</param>
        /// <returns>채널 객체</returns>
        public IChannel GetChannel(Int32 index)
        {
            IChannel ch = null;
            

            // Only the upper bound is checked here. An index at or past TagNum gives null, while a
            // negative index reaches the list indexer, which throws ArgumentOutOfRangeException.
            if (index < this.TagNum)
            {
                ch = this.channels[index];
            }

            return ch;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터 scan을 구성하는 데이터의 전체 크기를 반환한다.
        /// </summary>
        /// <returns>일정 시점의 측정 데이터 scan을 구성하는 데이터의 전체 크기</returns>
        public Int32 GetScanSize()
        {
            Int32 size = 0;

            foreach (IChannel ch in this.channels)
            {
                size += ch.GetScanSize();
            }

            return size;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터 scan을 구성하는 바이트 배열 데이터를 반환한다.
        /// </summary>
        /// <param name="dataNo">시점</param>
        /// <returns>일정 시점의 측정 데이터 scan을 구성하는 바이트 배열 데이터</returns>
        public virtual byte[] GetScanData(long dataNo)
        {
            // Channels are laid out back to back in list order. The scan size is the sum of the
            // channel scan sizes, and channel 0's bytes come first.
            byte[] scanData = new byte[this.GetScanSize()];

            Int32 index = 0;

            foreach (IChannel ch in this.channels)
            {
                byte[] data = ch.GetScanData(dataNo);
                Array.Copy(data, 0, scanData, index, data.Length);
                index += data.Length;
            }

            return scanData;

        }

        /// <summary>
        /// 측정 데이터 scan을 구성하는 바이트 배열 데이터를 추가한다.
        /// </summary>
        /// <param name="dataNo">시점</param>
        /// <param name="dataBuffer">데이터 scan을 구성하는 바이트 배열</param>
        /// <returns>데이터 scan의 추가 갯수</returns>
        public virtual long AppendData(long dataNo, byte[] dataBuffer)
        {
            if (dataNo > this.NextNo)
            {
                this.AppendLackData(dataNo);
            }

            long dataNum = 0;

            // Read after the gap fill above, so gap scans already count against the capacity.
            long dataLeft = this.GetAvailableCapacity();

            // Each channel moves i past its own part of the scan, so one pass of the inner loop
            // consumes exactly one scan. The loop stops when the buffer is used up or the capacity
            // runs out.
            for (int i = 0, dataBufferLength = dataBuffer.Length; i < dataBufferLength; dataNo++, dataNum++)
            {
                // Post-decrement: a capacity of 2 lets exactly two scans in.
                if (dataLeft-- <= 0)
                {
                    break;
                }

                foreach (IChannel ch in this.channels)
                {
                    ch.AppendData(dataNo, dataBuffer, ref i);
                }
            }

            // Compression and trimming run once per batch, not once per scan.
            foreach (IChannel ch in this.channels)
            {
                ch.CompressData();
                ch.LimitDataNum();
            }

            // Counts only scans taken from the buffer; gap scans added by AppendLackData are not
            // included.
            return dataNum;

        }

        /// <summary>
        /// 측정 데이터 scan 하나를 바이트 배열의 지정된 위치에서 읽어 추가한다.
        /// </summary>
        /// <param name="dataNo">시점</param>
        /// <param name="dataBuffer">데이터 scan을 구성하는 바이트 배열</param>
        /// <param name="pos">dataBuffer의 시작 위치</param>
        /// <returns>데이터 scan의 추가 갯수</returns>
        public virtual long AppendData(long dataNo, byte[] dataBuffer, ref Int32 pos)
        {
            if (dataNo > this.NextNo)
            {
                this.AppendLackData(dataNo);
            }

            long dataNum = 0;
            long dataLeft = this.GetAvailableCapacity();

            // With no capacity, pos is left unmoved and 0 is returned, so the caller must not
            // assume the scan was consumed.
            if (dataLeft > 0)
            {
                foreach (IChannel ch in this.channels)
                {
                    ch.AppendData(dataNo, dataBuffer, ref pos);
                }

                foreach (IChannel ch in this.channels)
                {
                    ch.CompressData();
                    ch.LimitDataNum();
                }

                dataNum = 1;
            }

            return dataNum;

        }

        /// <summary>
        /// 측정 데이터가 없는 구간에 대해서 표준 데이터를 기록하여 데이터 경계를 보정한다.
        /// </summary>
        /// <param name="dataNo">데이터 순번</param>
        /// <returns>데이터 scan의 추가 갯수</returns>
        public virtual long AppendLackData(long dataNo)
        {
            long dataNum = 0;

            if (dataNo > this.NextNo)
            {
                long diff = dataNo - this.NextNo;
                long dataLeft = this.GetAvailableCapacity();

                // The gap fill is capped by the capacity. For example NextNo 100, dataNo 110 and
                // capacity 4 fill numbers 100..103 and return 4.
                dataNum = Math.Min(diff, dataLeft);

                if (dataNum < diff)
                {
                    dataNo = this.NextNo + dataNum;
                }
            }

            if (dataNum > 0)
            {
                foreach (IChannel ch in this.channels)
                {
                    // Each channel fills its own gap up to this number.
                    ch.AppendLackData(dataNo);
                }

                foreach (IChannel ch in this.channels)
                {
                    ch.CompressData();
                    ch.LimitDataNum();
                }
            }

            return dataNum;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터 scan을 덮어쓰기한다
        /// </summary>
        /// <param name="dataNo">시점</param>
        /// <param name="dataBuffer">데이터 scan을 구성하는 바이트 배열</param>
        /// <returns>덮어쓰기 여부</returns>
        public virtual Boolean UpdataData(long dataNo, byte[] dataBuffer)
        {
            Boolean b = true;

            Int32 index = 0;
            Int32 size = dataBuffer.Length;

            long no = dataNo;

            // Once a channel refuses an update, the rest of that scan and all later scans are left
            // as they were. Updates already made to earlier scans and channels stay.
            while (index < size & b)
            {
                foreach (IChannel ch in this.channels)
                {
                    if (b == true)
                    {
                        b = ch.UpdateData(dataNo, dataBuffer, ref index);
                    }
                }

                dataNo++;
            }

            // Last scan number reached, so only the touched range is recompressed. The scan count
            // is unchanged, so no trimming is needed.
            long endNo = dataNo - 1;

            foreach (IChannel ch in this.channels)
            {
                ch.CompressData(no, endNo);
            }

            return b;
        }

        /// <summary>
        /// 측정 데이터 식별 순번이 동기화 된 상태로 측정 데이터를 추가한다.
        /// </summary>
        /// <param name="provider">추가할 측정 데이터를 가진 데이터 프로바이더</param>
        public virtual void AppendData(IDataProvider provider)
        {
            // OriginNo below zero means no origin is set yet; the two-argument constructor passes
            // -1. In that case the origin, time and interval are taken from the source first.
            if (this.OriginNo < 0)  //  초기화 되어있지 않으면
            {
                this.ConstructProvider(provider.OriginNo, provider.OriginTime, provider.Interval);
            }

            // Copying happens only when scan sizes match. Otherwise nothing is appended, but the
            // channels are still compressed and trimmed below.
            if (provider.GetScanSize() == this.GetScanSize())   //  측정 데이터의 확장이 채널별로 가능한 경우
            {
                if (provider is TransferDataProvider == false)  //  TransferDataProvider가 아닌 경우
                {
                    // Bounded by both tag counts, so extra channels on either side are skipped.
                    for (Int32 i = 0; i < provider.TagNum & i < this.TagNum; i++)
                    {
                        IChannel fromCh = provider.GetChannel(i);
                        IChannel toCh = this.GetChannel(i);

                        Object data = fromCh.GetDataList();
                        List<UInt16> status = fromCh.GetStatusList();

                        // Each target channel appends the source's whole list at its own next
                        // number, so channels are extended one by one rather than scan by scan.
                        long no = toCh.GetNextNo();
                        toCh.AppendData(no, data, status);
                    }
                }
                else    //  TransferDataProvider인 경우
                {
                    // A TransferDataProvider is copied scan by scan, from this provider's next
                    // number up to the source's next number.
                    for (long no = this.NextNo; no < provider.NextNo; no++)
                    {
                        byte[] scan = provider.GetScanData(no);

                        this.AppendData(no, scan);
                    }
                }
            }

            for (Int32 i = 0; i < provider.TagNum & i < this.TagNum; i++)
            {
                IChannel ch = this.GetChannel(i);

                ch.CompressData();
                ch.LimitDataNum();
            }


        }

        /// <summary>
        /// 대응되는 채널 인덱스에 바이트 데이터를 직접 추가한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="dataNo">데이터 식별 번호</param>
        /// <param name="dataBytes">추가 대상 데이터</param>
        public virtual void AppendData(Int32 channelIndex, long dataNo, byte[] dataBytes)
        {
            // Only fast mode is supported here; any other mode throws NotImplementedException.
            if (this.fastMode)
            {
                // Relies on the FastChannelData that CreateChannels makes for every tag in fast
                // mode.
                FastChannelData ch = this.GetChannel(channelIndex) as FastChannelData;

                List<Int16> dataList = new List<short>();

                // Two bytes per value, in BitConverter's machine byte order. Six bytes give 3
                // values, and an odd trailing byte is ignored.
                for (Int32 i = 0; i < dataBytes.Length / 2; i++)
                {
                    Int16 v = BitConverter.ToInt16(dataBytes, i * 2);

                    dataList.Add(v);
                }

                ch.AppendData(dataNo, dataList, null);
                ch.CompressData();
                ch.LimitDataNum();
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// 데이터 배리케이드를 추가한다
        /// </summary>
        /// <returns>데이터 배리케이드 ID</returns>
        public long CreateBarricade()
        {
            return this.barricade.AddBarricade();
        }

        /// <summary>
        /// 데이터 배리케이드 ID에 해당하는 데이터 시점을 갱신한다
        /// </summary>
        /// <param name="id">데이터 배리케이드 ID</param>
        /// <param name="dataNo">데이터 순번</param>
        public void UpdateBarricade(long id, long dataNo)
        {
            this.barricade.UpdateBarricade(id, dataNo);
        }


        /// <summary>
        /// 데이터 배리케이드 ID에 해당하는 배리케이드를 제거한다
        /// </summary>
        /// <param name="id">데이터 배리케이드 ID</param>
        public void RemoveBarricade(long id)
        {
            this.barricade.RemoveBarricade(id);
        }

        /// <summary>
        /// 일정 구간의 측정 데이터를 반환한다. 
        /// </summary>
        /// <param name="startNo">데이터 시작 순번</param>
        /// <param name="endNo">데이터 종료 순번</param>
        /// <param name="provider">데이터 프로바이더</param>
        public void GetData(long startNo, long endNo, out IDataProvider provider)
        {
            this.LimitDataRange(ref startNo, ref endNo);

            // The sub-range origin time is shifted by whole intervals. OriginNo 100, interval 0.5
            // and startNo 104 give OriginTime plus 2 seconds.
            DateTime originTime = this.OriginTime.AddSeconds((startNo - this.OriginNo) * this.Interval);
            // The copy gets the same tags and settings, and its maximum count goes through
            // CheckMaxDataNum again in the constructor. It starts with its own empty barricade, so
            // its capacity is unlimited.
            MemDataProvider memProvider = new MemDataProvider(this.tags, startNo, originTime, this.Interval, this.maxDataNum, this.dataStatusExist, this.fastMode);

            for(long no = startNo; no <= endNo; no++)
            {
                byte[] scan = this.GetScanData(no);

                memProvider.AppendData(no, scan);
            }

            provider = memProvider;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터를 반환한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="dataNo">데이터 식별 번호</param>
        /// <param name="data">데이터</param>
        /// <param name="status">상태</param>
        /// <param name="alarm">경고</param>
        public void GetData(Int32 channelIndex, long dataNo, out double data, out DataStatus status, out byte alarm)
        {
            this.GetChannel(channelIndex).GetData(dataNo, out data, out status, out alarm);
        }

        /// <summary>
        /// 일정 시점의 측정 데이터를 반환한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="dataNo">데이터 식별 번호</param>
        /// <param name="data">데이터</param>
        /// <param name="status">상태</param>
        public void GetData(Int32 channelIndex, long dataNo, out double data, out UInt16 status)
        {
            this.GetChannel(channelIndex).GetData(dataNo, out data, out status);
        }

        /// <summary>
        /// 채널별 가장 최근의 측정 데이터를 반환한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="data">데이터</param>
        /// <param name="status">상태</param>
        /// <param name="alarm">경고</param>
        public void GetData(Int32 channelIndex, out double data, out DataStatus status, out byte alarm)
        {
            this.GetChannel(channelIndex).GetData(out data, out status, out alarm);
        }

        /// <summary>
        /// 일정 구간의 측정 데이터를 반환한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="startNo">시작 순번</param>
        /// <param name="endNo">종료 순번</param>
        /// <param name="dataBytes">데이터</param>
        public void GetData(Int32 channelIndex, long startNo, long endNo, out byte[] dataBytes)
        {
            dataBytes = null;
            

            // As with the append above, only fast mode is supported here.
            if (this.fastMode)
            {
                FastChannelData ch = this.GetChannel( channelIndex ) as FastChannelData;

                this.LimitDataRange(ref startNo, ref endNo);

                // LimitDataRange does not reorder the ends, so a start after the end leaves the
                // array null.
                if (endNo >= startNo)
                {
                    // Two bytes per value: numbers 10..14 give a 10-byte array.
                    dataBytes = new byte[(endNo - startNo + 1) * 2];

                    List<Int16> dataList = ch.GetDataList(startNo, endNo) as List<Int16>;

                    // The copy takes exactly dataBytes.Length bytes, so the list must hold at
                    // least endNo - startNo + 1 values. If the result is not a List<Int16>, the
                    // array stays zero-filled.
                    if (dataList != null)
                    {
                        Buffer.BlockCopy(dataList.ToArray(), 0, dataBytes, 0, dataBytes.Length);
                    }
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// 경고를 반환한다
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="dataNo">데이터 식별 번호</param>
        /// <param name="alarm">경고</param>
        public void GetAlarm(Int32 channelIndex, long dataNo, out byte alarm)
        {
            this.GetChannel(channelIndex).GetAlarm(dataNo, out alarm);
        }

        /// <summary>
        /// 알람 유지 상태인지 여부를 반환한다
        /// </summary>
        /// <returns>알람 유지 상태인지 여부</returns>
        public Boolean GetAlarmHold()
        {
            Boolean b = false;

            // Stops at the first channel that holds an alarm.
            for (Int32 i = 0; b == false && i < this.TagNum; i++)
            {
                b |= this.GetChannel(i).GetAlarmHold();
            }

            return b;
        }

        /// <summary>
        /// 알람을 확인 처리한다.
        /// </summary>
        public void AckAlarm()
        {
            for (Int32 i = 0; i < this.TagNum; i++)
            {
                this.GetChannel(i).AckAlarm();
            }
        }

        /// <summary>
        /// 일정 구간의 최저/최고 데이터를 반환한다.
        /// </summary>
        /// <param name="channelIndex">대응되는 채널 인덱스</param>
        /// <param name="startNo">시작 순번</param>
        /// <param name="endNo">종료 순번</param>
        /// <param name="min">최저값</param>
        /// <param name="max">최고값</param>
        /// <param name="status">상태</param>
        /// <param name="alarm">경고</param>
        public void GetMinMax(Int32 channelIndex, long startNo, long endNo, out double min, out double max, out DataStatus status, out byte alarm)
        {
            this.GetChannel(channelIndex).GetMinMax(startNo, endNo, out min, out max, out status, out alarm);
        }

        /// <summary>
        /// 채널별 전체 데이터에서 최고값이 있는 데이터 식별 번호와 값을 반환한다.
        /// </summary>
        /// <param name="channelIndex">채널 번호</param>
        /// <param name="dataNo">최고값이 있는 식별 번호</param>
        /// <param name="max">최고값</param>
        public void GetMax(Int32 channelIndex, out long dataNo, out double max)
        {
            IChannel ch = this.GetChannel(channelIndex);

            max = ch.GetMax(out dataNo);
        }


        /// <summary>
        /// 채널별 전체 데이터에서 최저값이 있는 데이터 식별 번호와 값을 반환한다.
        /// </summary>
        /// <param name="channelIndex">채널 번호</param>
        /// <param name="dataNo">최저값이 있는 식별 번호</param>
        /// <param name="min">최저값</param>
        public void GetMin(Int32 channelIndex, out long dataNo, out double min)
        {
            IChannel ch = this.GetChannel(channelIndex);

            min = ch.GetMin(out dataNo);
        }

        /// <summary>
        /// 마크 개수 속성을 반환한다.
        /// </summary>
        public Int32 MarkNum
        {
            get
            {
                Int32 n = 0;

                if (this.marks != null)
                {
                    n = this.marks.Count;
                }

                return n;
            }
        }

        /// <summary>
        /// 마크를 추가한다.
        /// </summary>
        /// <param name="mark">DataMark 객체</param>
        public void AppendMark(DataMark mark)
        {
            if (this.marks != null)
            {
                DataMark m = this.marks.Where(tmp => tmp.MarkNo == mark.MarkNo).FirstOrDefault();

                // A mark with the same MarkNo is replaced in place and keeps its position;
                // otherwise the new one is appended.
                if (m.MarkNo == mark.MarkNo)
                {
                    Int32 index = this.marks.IndexOf(m);

                    this.marks[index] = mark;
                }
                else
                {
                    this.marks.Add(mark);
                }
            }
        }

        /// <summary>
        /// 마크 목차 값에 해당하는 마크 값를 반환한다.
        /// </summary>
        /// <param name="markNo">마크 목차 값</param>
        /// <param name="mark">마크값</param>
        /// <returns>마크 존재 여부</returns>
        public Boolean GetMark(Int32 markNo, out DataMark mark)
        {
            Boolean b = false;

            if (this.marks != null)
            {
                // markNo is a position in the list, not a MarkNo value.
                if (markNo >= 0 && markNo < this.MarkNum)
                {
                    mark = this.marks[markNo];
                    b = true;
                }
                else
                {
                    // A dataNo of -1 tells the caller no mark was found.
                    mark = new DataMark() { dataNo = -1 };
                }
            }
            else
            {
                mark = new DataMark() { dataNo = -1 };
            }

            return b;
        }

        /// <summary>
        /// 일정 구간의 마크를 제거한다
        /// </summary>
        /// <param name="groupMask">그룹으로 지정되는 마크 싱크</param>
        /// <param name="startDataNo">데이터 시작 번호</param>
        /// <param name="endDataNo">데이터 종료 번호</param>
        public void DeleteMarks(long groupMask, long startDataNo, long endDataNo)
        {
            List<DataMark> deletedMarks = new List<DataMark>();

            // Marks are collected first and removed afterwards, because removing from a List<T>
            // inside foreach throws InvalidOperationException. A mark is removed only if its
            // groupMask matches exactly and its dataNo lies in the inclusive range.
            foreach (DataMark m in this.marks)
            {
                if ((m.groupMask == groupMask) && (m.dataNo >= startDataNo && m.dataNo <= endDataNo))
                {
                    deletedMarks.Add(m);
                }
            }

            foreach (DataMark m in deletedMarks)
            {
                this.marks.Remove(m);
            }
        }

        /// <summary>
        /// 채널별 전체 데이터에서 평균값을 반환한다.
        /// </summary>
        /// <param name="channelIndex">대상 채널 번호</param>
        /// <param name="dataNum">데이터 개수</param>
        /// <param name="average">평균값</param>
        public void GetAverage(Int32 channelIndex, out Int32 dataNum, out double average)
        {
            IChannel ch = this.GetChannel(channelIndex);

            average = ch.GetAverage(out dataNum);
        }

        /// <summary>
        /// 채널별 지정된 구간의 데이터에서 평균값을 반환한다.
        /// </summary>
        /// <param name="channelIndex">대상 채널 번호</param>
        /// <param name="startNo">시작 순번</param>
        /// <param name="endNo">종료 순번</param>
        /// <param name="dataNum">데이터 개수</param>
        /// <param name="average">평균값</param>
        public void GetAverage(Int32 channelIndex, long startNo, long endNo, out Int32 dataNum, out double average)
        {
            IChannel ch = this.GetChannel(channelIndex);

            average = ch.GetAverage(startNo, endNo, out dataNum);
        }

        /// <summary>
        /// 가능한 최대 보관 개수가 될 수 있도록 보정한다
        /// </summary>
        /// <param name="dataNum">최대 보관 개수</param>
        /// <param name="fastMode">빠른 인덱싱 모드 여부</param>
        public static void CheckMaxDataNum(ref Int32 dataNum, Boolean fastMode)
        {
            const int CHANNEL_STEP_SIZE = 1000;

            Int32 baseSize = CHANNEL_STEP_SIZE;

            if (fastMode)
            {
                baseSize = 10000;
            }
            else
            {
                baseSize = CHANNEL_STEP_SIZE;
            }

            if (dataNum < baseSize)
            {
                dataNum = baseSize;
            }

            // Rounds up to the next multiple of the step size. Without fast mode 2500 becomes 3000
            // and 500 becomes 1000; in fast mode 10001 becomes 20000. An exact multiple is kept.
            if (dataNum/baseSize * baseSize < dataNum)
            {
                dataNum = (dataNum / baseSize + 1) * baseSize;
            }
        }

        /// <summary>
        /// 채널별 태그 정보 리스트에 따라 채널 객체를 생성한다.
        /// </summary>
        /// <param name="tags">채널별 태그 정보 리스트</param>
        /// <param name="originNo">측정 데이터 순번</param>
        /// <param name="originTime">측정 기준 시간</param>
        /// <param name="interval">측정 간격</param>
        /// <param name="maxDataNum">보관 데이터 최대 개수</param>
        /// <param name="dataStatusExist">데이터 상태 존재 여부</param>
        /// <param name="fastMode">속도 개선 모드 여부</param>
        protected virtual void CreateChannels(List<TagInfo> tags, long originNo, DateTime originTime, double interval, Int32 maxDataNum, 
                                    Boolean dataStatusExist = true, Boolean fastMode = false)
        {
            Int32 originDataType;
            this.channels = new List<IChannel>();

            foreach (TagInfo t in tags)
            {
                IChannel channel = null; 

                if (fastMode)
                {
                    // In fast mode every tag gets a FastChannelData whatever its data type.
                    channel = new FastChannelData(t, originNo, originTime, interval, maxDataNum);
                }
                else
                {
                    originDataType = t.dataType;

                    // Bit 0x1000 is cleared unless all bits of 0x1801 are set, and the remainder
                    // is matched against the type codes. For example 0x1005 becomes 0x0005, while
                    // 0x1801 is kept as is.
                    if ((originDataType & 0x1801) != 0x1801)
                    {
                        originDataType = originDataType & ~0x1000;
                    }

                    if (originDataType == (int)BuildinType.Bool)
                    {
                        channel = new ChannelData<byte>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.Short || originDataType == (int)OpcDaBuildinType.Int16)
                    {
                        channel = new ChannelData<Int16>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.UShort || originDataType == (int)OpcDaBuildinType.UInt16)
                    {
                        channel = new ChannelData<UInt16>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.Int || originDataType == (int)OpcDaBuildinType.Int32)
                    {
                        channel = new ChannelData<Int32>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.UInt || originDataType == (int)OpcDaBuildinType.UInt32)
                    {
                        channel = new ChannelData<UInt32>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.Float || originDataType == (int)OpcDaBuildinType.Float)
                    {
                        channel = new ChannelData<float>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.Float || originDataType == (int)SiemensBuildinType.Float)
                    {
                        channel = new ChannelData<float>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                    else if (originDataType == (int)BuildinType.Double || originDataType == (int)OpcDaBuildinType.Double)
                    {
                        channel = new ChannelData<double>(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
                    }
                }

                // A tag whose type matches no branch gets no channel. Channel indices then stop
                // lining up with tag indices, and TagNum can be smaller than Tags.Count.
                if (channel != null)
                {
                    this.channels.Add(channel);
                }
            }
        }

        /// <summary>
        /// 측정 데이터 식별 순번이 동기화될 수 있도록 측정 데이터를 추가한다.
        /// </summary>
        /// <param name="originNo">동기화 대상 측정 데이터 순번</param>
        /// <param name="originTime">동기화 대상 측정 기준 시간</param>
        /// <param name="interval">동기화 대상 측정 간격</param>
        protected virtual void ConstructProvider(long originNo, DateTime originTime, double interval)
        {
            foreach (IChannel ch in this.channels)
            {
                ch.SetOriginNo(originNo);
                ch.SetOriginTime(originTime);
                ch.SetInterval(interval);
            }
        }

        /// <summary>
        /// 데이터를 추가할 수 있는 여력을 계산한다.
        /// </summary>
        /// <returns>추가 가능한 데이터 개수</returns>
        protected Int32 GetAvailableCapacity()
        {
            Int32 dataLeft = Int32.MaxValue;

            // A negative barricade number is treated as no barricade, which gives unlimited
            // capacity.
            long dataNo = this.barricade.GetBarricadeDataNo();

            if (dataNo >= 0)
            {
                // The last argument is the barricade's offset from the oldest stored scan.
                dataLeft = DataReleaseAlgorithm.CalcAvailableCapacity(this.maxDataNum, this.DataNum, (Int32)(dataNo - this.OriginNo));
            }

            return dataLeft;
        }

        /// <summary>
        /// 주어진 순번을 실제 저장된 데이터 순번 범위 내로 보정한다.
        /// </summary>
        /// <param name="startNo">데이터 시작 순번</param>
        /// <param name="endNo">데이터 종료 순번</param>
        private void LimitDataRange(ref long startNo, ref long endNo)
        {
            // Both ends are clamped into OriginNo..NextNo-1 separately. With OriginNo 100 and
            // NextNo 150, the range 90..200 becomes 100..149.
            if (startNo < this.OriginNo)
            {
                startNo = this.OriginNo;
            }

            if (startNo > this.NextNo - 1)
            {
                startNo = this.NextNo - 1;
            }

            if (endNo < this.OriginNo)
            {
                endNo = this.OriginNo;
            }

            if (endNo > this.NextNo - 1)
            {
                endNo = this.NextNo - 1;
            }
        }

        


    }

    /// <summary>
    /// 순간 값들을 기록한 메모리 버퍼
    /// </summary>
    internal class ScanDataBuffer
    {
        //  보관 가능한 측정 데이터의 수
        private Int32 maxDataNum;

        //  각 스캔에 대한 데이터 목록
        private List<byte[]> scanDataList;

        //  측정이 시작된 시점의 시간 인덱스
        private long originNo;

        //  측정이 시작된 시점의 시간
        private DateTime originTime;

        //  측정 간격
        private double interval;

        //  일정 시점의 측정 데이터 scan의 데이터 크기
        private readonly Int32 scanSize;

        //  유실된 데이터의 경우에 대한 상수
        private readonly byte[] lackScanData;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="originNo">측정이 시작된 시점의 시간 인덱스</param>
        /// <param name="originTime">측정이 시작된 시점의 시간</param>
        /// <param name="interval">측정 간격</param>
        /// <param name="maxDataNum">보관 가능한 측정 데이터의 수</param>
        /// <param name="scanSize">일정 시점의 측정 데이터 scan의 데이터 크기</param>
        /// <param name="lackScanData">유실된 데이터의 경우에 사용할 scan 데이터</param>
        public ScanDataBuffer(long originNo, DateTime originTime, double interval, Int32 maxDataNum, Int32 scanSize, byte[] lackScanData)
        {
            this.originNo = originNo;
            this.originTime = originTime;
            this.interval = interval;
            this.maxDataNum = maxDataNum;
            this.scanDataList = new List<byte[]>();
            this.scanSize = scanSize;
            this.lackScanData = lackScanData;

            // Gap entries reuse lackScanData, so it must be exactly one scan long.
            if (scanSize != lackScanData.Length)
            {
                throw new Exception("scanSize must equal lackScanData's size.");
            }
        }

        /// <summary>
        /// 데이터 순번을 반환한다.
        /// </summary>
        /// <returns>데이터 순번</returns>
        public long GetOriginNo()
        {
            return this.originNo;
        }

        /// <summary>
        /// 데이터 순번을 지정한다.
        /// </summary>
        /// <param name="no">데이터 순번</param>
        public void SetOriginNo(long no)
        {
            this.originNo = no;
        }

        /// <summary>
        ///  최종 데이터 순번에 1을 더한 수를 반환한다.
        /// </summary>
        /// <returns>다음 데이터 순번</returns>
        public long GetNextNo()
        {
            return this.originNo + this.scanDataList.Count;
        }

        /// <summary>
        /// 측정 시작 시간을 반환한다
        /// </summary>
        /// <returns>측정 시작 시간</returns>
        public DateTime GetOriginTime()
        {
            return this.originTime;
        }

        /// <summary>
        /// 측정 시작 시간을 지정한다.
        /// </summary>
        /// <param name="time">측정 시작 시간</param>
        public void SetOriginTime(DateTime time)
        {
            this.originTime = time;
        }

        /// <summary>
        /// 측정 간격을 반환한다
        /// </summary>
        /// <returns>측정 간격</returns>
        public double GetInterval()
        {
            return this.interval;
        }

        /// <summary>
        /// 측정 간격을 지정한다
        /// </summary>
        /// <param name="interval">측정 간격</param>
        public void SetInterval(double interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// 측정 데이터 수를 반환한다
        /// </summary>
        /// <returns>측정 데이터 수</returns>
        public Int32 GetDataNum()
        {
            return this.scanDataList.Count;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터 scan을 구성하는 데이터의 전체 크기를 반환한다.
        /// </summary>
        /// <returns>일정 시점의 측정 데이터 scan을 구성하는 데이터의 전체 크기</returns>
        public Int32 GetScanSize()
        {
            return this.scanSize;
        }

        /// <summary>
        /// 일정 시점의 측정 데이터 scan을 구성하는 바이트 배열 데이터를 반환한다.
        /// </summary>
        /// <returns>일정 시점의 측정 데이터 scan을 구성하는 바이트 배열 데이터</returns>
        public byte[] GetScanData(long no)
        {
            byte[] scan = null;

            if (this.scanDataList.Count > 0)
            {
                long start = this.originNo;
                long end = this.originNo + this.scanDataList.Count - 1;

                if (no >= start && no <= end)
                {
                    Int32 index = (Int32)(no - start);

                    scan = new byte[this.scanSize];
                    // A copy is returned, so callers cannot alter stored scans.
                    Array.Copy(this.scanDataList[index], scan, this.scanSize);
                }
            }

            // Numbers outside the stored range get a copy of lackScanData, so the result is never
            // null.
            if (scan == null)
            {
                scan = new byte[this.scanSize];
                Array.Copy(this.lackScanData, scan, this.scanSize);
            }

            return scan;
        }

        /// <summary>
        /// 일정량의 과거 데이터가 덮여 씌워지도록 데이터 개수를 제한한다.
        /// </summary>
        public void LimitDataNum()
        {
            Int32 dataNumToRemove = DataReleaseAlgorithm.CalcDataNumToRemove(this.maxDataNum, this.GetDataNum());

            if (dataNumToRemove > 0)
            {
                // Trimming drops the oldest scans and moves originNo and originTime forward with
                // them.
                this.RemoveData(dataNumToRemove);


            }
        }


        /// <summary>
        /// 일정량의 과거 데이터가 덮여 씌워지도록 데이터를 제거한다.
        /// </summary>
        /// <param name="num">제거할 데이터의 수</param>
        private void RemoveData(Int32 num)
        {
            // At most the stored count is removed.
            Int32 removeNum = (num < this.scanDataList.Count) ? num : this.scanDataList.Count;

            this.scanDataList.RemoveRange(0, removeNum);
            this.originNo = this.originNo + removeNum;
            // The origin moves forward in whole milliseconds, truncated. Interval 0.5 and 3
            // removed scans give 1500 ms.
            this.originTime = this.originTime + new TimeSpan(0, 0, 0, 0, (Int32)(this.interval * 1000 * removeNum));
        }

        /// <summary>
        /// 데이터를 추가한다.
        /// </summary>
        /// <param name="dataNo">데이터 순번</param>
        /// <param name="buffer">데이터 scan을 구성하는 바이트 배열</param>
        /// <param name="startIndex">buffer의 시작 위치</param>
        public void AppendData(long dataNo, byte[] buffer, Int32 startIndex)
        {
            // Gaps are filled first so that the new scan lands at dataNo when dataNo is past the
            // end. The scan itself always goes at the end; dataNo only drives the gap fill. The
            // size check comes after, so gap entries stay even when it throws.
            this.AppendLackData(dataNo);

            if (buffer.Length - startIndex < scanSize)
            {
                throw new Exception("Input buffer size is smaller than required scan size.");
            }

            byte[] scanData = new byte[this.scanSize];
            Array.Copy(buffer, startIndex, scanData, 0, this.scanSize);

            this.scanDataList.Add(scanData);
        }

        /// <summary>
        /// 데이터를 덮어 씌운다.
        /// </summary>
        /// <param name="dataNo">데이터 순번</param>
        /// <param name="buffer">데이터 scan을 구성하는 바이트 배열</param>
        /// <param name="startIndex">buffer의 시작 위치</param>
        /// <returns>덮어쓰기 여부</returns>
        public Boolean UpdateData(long dataNo, byte[] buffer, Int32 startIndex)
        {
            Boolean b = false;
            // A number outside the stored range returns false without throwing. The buffer size is
            // checked only for a stored number.
            Int32 index = (Int32)(dataNo - this.originNo);

            if (index >= 0 && index < this.GetDataNum())
            {
                if (buffer.Length - startIndex < scanSize)
                {
                    throw new Exception("Input buffer size is smaller than required scan size.");
                }

                byte[] scanData = new byte[this.scanSize];
                Array.Copy(buffer, startIndex, scanData, 0, this.scanSize);

                this.scanDataList[index] = scanData;

                b = true;
            }

            return b;
        }

        /// <summary>
        /// 데이터 순번이 맞도록 데이터를 추가한다.
        /// </summary>
        /// <param name="dataNo">데이터 순번</param>
        public void AppendLackData(long dataNo)
        {
            long lastDataNo = this.GetNextNo();

            if (dataNo > lastDataNo)
            {
                // The gap is cast to Int32; a gap of 5 adds 5 entries of the shared array.
                Int32 num = (Int32)(dataNo - lastDataNo);

                while (num-- > 0)
                {
                    // Every gap entry is this same shared array instance, so stored scans must
                    // never be written in place. UpdateData replaces whole arrays and GetScanData
                    // hands out copies for that reason.
                    this.scanDataList.Add(lackScanData);
                }
            }
        }
    }
}
