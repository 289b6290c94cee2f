/*
 * Reads a 2-byte signed integer per sample in the host's byte order, keeping the base class's
 * decimal-position handling.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    class ShortChannelData : ChannelData<short>
    {
        public ShortChannelData(TagInfo tagInfo,
          long originNo, DateTime originTime, double interval, int maxDataNum,
          bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override short ParseDataPart(byte[] buffer, ref int pos)
        {
            short data = BitConverter.ToInt16(buffer, pos);
            // The cursor moves by 2 so that the next field in the buffer starts right after this
            // value.
            pos += 2;

            return data;
        }
    }
}
