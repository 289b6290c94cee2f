/*
 * Reads a 4-byte signed integer per sample in the host's byte order, keeping the base class's
 * decimal-position handling.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.TypedChannelData
{
    class Int32ChannelData : ChannelData<int>
    {
        public Int32ChannelData(TagInfo tagInfo,
          long originNo, DateTime originTime, double interval, int maxDataNum,
          bool statusExist = true) :
            base(tagInfo, originNo, originTime, interval, maxDataNum, statusExist)
        {
        }

        protected override int ParseDataPart(byte[] buffer, ref int pos)
        {
            int data = BitConverter.ToInt32(buffer, pos);
            // The cursor moves by 4 so that the next field in the buffer starts right after this
            // value.
            pos += 4;

            return data;
        }
    }
}
