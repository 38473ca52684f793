// A stand-in for the NinjaTrader 8 platform, a Windows (WPF) host program that no registry serves:
// only what the indicator and the example call, under NinjaTrader's own names and namespaces.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;

namespace System.Windows
{
    public enum TextAlignment { Center }
}

namespace System.Windows.Media
{
    public class Brush
    {
        public readonly string Name;
        public Brush(string name) { this.Name = name; }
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
        public Brush Brush;
        public DashStyleHelper DashStyleHelper;
        public float Width;

        public Stroke(Brush brush, float width) : this(brush, DashStyleHelper.Solid, width) { }

        public Stroke(Brush brush, DashStyleHelper dashStyleHelper, float width)
        {
            this.Brush = brush;
            this.DashStyleHelper = dashStyleHelper;
            this.Width = width;
        }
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
        /// <summary>
        /// The family and size are dropped here, while NinjaTrader's SimpleFont keeps them.
        /// </summary>
        public SimpleFont(string family, double size) { }
    }
}

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Right }

    public static class Chart
    {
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
        readonly List<double[]> _bars = new List<double[]>();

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
        /// <summary>
        /// Every message goes to the console and printTo is ignored, while NinjaTrader sends it to
        /// the chosen Output window tab.
        /// </summary>
        public static void Process(string text, PrintTo printTo) { Console.WriteLine(text); }
    }
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
    // What it was given, bars ago turned into bar indexes, as one line.
    public class DrawingTool
    {
        readonly string _line;

        internal DrawingTool(NinjaScriptBase owner, string tag, string text, int startBarsAgo, double startY, int endBarsAgo, double endY, Brush brush)
        {
            this._line = string.Format("{0}: {1}{2}@{3} - {4}@{5}, {6}", tag, text, owner.CurrentBar - startBarsAgo, startY,
                owner.CurrentBar - endBarsAgo, endY, brush.Name);
            owner.DrawObjects[tag] = this;
        }

        public override string ToString() { return this._line; }
    }

    public static class Draw
    {
        /// <summary>
        /// isAutoScale, the dash style and the width are ignored here, while NinjaTrader draws the
        /// line with them.
        /// </summary>
        public static DrawingTool Line(NinjaScriptBase owner, string tag, bool isAutoScale, int startBarsAgo, double startY, int endBarsAgo,
            double endY, Brush brush, DashStyleHelper dashStyle, int width)
        {
            return new DrawingTool(owner, tag, "", startBarsAgo, startY, endBarsAgo, endY, brush);
        }

        /// <summary>
        /// The font, alignment, pixel offset, outline, area brush and opacity are ignored here,
        /// while NinjaTrader draws the text with them.
        /// </summary>
        public static DrawingTool Text(NinjaScriptBase owner, string tag, bool isAutoScale, string text, int barsAgo, double y, int yPixelOffset,
            Brush textBrush, SimpleFont font, TextAlignment alignment, Brush outlineBrush, Brush areaBrush, int areaOpacity)
        {
            return new DrawingTool(owner, tag, text + " ", barsAgo, y, barsAgo, y, textBrush);
        }
    }
}

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, DataLoaded }
    public enum Calculate { OnBarClose }
    public enum PrintTo { OutputTab1 }

    public class Series<T>
    {
        readonly NinjaScriptBase _owner;
        readonly Dictionary<int, T> _values = new Dictionary<int, T>();

        public Series(NinjaScriptBase owner) { this._owner = owner; }
        /// <summary>
        /// There is only a setter, while NinjaTrader's Series&lt;T&gt; indexer also reads the value
        /// so many bars ago.
        /// </summary>
        public T this[int barsAgo] { set { this._values[this._owner.CurrentBar - barsAgo] = value; } }
        public T GetValueAt(int barIndex) { return this._values[barIndex]; }
    }

    public abstract class NinjaScriptBase
    {
        public readonly Dictionary<string, DrawingTool> DrawObjects = new Dictionary<string, DrawingTool>();
        public State State { get; private set; }
        public int CurrentBar { get; private set; }

        public void RemoveDrawObject(string tag) { this.DrawObjects.Remove(tag); }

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
        public string LicenseError { get; private set; }

        /// <summary>
        /// The brush and name are ignored, while NinjaTrader's AddPlot gives the new plot both.
        /// </summary>
        protected void AddPlot(Brush brush, string name) { this.Values.Add(new Series<double>(this)); }

        // The licence server, a stand-in, always refuses.
        protected void VendorLicense(string vendor, string product, string url, string email)
        {
            this.LicenseError = string.Format("{0}: the licence server refused vendor {1}, product {2} ({3}, {4})", this.Name, vendor, product, url, email);
        }
    }
}
