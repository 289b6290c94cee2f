/*
 * Sizes the trimming of capped sample buffers: how many of the oldest samples to drop once a
 * buffer is over its maximum, and how much room is left. Both use a floor of one tenth of the
 * maximum, so trimming happens in chunks rather than one sample at a time.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// 数据释放算法
    /// </summary>
    class DataReleaseAlgorithm 
    {
        /// <summary>
        /// 计算需要释放的数据个数
        /// </summary>
        /// <param name="maxBufferNum">缓冲区最大数据条数</param>
        /// <param name="currentDataNum">当前数据条数</param>
        /// <returns>需要释放的数据个数</returns>
        public static int CalcDataNumToRemove(int maxBufferNum, int currentDataNum)
        {
            int removeDataNum = 0;
            int dataToRemove = currentDataNum - maxBufferNum;
            if (dataToRemove > 0)
            {
                // Removes at least a tenth of the maximum and rounds up to a multiple of 100. With
                // max 1000, 1005 stored removes 100, and 1250 stored turns the excess of 250 into
                // 300.
                removeDataNum = Math.Max(GetMinReleaseNum(maxBufferNum), dataToRemove);

                int ratio = 100; // 按 ratio 的整数倍移除
                if (removeDataNum / ratio * ratio < removeDataNum)
                    removeDataNum = (removeDataNum / ratio + 1) * ratio;
            }
            return removeDataNum;
        }

        /// <summary>
        /// 计算可用空间
        /// </summary>
        /// <param name="maxBufferNum">缓冲区最大数据条数</param>
        /// <param name="currentDataNum">当前数据条数</param>
        /// <param name="reserveDataIndex">自动释放空间</param>
        /// <returns>可用空间</returns>
        public static int CalcAvailableCapacity(int maxBufferNum, int currentDataNum, int reserveDataIndex)
        {
            int availableCapacity = int.MaxValue;
            // A negative reserveDataIndex means no limit, and a reserve below the tenth floor is
            // not counted. With max 1000 and 900 stored, reserve 50 gives 100 and reserve 200
            // gives 300.
            if (reserveDataIndex >= 0)
            {
                int minReleaseNum = GetMinReleaseNum(maxBufferNum);
                if (reserveDataIndex < minReleaseNum)
                {
                    availableCapacity = maxBufferNum - currentDataNum;
                }
                else
                {
                    availableCapacity = maxBufferNum - currentDataNum + reserveDataIndex;
                }
            }

            return availableCapacity;
        }

        /// <summary>
        /// 获取系统保留数据个数
        /// </summary>
        /// <param name="maxBufferNum">缓冲区最大数据条数</param>
        /// <returns></returns>
        static private int GetMinReleaseNum(int maxBufferNum)
        {
            return maxBufferNum / 10;
        }
    }
}
