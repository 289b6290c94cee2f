using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// 通道接口, 保存一个通道的数据
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// 是否记录数据状态
        /// </summary>
        bool DataStatusExist { get; }

        /// <summary>
        /// 获取Tag信息
        /// </summary>
        TagInfo GetTagInfo();

        /// <summary>
        /// 获取报警设定
        /// </summary>
        void GetAlarmSetting(int level, out AlarmSetting alarm);

        /// <summary>
        /// 获取数据类型
        /// </summary>
        int GetDataType();

        /// <summary>
        /// 获取小数点
        /// </summary>
        int GetDeciPos();

        /// <summary>
        /// 获取单位
        /// </summary>
        string GetUnit();

        /// <summary>
        /// 获取起始序号
        /// </summary>
        long GetOriginNo();

        /// <summary>
        /// 设置起始序号
        /// </summary>
        void SetOriginNo(long no);

        /// <summary>
        /// 获取下一个序号
        /// </summary>
        long GetNextNo();

        /// <summary>
        /// 获取起始时间
        /// </summary>
        DateTime GetOriginTime();

        /// <summary>
        /// 设置起始时间
        /// </summary>
        void SetOriginTime(DateTime time);

        /// <summary>
        /// 获取采样间隔(秒)
        /// </summary>
        double GetInterval();

        /// <summary>
        /// 设置采样间隔(秒)
        /// </summary>
        void SetInterval(double interval);

        /// <summary>
        /// 获取数据个数
        /// </summary>
        int GetDataNum();

        /// <summary>
        /// 获取指定序号的数据(值, 状态, 报警)
        /// </summary>
        void GetData(long no, out double data, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取指定序号的数据(值, 状态字)
        /// </summary>
        void GetData(long no, out double data, out ushort status);

        /// <summary>
        /// 获取最新的数据
        /// </summary>
        void GetData(out double data, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取指定序号的报警
        /// </summary>
        void GetAlarm(long no, out byte alarm);

        /// <summary>
        /// 获取指定范围的最小值/最大值
        /// </summary>
        void GetMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取指定范围内正常值的最小值/最大值
        /// </summary>
        void GetNormalMinMax(long start, long end, out double min, out double max, out DataStatus status, out byte alarm);

        /// <summary>
        /// 获取全部数据当中的最大值
        /// </summary>
        double GetMax(out long dataNo);

        /// <summary>
        /// 获取全部数据当中的最小值
        /// </summary>
        double GetMin(out long dataNo);

        /// <summary>
        /// 获取全部数据的平均值
        /// </summary>
        double GetAverage(out int dataNum);

        /// <summary>
        /// 获取指定范围的平均值
        /// </summary>
        double GetAverage(long start, long end, out int dataNum);

        /// <summary>
        /// 获取整个通道的数据列表
        /// </summary>
        object GetDataList();

        /// <summary>
        /// 获取整个通道的状态列表
        /// </summary>
        List<ushort> GetStatusList();

        /// <summary>
        /// 获取扫描格式数据的尺寸
        /// </summary>
        int GetScanSize();

        /// <summary>
        /// 获取扫描格式的一个数据点数据
        /// </summary>
        byte[] GetScanData(long dataNo);

        /// <summary>
        /// 从缓冲区的pos位置读取一个数据点并添加, pos移到下一个通道
        /// </summary>
        void AppendData(long dataNo, byte[] buffer, ref int pos);

        /// <summary>
        /// 从缓冲区的pos位置读取一个数据点并覆盖, pos移到下一个通道
        /// </summary>
        bool UpdateData(long dataNo, byte[] buffer, ref int pos);

        /// <summary>
        /// 添加一组数据
        /// </summary>
        void AppendData(long dataNo, object dataList, List<ushort> statusList);

        /// <summary>
        /// 补充缺失数据至dataNo之前
        /// </summary>
        void AppendLackData(long dataNo);

        /// <summary>
        /// 数据个数限制
        /// </summary>
        void LimitDataNum();

        /// <summary>
        /// 清理报警
        /// </summary>
        void AckAlarm();

        /// <summary>
        /// 获取报警Hold状态
        /// </summary>
        bool GetAlarmHold();

        /// <summary>
        /// 设置报警Hold状态
        /// </summary>
        void SetAlarmHold(bool hold);

        /// <summary>
        /// 数据压缩
        /// </summary>
        void CompressData();

        /// <summary>
        /// 重新压缩指定范围的数据
        /// </summary>
        void CompressData(long startNo, long endNo);

        /// <summary>
        /// 转换为扫描格式的数据
        /// </summary>
        byte[] ConvertToDataBuffer(double value, DataStatus status, byte alarm);
    }
}
