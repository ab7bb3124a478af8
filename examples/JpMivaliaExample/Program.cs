using System;
using System.IO;
using jp.mivalia.dp3x;
using jp.mivalia.qualator.gpsutils;

// Converts a .mivalia log to .dp3x, analyses it against the courses of a poi.dat and writes the
// report (<prefix>.js, <prefix>.pdf, <prefix>index.html) of each run on a known course.
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: JpMivaliaExample <file.mivalia> <poi.dat> <output folder>");
            return 2;
        }
        string log = Path.GetFullPath(args[0]), poi = Path.GetFullPath(args[1]), outDir = Path.GetFullPath(args[2]);
        Directory.CreateDirectory(outDir);
        // 002 reads poi.dat from the current directory and writes the report there.
        if (!string.Equals(poi, Path.Combine(outDir, "poi.dat"))) File.Copy(poi, Path.Combine(outDir, "poi.dat"), true);
        Environment.CurrentDirectory = outDir;
        // The library prints its debug trace on the console: keep it in debug.txt instead.
        TextWriter console = Console.Out;
        var debug = new StreamWriter(Path.Combine(outDir, "debug.txt"));
        Console.SetOut(debug);

        string dp3x = Path.Combine(outDir, Path.GetFileNameWithoutExtension(log) + ".dp3x");
        Dp3xManager.convertDp3ToDp3x(log, dp3x);
        console.WriteLine("converted: {0} ({1} bytes)", dp3x, new FileInfo(dp3x).Length);

        var la = new LaplaceAnalyzer(dp3x);
        la.setIsColor(true);
        la.splitDp3ByStopAndGo(20, 20);
        java.util.ArrayList runs = la.getOutputBaseNames();
        if (runs.size() > 0) LaplaceAnalyzer.writeResultToFile(la);
        debug.Close();
        Console.SetOut(console);
        if (runs.size() == 0)
        {
            Console.WriteLine("no run on a course of poi.dat: nothing to report");
            return 1;
        }
        for (int i = 0; i < runs.size(); i++)
        {
            string prefix = (string)runs.get(i);
            Console.WriteLine("run {0} on {1}: {2}", i + 1, prefix.Substring(0, prefix.IndexOf('-')), prefix);
            foreach (string f in new[] { prefix + ".js", prefix + ".pdf", prefix + "index.html" })
                Console.WriteLine("  {0} ({1} bytes)", Path.Combine(outDir, f), File.Exists(f) ? new FileInfo(f).Length : 0);
        }
        return 0;
    }
}
