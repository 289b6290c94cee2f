/*
 * Holds the numeric codes the data providers share: point statuses kept in the high byte of a scan
 * status word, type codes whose low byte is the value's byte count, channel kinds, and alarm
 * kinds. It also has one helper that turns a stored value and its status into the number a user
 * sees.
 */
using System;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// 数据状态(扫描数据状态字的高字节, 只用低4位)
    /// </summary>
    public enum DataStatus : byte
    {
        Normal = 0x00,
        /// <summary>
        /// RecentValue has the same code, 0x00, as Normal. Once stored the two cannot be told
        /// apart, and GetRealValue treats both as Normal.
        /// </summary>
        RecentValue = 0x00,
        ManualValue = 0x01,
        InvalidValue = 0x02,
        /// <summary>
        /// STS_LOST is the same code as InvalidValue, and STS_NG below is the same as
        /// AlarmEqupFail.
        /// </summary>
        STS_LOST = 0x02,
        ByPass = 0x04,
        AlarmEqupFail = 0x08,
        STS_NG = 0x08,
        Nodata = 0x0A,
        PositiveInfinity = 0x0B,
        NegitiveInfinity = 0x0C,
        Nonetiquette = 0x0F,
    }

    /// <summary>
    /// 数据类型(低字节为数值的字节数)
    /// </summary>
    public enum DataType
    {
        BCD = 0x1801,
        SHORT = 0x0002,
        USHORT = 0x0802,
        INT = 0x0004,
        UINT = 0x0804,
        /// <summary>
        /// FLOAT and DOUBLE differ only in the low byte, 4 or 8. That is the number of bytes each
        /// point takes in a scan.
        /// </summary>
        FLOAT = 0x0404,
        DOUBLE = 0x0408,
        FLAG_STATUS_EXIST = 0x0100,
    }

    /// <summary>
    /// 内置数据类型
    /// </summary>
    public enum BuildinType
    {
        /// <summary>
        /// These values match the DataType codes one for one; Bool takes the BCD code.
        /// </summary>
        Bool = 0x1801,
        Short = 0x0002,
        UShort = 0x0802,
        Int = 0x0004,
        UInt = 0x0804,
        Float = 0x0404,
        Double = 0x0408,
    }

    /// <summary>
    /// OPC DA 数据类型
    /// </summary>
    public enum OpcDaBuildinType
    {
        Int16 = 0x0102,
        UInt16 = 0x0902,
        Int32 = 0x0104,
        UInt32 = 0x0904,
        Float = 0x0504,
        Double = 0x0508,
    }

    /// <summary>
    /// Siemens 数据类型
    /// </summary>
    public enum SiemensBuildinType
    {
        Float = 0x0604,
    }

    /// <summary>
    /// 通道类型
    /// </summary>
    public enum ChannelType
    {
        DigitalInput,
        AnalogInput,
        AnalogInputU,
        HexByte,
        UnsignedInt,
        Float,
        Double,
    }

    /// <summary>
    /// 报警类型(0 为无报警)
    /// </summary>
    public enum AlarmType
    {
        H = 1,
    }

    /// <summary>
    /// 数据辅助类
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// 获取用户看到的数值
        /// </summary>
        /// <param name="value">数值</param>
        /// <param name="status">数据状态</param>
        /// <returns>Normal 时为数值, 正负无穷状态时为正负无穷, 其他为 NaN</returns>
        public static double GetRealValue(double value, DataStatus status)
        {
            switch (status)
            {
                case DataStatus.Normal:
                    return value;
                // A status of 0x0B gives +∞ whatever value is stored with it.
                case DataStatus.PositiveInfinity:
                    return double.PositiveInfinity;
                case DataStatus.NegitiveInfinity:
                    return double.NegativeInfinity;
                // Every other status reads as NaN, including ManualValue, InvalidValue and Nodata.
                default:
                    return double.NaN;
            }
        }
    }
}
