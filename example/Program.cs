/*
 * Reads bars from the CSV file named by the first argument, runs Market Structure at its defaults
 * over them, and prints each bar's close with its minor and major states, then every drawn object.
 * Exit code 2 means bad input and 1 a licence error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.ixvivik_studio;

// Does NinjaTrader's part: runs Market Structure on the bars of a CSV file.
public static class Program
{
    public static int Main(string[] args)
    {
        Bars bars;
        try
        {
            // A missing argument also throws here, so it gets the same usage message and exit code
            // 2 as an unreadable file.
            bars = ReadBars(args[0]);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("usage: example <bars.csv>: " + e.Message);
            return 2;
        }

        MarketStructure indicator = new MarketStructure();
        indicator.SetState(State.SetDefaults);
        if (indicator.LicenseError != null)
        {
            Console.Error.WriteLine(indicator.LicenseError);
            return 1;
        }

        Chart.Run(indicator, bars);
        for (int bar = 0; bar < bars.Count; bar++)
            Console.WriteLine("{0} {1} {2} {3}", bar, bars.GetClose(bar), indicator.MinorState.GetValueAt(bar), indicator.MajorState.GetValueAt(bar));
        foreach (object drawn in indicator.DrawObjects.Values)
            Console.WriteLine(drawn);
        return 0;
    }

    public static Bars ReadBars(string path)
    {
        Bars bars = new Bars();
        foreach (string line in File.ReadLines(path))
        {
            // The first field is skipped and the next four are read as open, high, low and close
            // with '.' decimals, as in "x,100,101,99,100.5". A header line throws and ends in the
            // usage message.
            double[] f = line.Split(',').Skip(1).Select(field => double.Parse(field, CultureInfo.InvariantCulture)).ToArray();
            bars.Add(f[0], f[1], f[2], f[3]);
        }
        return bars;
    }
}
