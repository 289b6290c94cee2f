/*
 * Keeps a run of fixed-size scan records, one per data number, where each scan packs the encoded
 * values of every channel built from the tag list, and lets callers append, overwrite, copy and
 * read scans by number or by time. The constructor builds the channels first, sums their scan
 * sizes and gives a ScanDataBuffer a prefilled lack-data scan; that buffer then holds the origin
 * number, origin time, interval and all stored scans. Before appending, the provider fills any gap
 * between NextNo and the requested number with lack scans, limited by a capacity that is
 * int.MaxValue unless a barricade is set, and trims the buffer afterwards. Per-channel value,
 * alarm, mark and statistics queries all throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// ModBus系用とする。
    /// </summary>
    public class TransferDataProvider : IDataProvider
    {
        /// <summary>
        /// Stored as given and returned by Tags. Tags whose type matches no branch in
        /// CreateChannels get no channel, so this list can be longer than TagNum.
        /// </summary>
        protected List<TagInfo> tags;

        /// <summary>
        /// Passed to the scan buffer and to the capacity calculation, and copied into every
        /// provider that GetData creates.
        /// </summary>
        protected int maxDataNum;

        /// <summary>
        /// Read only through GetAvailableCapacity, where a barricade data number limits how many
        /// more scans may be appended.
        /// </summary>
        private Barricade barricade;


        //========================================================================
        //チャネルデータ。
        //========================================================================
        protected List<IChannel> channels;

        /// <summary>
        /// Holds the origin number, origin time, interval and stored scans; every range property on
        /// this class reads from it.
        /// </summary>
        private ScanDataBuffer scanDataBuffer;

        /// <summary>
        /// Byte length of one scan, which is the sum of the channel scan sizes. It is also the step
        /// used to walk caller buffers in AppendData and UpdataData.
        /// </summary>
        private int scanSize;

        /// <summary>
        /// Passed to each MetadataChannel, and on to the copies made by GetData.
        /// </summary>
        protected bool dataStatusExist = true;


        /// <summary>
        /// Only the barricade is created here; members that read channels, tags or the scan buffer
        /// need those fields set before use.
        /// </summary>
        public TransferDataProvider()
        {
            barricade = new Barricade();
        }
    
        /// <summary>
        /// An origin number of -1 marks the provider as having no origin: GetDataRange then reports
        /// -1..-1, and the first AppendData(IDataProvider) copies the source's origin. An interval
        /// of 0 makes GetDataNo return -1.
        /// </summary>
        public TransferDataProvider(List<TagInfo> tags, int maxDataNum = 10000)
            : this(tags, -1, DateTime.MinValue, 0, maxDataNum)
        {
        }

        public TransferDataProvider(List<TagInfo> tags, 
            long originNo, DateTime originTime, double interval, 
            int maxDataNum = 10000, bool dataStatusExist = true)
        {
            // Must run first, because both scanSize and the lack-data scan are derived from the
            // channels it builds.
            CreateChannels(
                tags, originNo, originTime, interval, maxDataNum, dataStatusExist);

            this.tags = tags;
            this.maxDataNum = maxDataNum;
            this.dataStatusExist = dataStatusExist;
            
            barricade = new Barricade();

            //scan size を求める。
            scanSize = 0;
            // For example, channels reporting 4 and 6 bytes give a 10-byte scan, and the buffer
            // stores every data number as one 10-byte record.
            foreach (IChannel channel in channels)
            {
                scanSize += channel.GetScanSize();
            }

            //抜けデータ用のスキャンデータを用意する。
            var defaultScan = MakeLackDataScan(this.scanSize);

            //scan data buffer を作る。
            this.scanDataBuffer = new ScanDataBuffer(
                originNo, originTime, interval, maxDataNum, scanSize, defaultScan);

        }

        /// <summary>
        /// Used as seconds per data number by GetDataNo and by GetData's AddSeconds.
        /// </summary>
        public double Interval
        {
            get
            {
                return scanDataBuffer.GetInterval();
            }
        }

        public int TagNum
        {
            get
            {
                return channels.Count;
            }
        }

        public List<TagInfo> Tags
        {
            get
            {
                return tags;
            }
        }

        public int DataNum
        {
            get
            {
                return scanDataBuffer.GetDataNum();
            }
        }

        public DateTime OriginTime
        {
            get
            {
                return scanDataBuffer.GetOriginTime();
            }
        }

        public long OriginNo
        {
            get
            {
                return scanDataBuffer.GetOriginNo();
            }
        }

        public long NextNo
        {
            get
            {
                return scanDataBuffer.GetNextNo();
            }
        }

        /// <summary>
        /// The range is inclusive. For example, OriginNo 100 and NextNo 105 give 100..104. A
        /// negative origin means nothing has been anchored yet, so both ends are -1.
        /// </summary>
        public void GetDataRange(out long start, out long end)
        {
            if (OriginNo >= 0)
            {
                start = OriginNo;
                end = NextNo - 1;
            }
            else
            {
                start = -1;
                end = -1;
            }
        }

        /// <summary>
        /// Only numbers inside GetDataRange get a time; others leave MinValue and return false. For
        /// example, origin 100 at T with interval 0.5 maps data number 104 to four steps after T
        /// through DataProviderHelper.AddInterval.
        /// </summary>
        public bool GetTime(long dataNo, out DateTime time)
        {
            bool res = false;
            long start;
            long end;
            GetDataRange(out start, out end);

            time = DateTime.MinValue;
            if (dataNo >= start && dataNo <= end)
            {
                time = DataProviderHelper.AddInterval(
                    OriginTime, Interval, (int)(dataNo - start));
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Converts the time offset into steps and rounds to the nearest whole step. Math.Round
        /// rounds halves to even, so origin 100 with a 2 s interval maps T+5 s (2.5 steps) to 102.
        /// Results outside the stored range become -1.
        /// </summary>
        public long GetDataNo(DateTime time)
        {
            long dataNo = -1;
            if (DataNum > 0 && Interval > 0)
            {
                dataNo = OriginNo + (long)Math.Round(
                    (time - OriginTime).TotalSeconds / Interval);

                long start;
                long end;
                GetDataRange(out start, out end);

                if (dataNo < start || dataNo > end)
                {
                    dataNo = -1;
                }
            }

            return dataNo;
        }

        /// <summary>
        /// Returns null instead of throwing when index is not below TagNum. Indexes count channels,
        /// not tags.
        /// </summary>
        public IChannel GetChannel(int index)
        {
            IChannel channel = null;

            if (index < TagNum)
            {
                channel = channels[index];
            }

            return channel;
        }

        public int GetScanSize()
        {
            return scanSize;
        }

        public byte[] GetScanData(long dataNo)
        {
            return scanDataBuffer.GetScanData(dataNo);
        }

        /// <summary>
        /// The gap fill runs before capacity is read, so lack scans use up capacity first. The loop
        /// then copies one scan per scanSize bytes until the buffer ends or capacity runs out. For
        /// example, scanSize 10, a 30-byte buffer and capacity 2 append the scans at offsets 0 and
        /// 10 and return 2.
        /// </summary>
        public long AppendData(long dataNo, byte[] dataBuffer)
        {
            if (dataNo > NextNo)
            {
                AppendLackData(dataNo);
            }

            long res = 0;
            long availableCapacity = GetAvailableCapacity();
            int pos = 0;
            int bufLen = dataBuffer.Length;
            while (pos < bufLen && availableCapacity > 0)
            {
                pos += scanSize;
                scanDataBuffer.AppendData(dataNo, dataBuffer, pos - scanSize);
                dataNo++;
                res++;
                availableCapacity--;
            }
            // Trimming runs once after the whole batch, not once per scan.
            scanDataBuffer.LimitDataNum();

            return res;
        }

        /// <summary>
        /// Appends one scan starting at pos and advances pos by scanSize only when the scan is
        /// stored, so a caller can loop until this returns 0.
        /// </summary>
        public long AppendData(long dataNo, byte[] dataBuffer, ref int pos)
        {
            if (dataNo > NextNo)
            {
                AppendLackData(dataNo);
            }

            long res = 0;
            if (GetAvailableCapacity() > 0)
            {
                pos += scanSize;
                scanDataBuffer.AppendData(
                    dataNo, dataBuffer, pos - scanSize);
                scanDataBuffer.LimitDataNum();

                res = 1;
            }

            return res;
        }

        /// <summary>
        /// Fills the numbers from NextNo up to just before dataNo with the lack scan, clipped to
        /// the available capacity. For example, NextNo 50, dataNo 55 and capacity 3 give num 5 and
        /// resNum 3, and the end moves to 53, so only 50..52 are filled. It returns 0 when dataNo
        /// is not past NextNo.
        /// </summary>
        public long AppendLackData(long dataNo)
        {
            long resNum = 0;

            if (dataNo > NextNo)
            {
                long num = dataNo - NextNo;
                long capacity = GetAvailableCapacity();

                //追加できるデータ数。
                resNum = Math.Min(num, capacity);

                if (resNum < num)
                {
                    dataNo = NextNo + resNum;
                }
            }

            //空のデータを追加する。
            if (resNum > 0)
            {
                scanDataBuffer.AppendLackData(dataNo);
                scanDataBuffer.LimitDataNum();
            }

            return resNum;
        }

        /// <summary>
        /// Overwrites consecutive existing scans starting at dataNo, one per scanSize bytes. It
        /// stops after the first update the buffer rejects and returns that result. An empty buffer
        /// returns true.
        /// </summary>
        public bool UpdataData(long dataNo, byte[] dataBuffer)
        {
            bool res = true;

            int pos = 0;
            int bufLen = dataBuffer.Length;
            while (pos < bufLen & res)
            {
                pos += scanSize;
                res = scanDataBuffer.UpdateData(dataNo, dataBuffer, pos - scanSize);
                dataNo++;
            }

            return res;
        }

        /// <summary>
        /// A provider with no origin takes the source's origin number, time and interval. Scans are
        /// then copied from this provider's NextNo up to the source's NextNo - 1, and only when
        /// both scan sizes are equal; if they differ, nothing is copied. No capacity check is made
        /// here; only the final LimitDataNum trims.
        /// </summary>
        public void AppendData(IDataProvider provider)
        {
            if (OriginNo < 0)
            {
                //初期化する。
                ConstructProvider(
                    provider.OriginNo, provider.OriginTime, provider.Interval);
            }

            if (provider.GetScanSize() == GetScanSize())
            {
                //スキャンデータのサイズが一致している場合(通常はこのパターン)。
                //dataNoは必ずデータが終了した次の番号。
                for (long dataNo = NextNo; dataNo < provider.NextNo; dataNo++)
                {
                    // Scans are read by number, so the source has to hold every number in the
                    // copied range.
                    byte[] datas = provider.GetScanData(dataNo);
                    this.scanDataBuffer.AppendData(dataNo, datas, 0);
                }
            }
            scanDataBuffer.LimitDataNum();
        }

        /// <summary>
        /// Virtual so that a derived class can accept per-channel bytes; this class only handles
        /// whole scans.
        /// </summary>
        public virtual void AppendData(
            int channelIndex, long dataNo, byte[] dataBytes)
        {
            throw new NotSupportedException();
        }

        //========================================================================
        //バリケード制御。
        //========================================================================

        /// <summary>
        /// バリケードを作る。
        /// </summary>
        /// <returns>バリケードID。</returns>
        public long CreateBarricade()
        {
            // The returned ID is what UpdateBarricade and RemoveBarricade take.
            return barricade.AddBarricade();
        }

        /// <summary>
        /// バリケードを操作する。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dataNo"></param>
        public void UpdateBarricade(long id, long dataNo)
        {
            // Changes the barricade state that GetAvailableCapacity consults before each append.
            barricade.UpdateBarricade(id, dataNo);
        }

        /// <summary>
        /// バリケードを削除する。
        /// </summary>
        /// <param name="id"></param>
        public void RemoveBarricade(long id)
        {
            barricade.RemoveBarricade(id);
        }

        //========================================================================
        //データを取得する。
        //========================================================================

        /// <summary>
        /// 範囲を指定して、データを取得する。
        /// 指定できる最小のnoはoriginNoであることに注意。
        /// </summary>
        /// <param name="startNo">取得開始番号。</param>
        /// <param name="endNo">取得終了番号。</param>
        public void GetData(long startNo, long endNo,
            out IDataProvider provider)
        {
            // The requested numbers are first clamped into the stored range. The copy's origin
            // time is then computed with AddSeconds; for example, origin 100 at T, interval 0.5
            // and startNo 104 give T+2 s.
            LimitDataRange(ref startNo, ref endNo);

            DateTime time = OriginTime.AddSeconds(
                (startNo - OriginNo) * Interval);
                
            // The copy rebuilds its channels from the same tag list, and its scans pass through
            // its own AppendData, one data number at a time.
            var dp = new TransferDataProvider(
                tags, startNo, time, Interval, this.maxDataNum, this.dataStatusExist);

            for (long dataNo = startNo; dataNo <= endNo; dataNo++)
            {
                byte[] datas = GetScanData(dataNo);
                dp.AppendData(dataNo, datas);
            }

            provider = dp;
        }

        /// <summary>
        /// Per-channel reads are not available from this provider; scans can be read only as raw
        /// bytes through GetScanData.
        /// </summary>
        public void GetData(int channelIndex, long dataNo,
          out double data, out DataStatus status, out byte alarm)
        {
            throw new NotSupportedException();
        }

        public void GetData(int channelIndex, long dataNo,
            out double data, out ushort status)
        {
            throw new NotSupportedException();
        }

        public void GetData(int channelIndex,
          out double data, out DataStatus status, out byte alarm)
        {
            throw new NotSupportedException();
        }

        public void GetData(int channelIndex,
           long startNo, long endNo, out byte[] dataBytes)
        { 
           throw new NotSupportedException();
        }

        public void GetAlarm(int channelIndex, long dataNo, out byte alarm)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// アラームHOLD状態かどうか？
        /// </summary>
        /// <returns></returns>
        public bool GetAlarmHold()
        {
           throw new NotSupportedException();
        }

        /// <summary>
        /// アラームAck時に呼び出す。
        /// </summary>
        public void AckAlarm()
        {
            throw new NotSupportedException();
        }
                
        /// <summary>
        /// 範囲を指定して、最大/最小値を取得する。
        /// </summary>
        /// <param name="startNo">取得開始番号。</param>
        /// <param name="endNo">取得終了番号。</param>
        /// <param name="min">最小値。</param>
        /// <param name="max">最大値。</param>
        /// <param name="status">ステータス。</param>
        public void GetMinMax(
            int channelIndex, long startNo, long endNo, 
            out double min, out double max, 
            out DataStatus status, out byte alarm)
        {
            throw new NotSupportedException();
        }

        public void GetMax(int channelIndex,
            out long dataNo, out double max)
        {
            throw new NotSupportedException();
        }

        public void GetMin(int channelIndex,
            out long dataNo, out double min)
        {
            throw new NotSupportedException();
        }

        //========================================================================
        //マークを操作する。
        //========================================================================

       /// <summary>
        /// マーク数を取得する。
        /// </summary>
        public int MarkNum
        {
            get
            {
                // Marks are not kept here; every mark member throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// データにマークを付ける。
        /// </summary>
        /// <param name="mark">データマーク。</param>
        public void AppendMark(DataMark mark)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// データマークを取得する。
        /// </summary>
        /// <param name="markNo">マークNO。</param>
        /// <param name="mark">データマーク。</param>
        public bool GetMark(int markNo, out DataMark mark)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// データマークを削除する。
        /// </summary>
        public void DeleteMarks(long groupMask, long startDataNo, long endDataNo)
        {
            throw new NotSupportedException();
        }

        //========================================================================
        //平均を算出する。
        //========================================================================

        public void GetAverage(int channelIndex, out int dataNum, out double average)
        {
            // Averages are not computed here; both overloads throw.
            throw new NotSupportedException();
        }

        public void GetAverage(int channelIndex, long startNo, long endNo,
            out int dataNum, out double average)
        {
            throw new NotSupportedException();
        }

        //========================================================================
        //補助関数群。
        //========================================================================

        protected void CreateChannels(List<TagInfo> tags,
            long originNo, DateTime originTime, double interval, int maxDataNum,
            bool dataStatusExist = true, bool fastMode = false)
        {
            // Replaces the channel list on each call. Channel order follows tag order, and it sets
            // the byte order of every scan and of the lack scan.
            channels = new List<IChannel>();
            foreach (TagInfo tagInfo in tags)
            {
                IChannel channel = null;
                int type = tagInfo.dataType;
                // The 0x1000 bit is cleared unless all bits of 0x1801 are set. For example, 0x1005
                // masks to 0x1001, not 0x1801, so it becomes 0x0005, while 0x1801 keeps its bit.
                if ((type & 0x1801) != 0x1801)
                {
                    //配列ビットが入っていたら、代配列以外の処理では無視する。
                    type = type & ~0x1000;
                }
                // Types are matched against both the BuildinType and OpcDaBuildinType enums, and
                // Bool is stored in a byte channel.
                if (type == (int)BuildinType.Bool)
                {
                    channel = new MetadataChannel<byte>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.Short
                    || type == (int)OpcDaBuildinType.Int16)
                {
                    channel = new MetadataChannel<short>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.UShort
                    || type == (int)OpcDaBuildinType.UInt16)
                {
                    channel = new MetadataChannel<ushort>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.Int
                    || type == (int)OpcDaBuildinType.Int32)
                {
                    channel = new MetadataChannel<int>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.UInt
                    || type == (int)OpcDaBuildinType.UInt32)
                {
                    channel = new MetadataChannel<uint>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.Float
                    || type == (int)OpcDaBuildinType.Float)
                {
                    channel = new MetadataChannel<float>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.Float
                    || type == (int)SiemensBuildinType.Float)
                {
                    channel = new MetadataChannel<float>(
                        tagInfo, dataStatusExist);
                }
                else if (type == (int)BuildinType.Double
                    || type == (int)OpcDaBuildinType.Double)
                {
                    channel = new MetadataChannel<double>(
                        tagInfo, dataStatusExist);
                }
                // Tags with an unmatched type are skipped, so a channel index can differ from its
                // tag's position in the list.
                if (channel != null)
                {
                    channels.Add(channel);
                }
           }
        }

        /// <summary>
        /// 原点情報を設定する。
        /// </summary>
        private void ConstructProvider(
            long originNo, DateTime originTime, double interval)
        {
            // Changes only the origin data of the existing buffer; the scans already stored are
            // not touched.
            this.scanDataBuffer.SetOriginNo(originNo);
            this.scanDataBuffer.SetOriginTime(originTime);
            this.scanDataBuffer.SetInterval(interval);
        }

        /// <summary>
        /// データ範囲を制限する。
        /// </summary>
        private void LimitDataRange(ref long startNo, ref long endNo)
        {
            //範囲を制限する。
            if (startNo < OriginNo)
            {
                startNo = OriginNo;
            }
            if (startNo > NextNo - 1)
            {
                startNo = NextNo - 1;
            }
            if (endNo < OriginNo)
            {
                endNo = OriginNo;
            }
            if (endNo > NextNo - 1)
            {
                endNo = NextNo - 1;
            }
        }

        /// <summary>
        /// Returns int.MaxValue when the barricade data number is negative. Otherwise the limit
        /// comes from DataReleaseAlgorithm, using maxDataNum, the stored count and the barricade's
        /// offset from the origin; for example, a barricade at 150 with origin 100 gives an offset
        /// of 50.
        /// </summary>
        private int GetAvailableCapacity()
        {
            int capacity = int.MaxValue;
            long barricadeDataNo = this.barricade.GetBarricadeDataNo();
            if (barricadeDataNo >= 0)
            {
                //バリケードがある場合。
                capacity = DataReleaseAlgorithm.CalcAvailableCapacity(
                    this.maxDataNum, this.DataNum,
                    (int)(barricadeDataNo - OriginNo));
            }

            return capacity;
        }

        /// <summary>
        /// 空データスキャンを作成する。
        /// </summary>
        /// <param name="scanSize"></param>
        /// <returns></returns>
        private byte[] MakeLackDataScan(int scanSize)
        {
            // Each channel encodes value 0 with status NG|LOST, in channel order, and the results
            // are laid end to end. This lack scan is what gap filling stores, so the encoded
            // lengths need to add up to scanSize.
            byte[] scanData = new byte[scanSize];

            int pos = 0;
            for (int chNo = 0; chNo < channels.Count; chNo++)
            {
                byte[] srcData = channels[chNo].ConvertToDataBuffer(
                    0, DataStatus.STS_NG | DataStatus.STS_LOST, 0);
                Array.Copy(srcData, 0, scanData, pos, srcData.Length);
                pos += srcData.Length;
            }

            return scanData;
        }
    }
}
