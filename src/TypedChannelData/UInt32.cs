/*
 * Reads a 4-byte unsigned integer per sample in the host's byte order, keeping the base class's
 * decimal-position handling.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    class UInt32ChannelData : ChannelData<UInt32>
    {
        public UInt32ChannelData(TagInfo tagInfo,
           long originNo, DateTime originTime, double interval, int maxDataNum,
           bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override UInt32 ParseDataPart(byte[] buffer, ref int pos)
        {
            UInt32 data = BitConverter.ToUInt32(buffer, pos);
            // The cursor moves by 4 so that the next field in the buffer starts right after this
            // value.
            pos += 4;

            return data;
        }
    }
}
