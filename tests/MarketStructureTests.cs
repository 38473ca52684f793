using System;
using System.IO;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.ixvivik_studio;
using Xunit;

// The indicator as the chart drives it: SetDefaults, where the licence server refuses, then Chart.Run.
public class MarketStructureTests
{
    static readonly string BarsFile = Path.Combine(AppContext.BaseDirectory, "bars.csv");

    static MarketStructure Load()
    {
        MarketStructure indicator = new MarketStructure();
        indicator.SetState(State.SetDefaults);
        return indicator;
    }

    static string[] Run(MarketStructure indicator, Bars bars)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Chart.Run(indicator, bars);
        Console.SetOut(console);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    static int[] States(Series<double> plot)
    {
        return Enumerable.Range(0, 30).Select(bar => (int)plot.GetValueAt(bar)).ToArray();
    }

    [Fact]
    public void LoadingSetsTheDefaultsAndPlotsButTheLicenceIsRefused()
    {
        MarketStructure indicator = Load();

        Assert.True(indicator.IsOverlay && indicator.DrawMinorStructure && indicator.DrawMajorStructure && indicator.DrawWeakSwings);
        Assert.Equal("DimGray", indicator.MinorTextColorSerialize);
        Assert.Equal(2, indicator.Values.Count);
        Assert.Equal("Market Structure: the licence server refused vendor ixvivikstudio, product MarketStructure "
            + "(https://indicators.example/, support@indicators.example)", indicator.LicenseError);
        Assert.Equal(1, Program.Main(new[] { BarsFile }));
        Assert.Equal(2, Program.Main(new[] { BarsFile + ".missing" }));
    }

    [Fact]
    public void ThirtyBarsGiveTheirStructure()
    {
        MarketStructure indicator = Load();

        Assert.Equal(new[]
        {
            "1 ::: Major LL 0 @ 99 Threshold @ 101",
            "7 ::: Minor BULL_BOS 105 @ 3",
            "7 ::: Major BULL_BOS 105 @ 3",
            "7 ::: Major HH 3 @ 105 Threshold @ 0",
            "7 ::: Major HL 5 @ 99.5 Threshold @ 0",
            "14 ::: Minor BEAR_CHOCH 103 @ 10",
            "17 ::: Minor BULL_CHOCH 107 @ 12",
            "18 ::: Major BULL_BOS 108 @ 8",
            "18 ::: Major HH 8 @ 108 Threshold @ 0",
            "18 ::: Major HL 15 @ 101 Threshold @ 0",
            "23 ::: Minor BEAR_CHOCH 104.5 @ 20",
            "24 ::: Major BEAR_CHOCH 101 @ 15",
            "24 ::: Major HH 18 @ 109 Threshold @ 0",
            "28 ::: Minor BEAR_BOS 99 @ 25",
            "28 ::: Major BEAR_BOS 99 @ 25",
            "28 ::: Major LL 25 @ 99 Threshold @ 0",
            "28 ::: Major LH 27 @ 102 Threshold @ 0",
        }, Run(indicator, Program.ReadBars(BarsFile)));
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 2, 3, 3, 3, 3, 3, 3, -1, -3, -3, 1, 3, 3, 3, 3, 3, -1, -3, -3, -3, -3, -2, -3 },
            States(indicator.MinorState));
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 2, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 2, 3, 3, 3, 3, 3, -1, -3, -3, -3, -2, -3 },
            States(indicator.MajorState));
    }

    // Upside down, the bars start with a high and break a major high (bar 24): every state turns over.
    [Fact]
    public void MirroredBarsGiveTheMirroredStates()
    {
        Bars bars = Program.ReadBars(BarsFile), mirrored = new Bars();
        for (int bar = 0; bar < bars.Count; bar++)
            mirrored.Add(0, -bars.GetLow(bar), -bars.GetHigh(bar), -bars.GetClose(bar));
        MarketStructure indicator = Load(), upsideDown = Load();
        Run(indicator, bars);

        Assert.Contains("24 ::: Major BULL_CHOCH -101 @ 15", Run(upsideDown, mirrored));
        Assert.Equal(States(indicator.MinorState).Select(s => -s), States(upsideDown.MinorState));
        Assert.Equal(States(indicator.MajorState).Select(s => -s), States(upsideDown.MajorState));
    }
}
