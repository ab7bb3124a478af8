/*
 * Loads a .mivalia log through the shared AnalyzeVm and prints its start time, sample count, trip
 * time and distance. It then splits the log into laps at the non-blank lines of the .dvp file and
 * prints each lap with its sector times, the best lap and the best-sectors total. The exit code is
 * 2 when arguments are missing, 1 when no lap is found and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using RenvaTec;
using RenvaTec.AppVm;

// Loads a .mivalia log and lists its laps against the timing lines of a waypoint.dvp file
// (lines "id,lonA,latA,lonB,latB" in degrees; id 0 is the start/finish line).
static class Program
{
    /// <summary>
    /// The format has no hours field, so an hour or more wraps round: 3,723,456 ms (1 h 2 min 3.456
    /// s) prints as 2:03.456.
    /// </summary>
    static string Time(float ms) => TimeSpan.FromMilliseconds(ms).ToString(@"m\:ss\.fff");

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: RenvaTecExample <file.mivalia> <lines.dvp>");
            return 2;
        }
        AnalyzeVm vm = AppSingleton.getInstance().analyzeVm;
        LoadItem item = vm.loadItem(Path.GetFullPath(args[0]));   // no bytes given: the file is read
        // orgUnixtimeMs is read as Unix milliseconds and shown at a fixed +9 h offset, whatever
        // the machine's own time zone is.
        var start = DateTimeOffset.FromUnixTimeMilliseconds((long)item.inner.orgUnixtimeMs).ToOffset(TimeSpan.FromHours(9));
        Console.WriteLine("{0}: {1} samples from {2:yyyy-MM-dd HH:mm:ss} (JST), {3}, {4:F0} m",
            Path.GetFileName(args[0]), item.inner.data.Count, start, Time(item.defaultScope.getTripTimeMs()), item.defaultScope.getTripDistanceMetric());

        var laps = item.getLaptimeScopeList(File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0).ToList());
        if (laps.Count == 0)
        {
            Console.WriteLine("no lap: the log does not cross the start line twice");
            return 1;
        }
        for (int i = 0; i < laps.Count; i++)
        {
            var lap = laps[i];
            Console.WriteLine("lap {0,2}: {1}  {2,7:F1} m  sectors {3}", i + 1, Time(lap.getTripTimeMs()), lap.getTripDistanceMetric(),
                string.Join(" ", lap.fromToInfo.subInfo.Select(s => Time(s.tripTimeMs))));
        }
        // OrderBy is a stable sort, so when two laps have equal times the earlier lap is reported
        // as best.
        var best = laps.OrderBy(l => l.getTripTimeMs()).First();
        Console.WriteLine("best: lap {0} {1}", laps.IndexOf(best) + 1, Time(best.getTripTimeMs()));
        // The best-sectors line is printed only when at least one lap has two or more sectors.
        int sectors = laps.Max(l => l.fromToInfo.subInfo.Count);
        if (sectors > 1)
        {
            Console.WriteLine("best sectors together: {0}", Time(item.getBestBestScope(laps, sectors).getTripTimeMs()));
        }
        return 0;
    }
}
