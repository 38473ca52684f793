/*
 * xUnit tests that load MarketStructure at its defaults and run it through Chart.Run on the first
 * bars of the example CSV. They capture the console to compare the printed pivots and structures,
 * then check the per-bar state plots and the drawn objects. Run can also turn the data upside
 * down, and the states must then come out negated.
 */
using System;
using System.IO;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.ixvivik_studio;
using Xunit;

public class MarketStructureTests
{
    /// <summary>
    /// The path is relative to the test's working directory, four folders above it.
    /// </summary>
    const string BarsFile = "../../../../example/bars.csv";
    /// <summary>
    /// The expected states for 30 bars: zero until the first structure on bar 7.
    /// </summary>
    static readonly int[] MinorStates = { 0, 0, 0, 0, 0, 0, 0, 2, 3, 3, 3, 3, 3, 3, -1, -3, -3, 1, 3, 3, 3, 3, 3, -1, -3, -3, -3, -3, -2, -3 };
    static readonly int[] MajorStates = { 0, 0, 0, 0, 0, 0, 0, 2, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 2, 3, 3, 3, 3, 3, -1, -3, -3, -3, -2, -3 };

    static MarketStructure Load()
    {
        MarketStructure indicator = new MarketStructure();
        indicator.SetState(State.SetDefaults);
        return indicator;
    }

    // Upside down for sign -1.
    static string[] Run(MarketStructure indicator, int count, int sign)
    {
        Bars bars = Program.ReadBars(BarsFile), run = new Bars();
        for (int bar = 0; bar < count; bar++)
            run.Add(0, sign > 0 ? bars.GetHigh(bar) : -bars.GetLow(bar), sign > 0 ? bars.GetLow(bar) : -bars.GetHigh(bar), sign * bars.GetClose(bar));
        StringWriter output = new StringWriter();
        // The stub's output goes to the console, so redirecting it captures the printed pivots and
        // structures; the redirect is not undone.
        Console.SetOut(output);
        Chart.Run(indicator, run);
        return output.ToString().Trim().Split(Environment.NewLine);
    }

    static int[] States(Series<double> plot, int sign)
    {
        // Multiplying by sign lets the upside-down run be compared with the same arrays.
        return Enumerable.Range(0, 30).Select(bar => sign * (int)plot.GetValueAt(bar)).ToArray();
    }

    [Fact]
    public void LoadingSetsTheDefaultsAndPlotsButTheLicenceIsRefused()
    {
        MarketStructure indicator = Load();

        Assert.True(indicator.IsOverlay && indicator.DrawWeakSwings);
        Assert.Equal(2, indicator.Values.Count);
        Assert.Equal("Market Structure: the licence server refused vendor ixvivikstudio, product MarketStructure "
            + "(https://indicators.example/, support@indicators.example)", indicator.LicenseError);
    }

    [Fact]
    public void ThirtyBarsGiveTheirStructureAndItsMirrorUpsideDown()
    {
        MarketStructure indicator = Load(), upsideDown = Load();

        Assert.Equal(new[]
        {
            "1 ::: Major LL 0 @ 99 Threshold @ 101", "7 ::: Minor BULL_BOS 105 @ 3", "7 ::: Major BULL_BOS 105 @ 3",
            "7 ::: Major HH 3 @ 105 Threshold @ 0", "7 ::: Major HL 5 @ 99.5 Threshold @ 0", "14 ::: Minor BEAR_CHOCH 103 @ 10",
            "17 ::: Minor BULL_CHOCH 107 @ 12", "18 ::: Major BULL_BOS 108 @ 8", "18 ::: Major HH 8 @ 108 Threshold @ 0",
            "18 ::: Major HL 15 @ 101 Threshold @ 0", "23 ::: Minor BEAR_CHOCH 104.5 @ 20", "24 ::: Major BEAR_CHOCH 101 @ 15",
            "24 ::: Major HH 18 @ 109 Threshold @ 0", "28 ::: Minor BEAR_BOS 99 @ 25", "28 ::: Major BEAR_BOS 99 @ 25",
            "28 ::: Major LL 25 @ 99 Threshold @ 0", "28 ::: Major LH 27 @ 102 Threshold @ 0",
        }, Run(indicator, 30, 1));
        Assert.Equal(MinorStates, States(indicator.MinorState, 1));
        Assert.Equal(MajorStates, States(indicator.MajorState, 1));
        // Upside down, the low 99 at bar 0 becomes the high -99, so the first pivot has the
        // opposite type.
        Assert.Equal("1 ::: Major HH 0 @ -99 Threshold @ -101", Run(upsideDown, 30, -1)[0]);
        Assert.Equal(MinorStates, States(upsideDown.MinorState, -1));
        Assert.Equal(MajorStates, States(upsideDown.MajorState, -1));
    }

    [Fact]
    public void TheChartShowsPivotsStructuresAndWeakSwings()
    {
        MarketStructure indicator = Load(), first14 = Load();
        Run(indicator, 30, 1);
        Run(first14, 14, 1);

        // Except leaves the expected lines that were not drawn, so an empty result means every one
        // was drawn.
        Assert.Empty(new[]
        {
            "MinorPivot12: LL 29@97 - 29@97, DimGray", "MinorStructure12: 12@107 - 17@107, DimGray", "MinorStructureText12: CHoCH 14@107 - 14@107, DimGray",
            "MajorPivot6: LL 25@99 - 25@99, White", "MajorStructure8: 8@108 - 18@108, White", "MajorStructureText8: BOS 13@108 - 13@108, White",
        }.Except(indicator.DrawObjects.Values.Select(drawn => drawn.ToString())));
        Assert.Equal(39, indicator.DrawObjects.Count);
        // The run stops at bar 13, and the weak swing high line from bar 8 ends there.
        Assert.Equal("WeakSwingHigh: 8@108 - 13@108, White", first14.DrawObjects["WeakSwingHigh"].ToString());
    }

    [Fact]
    public void NothingIsDrawnWithTheDrawSettingsOff()
    {
        MarketStructure indicator = Load();
        indicator.DrawMinorStructure = indicator.DrawMajorStructure = indicator.DrawWeakSwings = false;
        Run(indicator, 30, 1);

        // With all three draw settings off, the run draws nothing.
        Assert.Empty(indicator.DrawObjects);
    }
}
