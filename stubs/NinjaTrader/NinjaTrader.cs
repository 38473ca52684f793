// A stand-in for the NinjaTrader 8 platform, a Windows (WPF) host program that no registry serves:
// only what the indicator and the example call, under NinjaTrader's own names and namespaces.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;

namespace System.Windows.Media
{
    public class Brush
    {
        public Brush(string name) { this.Name = name; }
        public readonly string Name;
    }

    public static class Brushes
    {
        public static readonly Brush DimGray = new Brush("DimGray"), White = new Brush("White"), Transparent = new Brush("Transparent");
    }
}

namespace NinjaTrader.Gui
{
    public enum DashStyleHelper { Solid }

    public class Stroke
    {
        public Stroke(Brush brush, float width) : this(brush, DashStyleHelper.Solid, width) { }

        public Stroke(Brush brush, DashStyleHelper dashStyleHelper, float width)
        {
            this.Brush = brush;
            this.DashStyleHelper = dashStyleHelper;
            this.Width = width;
        }

        public Brush Brush;
        public DashStyleHelper DashStyleHelper;
        public float Width;
    }

    public static class Serialize
    {
        public static string BrushToString(Brush brush) { return brush.Name; }
        public static Brush StringToBrush(string name) { return new Brush(name); }
    }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont
    {
        public SimpleFont(string family, double size) { this.Family = family; this.Size = size; }
        public string Family;
        public double Size;
    }
}

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Right }

    public static class Chart
    {
        // Hands the bars to the indicator, then updates it once on each bar's close (Calculate.OnBarClose).
        public static void Run(Indicator indicator, Bars bars)
        {
            indicator.BarsArray = new[] { bars };
            indicator.SetState(State.DataLoaded);
            for (int bar = 0; bar < bars.Count; bar++)
                indicator.Update(bar);
        }
    }
}

namespace NinjaTrader.Data
{
    public class Bars
    {
        private readonly List<double[]> _bars = new List<double[]>();

        public int Count { get { return this._bars.Count; } }
        public void Add(double open, double high, double low, double close) { this._bars.Add(new[] { open, high, low, close }); }
        public double GetHigh(int barIndex) { return this._bars[barIndex][1]; }
        public double GetLow(int barIndex) { return this._bars[barIndex][2]; }
        public double GetClose(int barIndex) { return this._bars[barIndex][3]; }
    }
}

namespace NinjaTrader.Code
{
    public static class Output
    {
        // The Output window is standard output here.
        public static void Process(string text, PrintTo printTo) { Console.WriteLine(text); }
    }
}

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, DataLoaded }
    public enum Calculate { OnBarClose }
    public enum PrintTo { OutputTab1 }

    public class Series<T>
    {
        private readonly NinjaScriptBase _owner;
        private readonly Dictionary<int, T> _values = new Dictionary<int, T>();

        public Series(NinjaScriptBase owner) { this._owner = owner; }

        public T this[int barsAgo]
        {
            set { this._values[this._owner.CurrentBar - barsAgo] = value; }
        }

        public T GetValueAt(int barIndex)
        {
            T value;
            this._values.TryGetValue(barIndex, out value);
            return value;
        }
    }

    public abstract class NinjaScriptBase
    {
        public State State { get; private set; }
        public int CurrentBar { get; private set; }

        public void SetState(State state)
        {
            this.State = state;
            this.OnStateChange();
        }

        internal void Update(int bar)
        {
            this.CurrentBar = bar;
            this.OnBarUpdate();
        }

        protected virtual void OnStateChange() { }
        protected virtual void OnBarUpdate() { }
    }

    // The vendor's licence server: a stand-in that always refuses.
    internal static class LicenseServer
    {
        public static bool Grants(string vendor, string product) { return false; }
    }
}

namespace NinjaTrader.NinjaScript.Indicators
{
    public class Indicator : NinjaScriptBase
    {
        public readonly List<Series<double>> Values = new List<Series<double>>();
        public string Description, Name;
        public Calculate Calculate;
        public NinjaTrader.Gui.Chart.ScaleJustification ScaleJustification;
        public bool IsOverlay, DisplayInDataBox, DrawOnPricePanel, DrawHorizontalGridLines, DrawVerticalGridLines,
            PaintPriceMarkers, IsSuspendedWhileInactive, ShowTransparentPlotsInDataBox;

        public Bars[] BarsArray { get; internal set; }

        // The licence server's refusal, as one line.
        public string LicenseError { get; private set; }

        protected void AddPlot(Brush brush, string name) { this.Values.Add(new Series<double>(this)); }

        protected void VendorLicense(string vendor, string product, string url, string email)
        {
            if (!LicenseServer.Grants(vendor, product))
                this.LicenseError = string.Format("{0}: the licence server refused vendor {1}, product {2} ({3}, {4})",
                    this.Name, vendor, product, url, email);
        }
    }
}
