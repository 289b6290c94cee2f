/*
 * Reads a 2-byte unsigned integer per sample in the host's byte order, keeping the base class's
 * decimal-position handling.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    class UShortChannelData : ChannelData<UInt16>
    {
        public UShortChannelData(TagInfo tagInfo,
          long originNo, DateTime originTime, double interval, int maxDataNum,
          bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override UInt16 ParseDataPart(byte[] buffer, ref int pos)
        {
            UInt16 data = BitConverter.ToUInt16(buffer, pos);
            // The cursor moves by 2 so that the next field in the buffer starts right after this
            // value.
            pos += 2;

            return data;
        }
    }
}
