using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider.Tests
{
    /// <summary>
    /// Tags and scans that the tests feed to the providers.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// A normal status word without alarm bits.
        /// </summary>
        public const ushort Ok = 0;

        public static readonly DateTime Origin = new DateTime(2026, 12, 10, 8, 0, 0);

        public static TagInfo Tag(int dataType, int decimalPoint = 0)
        {
            return new TagInfo { dataType = dataType, channelInfo = new ChannelInfo { decimalPoint = decimalPoint } };
        }

        public static List<TagInfo> Tags(params int[] dataTypes)
        {
            return dataTypes.Select(t => Tag(t)).ToList();
        }

        /// <summary>
        /// One scan (or several scans back to back) from its parts, each part in its own binary type.
        /// </summary>
        public static byte[] Scan(params object[] parts)
        {
            // Parts are joined in argument order with no padding, so Scan(Ok, 11, Ok, 1.5f) is 2 +
            // 4 + 2 + 4 = 12 bytes.
            return parts.SelectMany(Bytes).ToArray();
        }

        /// <summary>
        /// The width comes from the boxed C# type, so a bare literal like 11 becomes a 4-byte int.
        /// Cast it to narrow the field; other types throw.
        /// </summary>
        private static byte[] Bytes(object part) => part switch
        {
            byte b => new[] { b },
            short s => BitConverter.GetBytes(s),
            ushort u => BitConverter.GetBytes(u),
            int i => BitConverter.GetBytes(i),
            uint u => BitConverter.GetBytes(u),
            float f => BitConverter.GetBytes(f),
            double d => BitConverter.GetBytes(d),
            _ => throw new ArgumentException(part.GetType().Name),
        };
    }
}
