/*
 * Reads a byte-typed boolean channel sample by sample. Any nonzero stored byte is normalized to 1,
 * and both decimal-position transforms return the value unchanged.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    internal class BoolChannelData : ChannelData<byte>
    {
        public BoolChannelData(TagInfo tagInfo, 
            long originNo, DateTime originTime, double interval, int maxDataNum,
            bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override byte ParseDataPart(byte[] buffer, ref int pos)
        {
            // A stored 5 reads as 1 and a stored 0 as 0. The cursor always moves by one byte.
            byte data = buffer[pos] > 0 ? (byte)1 : (byte)0;
            pos++;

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
