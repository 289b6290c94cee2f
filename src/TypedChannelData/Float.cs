/*
 * Reads one single-precision float per sample with BitConverter in the host's byte order, and
 * widens it where the base class needs a double. The decimal-position transforms return values
 * unchanged.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    internal class FloatChannelData : ChannelData<float>
    {
        public FloatChannelData(TagInfo tagInfo,
            long originNo, DateTime originTime, double interval, int maxDataNum,
            bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override float ParseDataPart(byte[] buffer, ref int pos)
        {
            float data = BitConverter.ToSingle(buffer, pos);
            // The cursor moves by 4, the size of a float, so the next field starts right after it.
            pos += 4;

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
