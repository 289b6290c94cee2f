/*
 * Reads up to four positional arguments (wave type, channel count, min, max), using a default for
 * each one missing, and builds a generated provider from them. It then prints, for each channel,
 * two single samples, the min and max, and the average, and finally the provider's alarm hold.
 */
using System;
using System.Globalization;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;

namespace Example
{
    /// <summary>
    /// Generates a wave into a provider and prints what the library reads from it.
    /// Usage: dotnet run --project examples/Example [-- wave channels min max]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static void Main(string[] args)
        {
            // The wave name is matched case-insensitively; an unknown name makes Enum.Parse throw.
            var wave = args.Length > 0 ? Enum.Parse<DataProviderGenerator.WaveType>(args[0], true) : DataProviderGenerator.WaveType.Sin;
            int channelNum = args.Length > 1 ? int.Parse(args[1]) : 2;
            // Invariant culture makes "-1.5" parse with a dot whatever the machine locale.
            double min = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : -100;
            double max = args.Length > 3 ? double.Parse(args[3], CultureInfo.InvariantCulture) : 100;

            IDataProvider provider = new DataProviderGenerator().GenerateData(wave, channelNum, true, false, 0, new DateTime(2026, 1, 1), 1000, min, max, 0.1);

            // NextNo - 1 is printed as the last index, the same end bound later passed to
            // GetMinMax.
            Console.WriteLine("{0} wave, {1} channels, data {2}..{3}, range {4}..{5}", wave, provider.TagNum, provider.OriginNo, provider.NextNo - 1, min, max);
            for (int ch = 0; ch < provider.TagNum; ch++)
            {
                provider.GetData(ch, 90, out double at90, out DataStatus status, out byte alarm);
                // Only the status and alarm at index 90 are printed, so here they are discarded.
                provider.GetData(ch, 500, out double at500, out DataStatus _, out byte _);
                provider.GetMinMax(ch, 0, provider.NextNo - 1, out double chMin, out double chMax, out DataStatus _, out byte _);
                provider.GetAverage(ch, out int dataNum, out double average);
                Console.WriteLine("ch{0}: [90] {1:0.####} ({2}, alarm {3})  [500] {4:0.####}  min {5:0.####}  max {6:0.####}  average {7:0.####} of {8}",
                    ch, at90, status, alarm, at500, chMin, chMax, average, dataNum);
            }
            Console.WriteLine("alarm hold: {0}", provider.GetAlarmHold());
        }
    }
}
