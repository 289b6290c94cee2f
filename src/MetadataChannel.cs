/*
 * Describes a channel from its TagInfo alone. It keeps no samples: it answers type, unit, decimal
 * point, alarm setting and scan-size queries, and it builds one scan's bytes (status word followed
 * by the value) from a double. Storage and statistics members throw NotSupportedException.
 * ConvertToDataBuffer combines status and alarm into a 16-bit word and then goes through
 * MakeScanData. MakeScanData in turn applies the decimal-point conversion and writes the value in
 * the tag's type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
	/// <summary>
	/// 元数据通道，只用于返回通道的基本属性。
	/// </summary>
	/// <typeparam name="T"></typeparam>
	class MetadataChannel<T> : IChannel where T : new()
	{
		/// <summary>
		/// The only source of every answer this class gives.
		/// </summary>
		TagInfo tagInfo;
		/// <summary>
		/// Controls whether a 2-byte status word leads each scan record built here.
		/// </summary>
		bool statusExist;

		public MetadataChannel(TagInfo tagInfo, bool statusExist = true)
		{
			this.tagInfo = tagInfo;
			this.statusExist = statusExist;
		}

		public bool DataStatusExist
		{
			get
			{
				return statusExist;
			}
		}

		#region IChannel

		public TagInfo GetTagInfo()
		{
			return tagInfo;
		}

		public int GetDataType()
		{
			return tagInfo.dataType;
		}

		public int GetScanSize()
		{
			// The low byte of the data type is taken as the value's byte count, and 2 is added for
			// the status word. A low byte of 4 with status gives 6.
			int size = tagInfo.dataType & 0xFF;
			if (DataStatusExist)
				size += 2;
			return size;
		}

		public string GetUnit()
		{
			string unit = tagInfo.channelInfo.unit;
			// A null unit is returned as an empty string.
			if (unit == null)
				unit = "";
			return unit;
		}

		#region Irrelevant method

		/// <summary>
		/// This class keeps no data, so the members from here to the end of the region throw
		/// NotSupportedException.
		/// </summary>
		public void AckAlarm()
		{
			throw new NotSupportedException();
		}


		public void CompressData()
		{
			throw new NotSupportedException();
		}


		public void CompressData(long startNo, long endNo)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 类型转换为内部数据的byte[]缓冲区格式
		/// </summary>
		/// <param name="value">数据值</param>
		/// <param name="status">数据状态</param>
		/// <param name="alarm">报警标志</param>
		/// <returns></returns>
		public byte[] ConvertToDataBuffer(double value, DataStatus status = DataStatus.Normal, byte alarm = 0)
		{
			// NaN and infinities become 0 before conversion, so the integer casts in MakeScanData
			// never see them.
			if (Double.IsInfinity(value) || Double.IsNaN(value))
				value = 0;

			UInt16 combStatus = CombineStatus(status, alarm);
			return MakeScanData(value, combStatus);
		}

		public void GetData(out double data, out DataStatus status, out byte alarm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 读取指定数据位置的状态
		/// </summary>
		/// <param name="no"></param>
		/// <param name="status"></param>
		/// <param name="alarm"></param>
		public void GetData(long no, out double data, out DataStatus status, out byte alarm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获得平均值
		/// </summary>
		/// <param name="dataNum"></param>
		/// <returns></returns>
		public double GetAverage(out int dataNum)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获得Start～End范围内的平均值
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="dataNum"></param>
		/// <returns></returns>
		public double GetAverage(long start, long end, out int dataNum)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获得通道缓冲区中收集到的最大值
		/// </summary>
		/// <param name="dataNo"></param>
		/// <returns> 最大值所在的位置。</returns>
		public double GetMax(out long dataNo)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获得通道缓冲区中收集到的最小值
		/// </summary>
		/// <param name="dataNo"></param>
		/// <returns></returns>
		public double GetMin(out long dataNo)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		///  获得Start～End范围内的最大最小值
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="max"></param>
		/// <param name="min"></param>
		/// <param name="status"></param>
		/// <param name="alarm"></param>
		public void GetMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		///  获得Start～End范围内正常值的最大最小值
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="max"></param>
		/// <param name="min"></param>
		/// <param name="status"></param>
		/// <param name="alarm"></param>
		public void GetNormalMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 取得扫描数据
		/// </summary>
		/// <param name="dataNo"></param>
		/// <returns></returns>
		public byte[] GetScanData(long dataNo)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 更新一个通道
		/// </summary>
		/// <param name="dataNo"></param>
		/// <param name="buf"></param>
		/// <returns></returns>
		public bool UpdateData(long dataNo, byte[] buffer, ref int pos)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获得下一个No
		/// </summary>
		/// <returns></returns>
		public long GetNextNo()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 设置数据周期
		/// </summary>
		/// <param name="interval">数据周期（毫秒）</param>
		public void SetInterval(double interval)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// 获取数据周期
		/// </summary>
		public double GetInterval()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获取起始No
		/// </summary>
		public long GetOriginNo()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获取起始时间
		/// </summary>
		public DateTime GetOriginTime()
		{
			throw new NotSupportedException();
		}

		public void SetOriginNo(long no)
		{
			throw new NotSupportedException();
		}

		public void SetOriginTime(DateTime time)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 附加一组数据
		/// </summary>
		/// <param name="no"></param>
		/// <param name="dataList"></param>
		/// <param name="statusList"></param>
		public void AppendData(long dataNo, object dataList, List<UInt16> statusList)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 附加一组数据
		/// </summary>
		/// <param name="no"></param>
		/// <param name="buffer"></param>
		/// <param name="pos"></param>
		public void AppendData(long dataNo, byte[] buffer, ref int pos)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 在末尾添加No个“Lack”的数据。
		/// </summary>
		/// <param name="dataNo"></param>
		public void AppendLackData(long dataNo)
		{
			throw new NotSupportedException();
		}

		public int GetDataNum()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获取整个通道的数据List.
		/// </summary>
		/// <returns></returns>
		public object GetDataList()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获取整个通道的状态List.
		/// </summary>
		/// <returns></returns>
		public List<ushort> GetStatusList()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 获取报警Hold状态
		/// </summary>
		/// <returns></returns>
		public bool GetAlarmHold()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 设置报警Hold状态
		/// </summary>
		/// <param name="hold"></param>
		public void SetAlarmHold(bool hold)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 读取指定数据位置的报警
		/// </summary>
		/// <param name="no"></param>
		/// <param name="alarm"></param>
		public void GetAlarm(long no, out byte alarm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 限制数据个数，多余的数据将被清除。
		/// </summary>
		public void LimitDataNum()
		{
			throw new NotSupportedException();
		}

		#endregion

		public void GetAlarmSetting(int level, out AlarmSetting alarm)
		{
			// level must be a valid index into both alarmTypes and alarmValues.
			alarm = new AlarmSetting();
			alarm.type = tagInfo.channelInfo.alarmTypes[level];
			alarm.value = tagInfo.channelInfo.alarmValues[level];
		}

		public int GetDeciPos()
		{
			return tagInfo.channelInfo.decimalPoint;
		}

		public void GetData(long no, out double data, out ushort status)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Internal

		/// <summary>
		/// 按照DeciPos转换数据 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		double RetransDataByDeciPos(double data)
		{
			// Only the four integer types with a positive decimal point are converted. Bool, float
			// and double values come back unchanged.
			int deciPos = GetDeciPos();
			int dataType = tagInfo.dataType;
			if ((dataType & 0x1801) != 0x1801)
				dataType &= ~(0x1000);
			// Unlike MakeScanData, this method also clears the 0x100 bit before comparing the
			// type.
			dataType &= ~(0x100);
			//当deciPos 不为0 且 类型为integers的时候，需要处理。
			if ((dataType == (int)BuildinType.Short
				|| dataType == (int)BuildinType.UShort
				|| dataType == (int)BuildinType.Int
				|| dataType == (int)BuildinType.UInt)
				&& (deciPos > 0))
			{
				// The conversion itself is done by the generic ChannelData helper for this
				// channel's T.
				return ChannelData<T>.RetransDeciPos(data, deciPos);
			}
			return data;
		}

		byte[] MakeScanData(double dvalue, UInt16 status)
		{
			dvalue = RetransDataByDeciPos(dvalue);

			// Layout: the status word comes first when status exists, then the value at pos. The
			// array starts zeroed, so a type matching no branch yields zero value bytes.
			byte[] buffer = new byte[GetScanSize()];
			int dataType = tagInfo.dataType;
			if ((dataType & 0x1801) != 0x1801)
				dataType &= ~(0x1000);
			int pos = 0;
			if (DataStatusExist)
			{
				// BitConverter writes in the machine's byte order.
				byte[] s = BitConverter.GetBytes(status);//Buildin.Data→byte[]
				int len = sizeof(UInt16);
				Array.Copy(s, buffer, len);//byte[] → byte[]
				pos += len;
			}

			if (dataType == (int)BuildinType.Bool)
			{
				// Values are rounded to the nearest integer before the cast. An out-of-range
				// double cast to an integer type gives an unspecified result in unchecked code.
				buffer[pos] = (byte)Math.Round(dvalue);
			}
			else if (dataType == (int)BuildinType.Short || dataType == (int)OpcDaBuildinType.Int16)
			{
				byte[] s = BitConverter.GetBytes((Int16)Math.Round(dvalue));
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			else if (dataType == (int)BuildinType.UShort || dataType == (int)OpcDaBuildinType.UInt16)
			{
				byte[] s = BitConverter.GetBytes((UInt16)Math.Round(dvalue));
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			else if (dataType == (int)BuildinType.Int || dataType == (int)OpcDaBuildinType.Int32)
			{
				byte[] s = BitConverter.GetBytes((Int32)Math.Round(dvalue));
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			else if (dataType == (int)BuildinType.UInt || dataType == (int)OpcDaBuildinType.UInt32)
			{
				byte[] s = BitConverter.GetBytes((UInt32)Math.Round(dvalue));
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			else if (dataType == (int)BuildinType.Float || dataType == (int)OpcDaBuildinType.Float || dataType == (int)SiemensBuildinType.Float)
			{
				// Narrowing to Single can lose precision for large or finely divided values.
				byte[] s = BitConverter.GetBytes((Single)dvalue);
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			else if (dataType == (int)BuildinType.Double || dataType == (int)OpcDaBuildinType.Double)
			{
				byte[] s = BitConverter.GetBytes(dvalue);
				Array.Copy(s, 0, buffer, pos, s.Length);
			}
			return buffer;
		}

		//Buildin.Status→UInt16
		UInt16 CombineStatus(DataStatus status, byte alarm)
		{
			// The status goes into the high byte and the alarm into the low byte. A status of 2
			// with alarm 5 gives 0x0205, which is 517.
			return (UInt16)((((byte)status) << 8) + (alarm));
		}

		#endregion


	}
}
