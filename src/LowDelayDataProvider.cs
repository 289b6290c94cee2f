/*
 * Stores multichannel samples in per-channel lists inherited from MemDataProvider and can keep a
 * second copy of every scan as packed bytes in a ScanDataBuffer, so GetScanData can return a
 * stored record instead of assembling it from the channels. The constructor computes the scan size
 * once and can split the channels into contiguous groups. AppendData and UpdataData then unpack
 * each incoming scan into the channels, one Parallel.For worker per group. The same data numbers,
 * lack padding, origin settings and trimming go to the redundant buffer when it is enabled.
 * SetChannel throws, so the channel set and the scan layout stay fixed after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelviRix.Data.Core;
using System.Diagnostics;
using MelviRix.Data.Provider.TypedChannelData;

namespace MelviRix.Data.Provider
{
	public class LowDelayDataProvider : MemDataProvider
	{
		/// <summary>
		/// When true, scanDataBuffer is created and receives every append, update, lack padding and
		/// trim, and GetScanData reads from it.
		/// </summary>
		protected bool enableRedundancyScanBuf;

		//additional buffer of scan data, the channel data list has this too.
		ScanDataBuffer scanDataBuffer;

		/// <summary>
		/// Byte length of one scan record: the sum of every channel's GetScanSize. Input buffers
		/// are cut into records of this length.
		/// </summary>
		readonly int scanSize;

		/// <summary>
		/// Per worker group: the index of its first channel, its channel count, and the byte offset
		/// of its part within a scan record.
		/// </summary>
		int[] concurrentTagIndex;
		int[] concurrentTagNum;
		int[] concurrentScanDataOffsets;
		/// <summary>
		/// Expected byte length of each group's part of a scan. It is allocated only when more than
		/// one group is used and serves only the length check in AppendData.
		/// </summary>
		int[] concurrentScanPartSizes;
		int concurrentCount = 4;

		/// <summary>
		/// 创建一个数据提供者，低延迟方式，使用冗余的扫描数据缓冲区。
		/// </summary>
		/// <param name="tags"></param>
		/// <param name="originNo"></param>
		/// <param name="originTime"></param>
		/// <param name="interval"></param>
		/// <param name="maxDataNum"></param>
		/// <param name="dataStatusExist"></param>
		/// <param name="enableRedundancyScanBuf">使用冗余扫描数据缓冲区的方式比较快（1.2倍），但是多占内存（scanData.len * maxDataNum，大概值：假定100channel，Real类型，32.0MB(maxDataNum=10000)）。</param>
		public LowDelayDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, 
			int maxDataNum = 10000, bool dataStatusExist = true, 
			bool enableRedundancyScanBuf = true, 
			int concurrentAppend = 1)
			: base(tags, originNo, originTime, interval, maxDataNum, dataStatusExist, false)
		{
			// At least one of the two features, the redundant buffer or parallel appending, must
			// be requested.
			if (!enableRedundancyScanBuf && concurrentAppend <= 1)
				throw new NotSupportedException("You can use MemDataProvider instead.");

			this.scanSize = 0;
			foreach (IChannel ch in this.channels)
				this.scanSize += ch.GetScanSize();

			this.enableRedundancyScanBuf = enableRedundancyScanBuf;
			if (enableRedundancyScanBuf)
			{
				var buf = base.GetScanData(-1);
				scanDataBuffer = new ScanDataBuffer(originNo, originTime, interval, this.maxDataNum, this.scanSize, buf);
			}

			this.concurrentCount = concurrentAppend;
			// Groups are built only with more than one worker and more tags than workers;
			// otherwise everything runs as one group.
			if (this.concurrentCount > 1 && tags.Count > this.concurrentCount)
			{
				//组织并行计算索引
				this.concurrentTagIndex = new int[concurrentCount];
				this.concurrentTagNum = new int[concurrentCount];
				this.concurrentScanDataOffsets = new int[concurrentCount];
				// Ceiling division. With 10 tags and 4 workers this gives 3, so the groups start
				// at 0, 3, 6 and 9 and hold 3, 3, 3 and 1 channels.
				int subTagNum = (tags.Count + concurrentCount - 1) / concurrentCount;
				for (int i = 0; i < concurrentCount; i++)
				{
					// Math.Min clamps the start and the count when the last groups would run past
					// the tag list, giving them fewer channels or none.
					this.concurrentTagIndex[i] = Math.Min( subTagNum * i, tags.Count );
					this.concurrentTagNum[i] = Math.Min( subTagNum, tags.Count - this.concurrentTagIndex[i] );
					if (i == 0)
						this.concurrentScanDataOffsets[i] = 0;
					else
					{
						int size = 0;
						// A group's offset is the previous group's offset plus the scan sizes of
						// the previous group's channels, so the parts lie back to back in a scan
						// record.
						for (int n = this.concurrentTagIndex[i - 1]; n < this.concurrentTagIndex[i]; n++)
							size += this.GetChannel(n).GetScanSize();
						this.concurrentScanDataOffsets[i] = this.concurrentScanDataOffsets[i - 1] + size;
					}
				}
				//组织并行计算scan data长度校验
				this.concurrentScanPartSizes = new int[concurrentCount];
				for (int i = 0; i < concurrentCount; i++)
				{
					//Scan Data size
					int tagIndex = this.concurrentTagIndex[i];
					// The last group runs to the end of the tag list.
					int endTagIndex = (i < concurrentCount - 1) ? this.concurrentTagIndex[i + 1] : tags.Count;
					int size = 0;
					for (; tagIndex < endTagIndex; tagIndex++)
						size += this.GetChannel(tagIndex).GetScanSize();
					concurrentScanPartSizes[i] = size;
				}
			}
			else
			{
				// Single-group layout: one group holds every tag at offset 0. The serial paths of
				// AppendData and UpdataData use TagNum directly.
				this.concurrentCount = 1;
				this.concurrentTagIndex = new int[concurrentCount];
				this.concurrentTagNum = new int[concurrentCount];
				this.concurrentScanDataOffsets = new int[concurrentCount];
				this.concurrentTagIndex[0] = 0;
				this.concurrentTagNum[0] = tags.Count;
				this.concurrentScanDataOffsets[0] = 0;
			}

		}

		#region MemDataProvider不支持的操作，此类不支持

		//因为扫描数据缓冲区的限制，所以不能改变通道个数
		public override void SetChannel(int chIndex, IChannel ch)
		{
			throw new NotSupportedException("Can't set channel, because that operation may break the scan size, and break the scan buffer.");
		}

		#endregion

		#region IDataProvider

		/// <summary>
		/// 取出数据。此版本使用冗余的数据缓冲区，所以不需要通道组合打包。
		/// </summary>
		/// <param name="dataNo"></param>
		/// <returns></returns>
		public override byte[] GetScanData(long dataNo)
		{
			byte[] buf = null;
			if (enableRedundancyScanBuf)
				buf = scanDataBuffer.GetScanData(dataNo);
			else
				buf = base.GetScanData(dataNo);
			return buf;
		}

		/// <summary>
		/// 添加数据
		/// </summary>
		/// <param name="dataNo"></param>
		/// <param name="dataBuffer"></param>
		/// <returns>添加的数据个数</returns>
		public override long AppendData(long dataNo, byte[] dataBuffer)
		{
			// A gap before dataNo is filled with lack data first, so the appended scans start at
			// the provider's next number.
			if (dataNo > this.NextNo)
				this.AppendLackData(dataNo);

			long addNum = 0;
			long availCap = this.GetAvailableCapacity();

			int dataLength = dataBuffer.Length;
			// Integer division drops trailing bytes that do not make a whole scan, and the count
			// is capped by the remaining capacity.
			int numToAdd = dataBuffer.Length / this.scanSize;
			int numCanAdd = (int)Math.Min(numToAdd, availCap);

			if (concurrentCount > 1)
			{
				//并行计算
				Parallel.For(0, concurrentCount, ci =>
				{
					int tagBeginIndex = concurrentTagIndex[ci];
					int tagNum = concurrentTagNum[ci];
					//计算从哪开始分包。
					int scanDataOffset = concurrentScanDataOffsets[ci];
					//数据长度校验
					int checkPartialLength = concurrentScanPartSizes[ci];
					long tempDataNo = dataNo;
					for (int dataIndex = 0; dataIndex < numCanAdd; dataIndex++)
					{
						int start = scanSize * dataIndex + scanDataOffset;
						for (int i = 0; i < tagNum; i++)
						{
							//append data中，数据解拆分模式
							var ch = this.GetChannel(tagBeginIndex + i);
							ch.AppendData(tempDataNo, dataBuffer, ref start);
							//stop previous data compress
							ch.CompressData();
							ch.LimitDataNum();
						}
						//在子线程里面方便调试性能
						//全数据安装结束，做最后的检查
						if ((start - (scanSize * dataIndex + scanDataOffset)) != checkPartialLength)
							Trace.WriteLine(string.Format("size use not equal, used: {0}, wanted: {1}.", start - (scanSize * dataIndex + scanDataOffset), checkPartialLength));
						tempDataNo++;
					}
				});
				//串行：缓冲区
				for (int dataIndex = 0; dataIndex < numCanAdd; dataIndex++)
				{
					if (enableRedundancyScanBuf)
						this.scanDataBuffer.AppendData(dataNo, dataBuffer, scanSize * dataIndex);
					dataNo++;
					addNum++;
				}
			}
			else
				for (int pos = 0; pos < dataLength && availCap > 0; availCap--)
				{
					for (int tagIndex = 0; tagIndex < TagNum; tagIndex++)
					{
						//combine data
						var ch = this.GetChannel(tagIndex);
						ch.AppendData(dataNo, dataBuffer, ref pos);
						//stop previous data compress
						ch.CompressData();
						ch.LimitDataNum();
					}
					if (enableRedundancyScanBuf)
						this.scanDataBuffer.AppendData(dataNo, dataBuffer, pos - this.scanSize);
					dataNo++;
					addNum++;
				}
			if (enableRedundancyScanBuf)
				this.scanDataBuffer.LimitDataNum();
			return addNum;
		}

		public override long AppendData(long dataNo, byte[] dataBuffer, ref int pos)
		{
			long addNum = 0;
			// With less than one scan left after pos, nothing is appended and pos is left
			// unchanged.
			if (dataBuffer.Length - pos < scanSize)
				return addNum;

			// A buffer that is exactly one scan is passed on without copying; otherwise one scan
			// is copied out starting at pos.
			if (dataBuffer.Length == scanSize && pos == 0)
				addNum = this.AppendData(dataNo, dataBuffer);
			else
			{
				byte[] buf = new byte[this.scanSize];
				Array.Copy(dataBuffer, pos, buf, 0, this.scanSize);
				addNum = this.AppendData(dataNo, buf);
			}

			// pos moves by one scan even if the capacity check added nothing.
			pos += this.scanSize;

			return addNum;
		}

		/// <summary>
		/// 在通道与数据缓冲区追加Lack数据
		/// </summary>
		/// <param name="dataNo"></param>
		/// <returns></returns>
		public override long AppendLackData(long dataNo)
		{
			long addNum = base.AppendLackData(dataNo);
			if (addNum > 0 && enableRedundancyScanBuf)
			{
				//Attention: use next no.
				dataNo = scanDataBuffer.GetNextNo() + addNum;
				scanDataBuffer.AppendLackData(dataNo);
			}
			return addNum;
		}

		/// <summary>
		/// 批量更新数据
		/// </summary>
		/// <param name="dataNo"></param>
		/// <param name="dataBuffer"></param>
		/// <returns></returns>
		public override bool UpdataData(long dataNo, byte[] dataBuffer)
		{
			bool success = true;
			int pos = 0;
			int dataLength = dataBuffer.Length;
			long updateStartNo = dataNo;

			// Each pass updates one scan at dataNo. The loop stops at the end of the buffer or
			// after the first failure.
			while (pos < dataLength && success)
			{
				if (concurrentCount > 1)
				{
					Parallel.For(0, concurrentCount, ci =>
					{
						int tagBeginIndex = concurrentTagIndex[ci];
						int subTagNum = concurrentTagNum[ci];
						//计算从哪开始分包。
						int scanDataOffset = concurrentScanDataOffsets[ci];
						// Each group reads its part of the current scan from pos plus the group
						// offset, using its own position variable.
						int subPos = pos + scanDataOffset;
						for (int j = 0; j < subTagNum; j++)
							if (!this.GetChannel(tagBeginIndex + j).UpdateData(dataNo, dataBuffer, ref subPos))
								success = false;
					});
					// The parallel path advances pos by one scan here, while the serial path
					// advances it inside the channels' UpdateData calls.
					pos += scanSize;
				}
				else
					for (int k = 0; k < TagNum && success; k++)
						success = this.GetChannel(k).UpdateData(dataNo, dataBuffer, ref pos);
				//update buf
				if (success && enableRedundancyScanBuf)
					scanDataBuffer.UpdateData(dataNo, dataBuffer, pos - scanSize);
				dataNo++;
			}

			// After the loop dataNo is one past the last updated number, so the recompressed range
			// covers every scan that was touched.
			long updateEndNo = dataNo - 1;
			if (concurrentCount > 1)
				Parallel.For(0, concurrentCount, ci =>
				{
					int tagBeginIndex = concurrentTagIndex[ci];
					int subTagNum = concurrentTagNum[ci];
					for (int i = 0; i < subTagNum; i++)
						this.GetChannel(tagBeginIndex + i).CompressData(updateStartNo, updateEndNo);
				});
			else
				for (int i = 0; i < TagNum; i++)
					this.GetChannel(i).CompressData(updateStartNo, updateEndNo);

			return success;
		}

		/// <summary>
		/// Variant: 在每个通道末尾追加数据，要求输入的数据需要支持IChannel。
		/// </summary>
		/// <param name="provider"></param>
		public override void AppendData(IDataProvider provider)
		{
			// A negative OriginNo makes the provider take the source's origin number, origin time
			// and interval before copying.
			if (this.OriginNo < 0)
				this.ConstructProvider(provider.OriginNo, provider.OriginTime, provider.Interval);

			int tScanSize = provider.GetScanSize();

			int mScanSize = this.GetScanSize();
			//高速操作，但是因为值比较的缺陷，像Modbus的表的bit位通道，会添加相同的值。而像Profibus这样通道值被作为“变化量”保存的话，就不会被丢弃。
			if (tScanSize == mScanSize)
			{
				if (!(provider is TransferDataProvider))
				{
					// Each channel receives the source channel's whole data and status lists,
					// starting at its own next number, for indexes within both tag counts.
					for (int i = 0; i < provider.TagNum && i < this.TagNum; i++)
					{
						IChannel tch = provider.GetChannel(i);
						IChannel mch = this.GetChannel(i);
						object dataList = tch.GetDataList();
						List<ushort> statusList = tch.GetStatusList();
						long mNextNo = mch.GetNextNo();

						mch.AppendData(mNextNo, dataList, statusList);
					}
					if (this.enableRedundancyScanBuf)
						for (long dataNo = this.scanDataBuffer.GetNextNo(); dataNo < provider.NextNo; dataNo++)
						{
							byte[] buf = provider.GetScanData(dataNo);
							this.scanDataBuffer.AppendData(dataNo, buf, 0);
						}
				}
				else
				{
					//如果是划动曲线Transfer DataProvider
					for (long dataNo = this.NextNo; dataNo < provider.NextNo; dataNo++)
					{
						byte[] buf = provider.GetScanData(dataNo);
						this.AppendData(dataNo, buf);
					}
				}
			}

			//时间延迟要比数据延迟好一些，更流畅
			for (int i = 0; i < provider.TagNum && i < this.TagNum; i++)
			{
				IChannel mch = this.GetChannel(i);
				mch.CompressData();
				mch.LimitDataNum();
			}
			if (this.enableRedundancyScanBuf)
				scanDataBuffer.LimitDataNum();
		}

		#endregion

		#region Internal

		protected override void CreateChannels(List<TagInfo> tags, long originNo, DateTime originTime, double interval, int maxDataNum, bool dataStatusExist = true, bool fastMode = false)
		{
			if (fastMode)
				throw new NotSupportedException();

			// The list is rebuilt from the tags. A tag whose type matches none of the branches
			// gets no channel, so there can be fewer channels than tags.
			this.channels = new List<IChannel>();
			foreach (TagInfo t in tags)
			{
				IChannel ch = null;
				int dataType = t.dataType;
				// The 0x1000 bit is kept only when all bits of 0x1801 are set; otherwise it is
				// cleared before the type is compared.
				if ((dataType & 0x1801) != 0x1801)
					dataType &= ~(0x1000);

				if (dataType == (int)BuildinType.Bool)
					ch = new BoolChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.Short || dataType == (int)OpcDaBuildinType.Int16)
					ch = new ShortChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.UShort || dataType == (int)OpcDaBuildinType.UInt16)
					ch = new UShortChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.Int || dataType == (int)OpcDaBuildinType.Int32)
					ch = new Int32ChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.UInt || dataType == (int)OpcDaBuildinType.UInt32)
					ch = new UInt32ChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.Float || dataType == (int)OpcDaBuildinType.Float)
					ch = new FloatChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.Float || dataType == (int)SiemensBuildinType.Float)
					ch = new FloatChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);
				else if (dataType == (int)BuildinType.Double || dataType == (int)OpcDaBuildinType.Double)
					ch = new DoubleChannelData(t, originNo, originTime, interval, maxDataNum, dataStatusExist);

				if (ch != null)
					this.channels.Add(ch);
			}
		}

		protected override void ConstructProvider(long originNo, DateTime originTime, double interval)
		{
			// The redundant buffer gets the same origin number, origin time and interval as the
			// channels, so data numbers map to the same times in both.
			base.ConstructProvider(originNo, originTime, interval);
			if (enableRedundancyScanBuf)
			{
				scanDataBuffer.SetOriginNo(originNo);
				scanDataBuffer.SetOriginTime(originTime);
				scanDataBuffer.SetInterval(interval);
			}
		}

		#endregion
	}
}
