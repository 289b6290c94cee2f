/*
 * Reads one double per sample for a double-typed channel. BitConverter uses the host's byte order,
 * and both decimal-position transforms leave the value unchanged.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    internal class DoubleChannelData : ChannelData<double>
    {
        public DoubleChannelData(TagInfo tagInfo,
           long originNo, DateTime originTime, double interval, int maxDataNum,
           bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override double ParseDataPart(byte[] buffer, ref int pos)
        {
            double data = BitConverter.ToDouble(buffer, pos);
            // The cursor moves by 8 so that the next field starts right after this value.
            pos += 8;

            return data;
        }

        protected override double TransDataByDeciPos(double data)
        {
            return data;
        }

        protected override double RetransDataByDeciPos(double data)
        {
            return data;
        }
    }
}
