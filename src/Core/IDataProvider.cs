using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// 数据Provider接口, 保存所有通道的采样数据
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// 采样间隔(秒)
        /// </summary>
        double Interval { get; }

        /// <summary>
        /// 通道个数
        /// </summary>
        int TagNum { get; }

        /// <summary>
        /// 通道Tag信息列表
        /// </summary>
        List<TagInfo> Tags { get; }

        /// <summary>
        /// 数据个数
        /// </summary>
        int DataNum { get; }

        /// <summary>
        /// 起始时间
        /// </summary>
        DateTime OriginTime { get; }

        /// <summary>
        /// 起始序号
        /// </summary>
        long OriginNo { get; }

        /// <summary>
        /// 下一个序号
        /// </summary>
        long NextNo { get; }

        /// <summary>
        /// 标记个数
        /// </summary>
        int MarkNum { get; }

        /// <summary>
        /// 获取数据范围
        /// </summary>
        void GetDataRange(out long start, out long end);

        /// <summary>
        /// 获取数据序号对应的时间
        /// </summary>
        bool GetTime(long dataNo, out DateTime time);

        /// <summary>
        /// 获取时间对应的数据序号
        /// </summary>
        long GetDataNo(DateTime time);

        /// <summary>
        /// 获取通道
        /// </summary>
        IChannel GetChannel(int index);

        /// <summary>
        /// 获取扫描数据的尺寸
        /// </summary>
        int GetScanSize();

        /// <summary>
        /// 获取扫描数据
        /// </summary>
        byte[] GetScanData(long dataNo);

        /// <summary>
        /// 添加扫描数据
        /// </summary>
        long AppendData(long dataNo, byte[] dataBuffer);

        /// <summary>
        /// 从缓冲区的pos位置添加一个扫描数据
        /// </summary>
        long AppendData(long dataNo, byte[] dataBuffer, ref int pos);

        /// <summary>
        /// 补充缺失数据
        /// </summary>
        long AppendLackData(long dataNo);

        /// <summary>
        /// 覆盖扫描数据
        /// </summary>
        bool UpdataData(long dataNo, byte[] dataBuffer);

        /// <summary>
        /// 添加另一个Provider的数据
        /// </summary>
        void AppendData(IDataProvider provider);

        /// <summary>
        /// 向指定通道直接添加数据
        /// </summary>
        void AppendData(int channelIndex, long dataNo, byte[] dataBytes);

        /// <summary>
        /// 创建障碍物
        /// </summary>
        long CreateBarricade();

        /// <summary>
        /// 更新障碍物
        /// </summary>
        void UpdateBarricade(long id, long dataNo);

        /// <summary>
        /// 删除障碍物
        /// </summary>
        void RemoveBarricade(long id);

        /// <summary>
        /// 获取指定范围数据的Provider
        /// </summary>
        void GetData(long startNo, long endNo, out IDataProvider provider);

        /// <summary>
        /// 获取指定序号的数据(值, 状态, 报警)
        /// </summary>
        void GetData(int channelIndex, long dataNo, out double data, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取指定序号的数据(值, 状态字)
        /// </summary>
        void GetData(int channelIndex, long dataNo, out double data, out ushort status);

        /// <summary>
        /// 获取最新的数据
        /// </summary>
        void GetData(int channelIndex, out double data, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取指定范围的通道原始数据
        /// </summary>
        void GetData(int channelIndex, long startNo, long endNo, out byte[] dataBytes);

        /// <summary>
        /// 获取指定序号的报警
        /// </summary>
        void GetAlarm(int channelIndex, long dataNo, out byte alarm);

        /// <summary>
        /// 是否报警Hold
        /// </summary>
        bool GetAlarmHold();

        /// <summary>
        /// 报警确认
        /// </summary>
        void AckAlarm();

        /// <summary>
        /// 获取指定范围的最小值/最大值
        /// </summary>
        void GetMinMax(int channelIndex, long startNo, long endNo, out double min, out double max, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取全部数据当中的最大值
        /// </summary>
        void GetMax(int channelIndex, out long dataNo, out double max);

        /// <summary>
        /// 获取全部数据当中的最小值
        /// </summary>
        void GetMin(int channelIndex, out long dataNo, out double min);

        /// <summary>
        /// 添加标记
        /// </summary>
        void AppendMark(DataMark mark);

        /// <summary>
        /// 获取标记
        /// </summary>
        bool GetMark(int markNo, out DataMark mark);

        /// <summary>
        /// 删除标记
        /// </summary>
        void DeleteMarks(long groupMask, long startDataNo, long endDataNo);

        /// <summary>
        /// 获取全部数据的平均值
        /// </summary>
        void GetAverage(int channelIndex, out int dataNum, out double average);

        /// <summary>
        /// 获取指定范围的平均值
        /// </summary>
        void GetAverage(int channelIndex, long startNo, long endNo, out int dataNum, out double average);
    }
}
