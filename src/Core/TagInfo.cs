using System;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// Tag信息
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Tag序号
        /// </summary>
        public short index;

        /// <summary>
        /// 设备序号
        /// </summary>
        public int devIndex;

        /// <summary>
        /// 设备通道号
        /// </summary>
        public int devChNo;

        /// <summary>
        /// 数据类型(DataType)
        /// </summary>
        public int dataType;

        /// <summary>
        /// Tag号
        /// </summary>
        public string tagNo;

        /// <summary>
        /// Tag注释
        /// </summary>
        public string tagComment;

        /// <summary>
        /// 小数点
        /// </summary>
        public short decimalPoint;

        /// <summary>
        /// 通道信息
        /// </summary>
        public ChannelInfo channelInfo;
    }

    /// <summary>
    /// 通道信息
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// 通道号
        /// </summary>
        public int no;

        /// <summary>
        /// 通道类型(ChannelType)
        /// </summary>
        public int type;

        /// <summary>
        /// 小数点
        /// </summary>
        public int decimalPoint;

        /// <summary>
        /// 单位
        /// </summary>
        public string unit;

        /// <summary>
        /// Tag号
        /// </summary>
        public string tagNo;

        /// <summary>
        /// Tag注释
        /// </summary>
        public string tagComment;

        /// <summary>
        /// 量程最小值
        /// </summary>
        public double rangeMin;

        /// <summary>
        /// 量程最大值
        /// </summary>
        public double rangeMax;

        /// <summary>
        /// 各级别报警类型(AlarmType, 0 为无报警)
        /// </summary>
        public int[] alarmTypes;

        /// <summary>
        /// 各级别报警值
        /// </summary>
        public double[] alarmValues;

        /// <summary>
        /// 构造函数(创建4个级别的报警设定)
        /// </summary>
        public ChannelInfo()
        {
            // Four alarm levels are kept as two parallel arrays indexed by level, so alarmTypes[i]
            // and alarmValues[i] describe the same level and both arrays must keep the same
            // length. A new int array is all zeros, so every level starts as type 0, which means
            // no alarm.
            this.alarmTypes = new int[4];
            // Each value starts at 0.0. A level's type and value are set together, as the
            // generator does for level 0 of the first tag.
            this.alarmValues = new double[4];
        }
    }

    /// <summary>
    /// 报警设定
    /// </summary>
    public class AlarmSetting
    {
        /// <summary>
        /// 报警类型(AlarmType)
        /// </summary>
        public int type;

        /// <summary>
        /// 报警值
        /// </summary>
        public double value;
    }

    /// <summary>
    /// 数据标记
    /// </summary>
    public struct DataMark
    {
        /// <summary>
        /// 标记号(从1开始, 0 为空标记)
        /// </summary>
        public int MarkNo;

        /// <summary>
        /// 数据序号
        /// </summary>
        public long dataNo;

        /// <summary>
        /// 组掩码
        /// </summary>
        public long groupMask;
    }
}
