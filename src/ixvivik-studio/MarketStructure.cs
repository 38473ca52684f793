/*
 * Marks swing pivots and structure breaks on the price chart in two tiers, minor and major, and
 * exposes each tier's current state as a hidden plot value. When data loads, one MS object is
 * built over the primary bar series. On each closed bar, OnBarUpdate passes it the bar index,
 * copies its MinorState and MajorState integers into the two series, and then redraws labels and
 * lines from MS's pivot and structure lists. Pivot and structure codes are signed: positive for
 * highs or bullish, negative for lows or bearish. The drawing helpers use that sign to put text
 * above or below price. Drawing tags are built from tier names and bar or list indexes, so
 * redrawing with the same tag replaces the earlier object.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.ixvivik_studio
{
    public partial class MarketStructure : Indicator
    {
        /// <summary>
        /// Pivot codes. The sign separates highs (positive) from lows (negative), and
        /// LastUpperMajorPivot, LastLowerMajorPivot, the Get*MinorPivot scans and DrawLabel all
        /// test it. A magnitude of 2 marks a higher high or a lower low.
        /// </summary>
        const int LH = 1;
        const int HH = 2;
        const int HL = -1;
        const int LL = -2;

        /// <summary>
        /// Structure codes use the same sign rule: magnitude 2 is a break of structure and 1 a
        /// change of character. StructureTypeToString has no case for the ±3 values, so they print
        /// as "-".
        /// </summary>
        const int BULL = 3;
        const int BULL_BOS  = 2;
        const int BULL_CHOCH = 1;

        const int BEAR = -3;
        const int BEAR_BOS  = -2;
        const int BEAR_CHOCH = -1;

        #region Variables
        /// <summary>
        /// Created only in the DataLoaded state, so OnBarUpdate relies on that state having run
        /// first.
        /// </summary>
        MS _ms = null;
        #endregion

        #region Properties

        /// <summary>
        /// Returns plot 0, the first AddPlot call. It holds MS.MinorState for each bar. The plot is
        /// transparent but still shown in the Data Box.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> MinorState
        {
            get { return Values[0]; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> MajorState
        {
            get { return Values[1]; }
        }

        [Display(GroupName = "Parameters", Order = 20, Name = "Draw Minor Structure")]
        public bool DrawMinorStructure {get;set;}

        [Display(GroupName = "Parameters", Order = 21, Name = " > Text Font")]
        public SimpleFont MinorTextFont { get; set; }

        /// <summary>
        /// A Brush cannot be XML-serialized directly, so it is ignored here and saved through the
        /// string property below.
        /// </summary>
        [XmlIgnore]
        [Display(GroupName = "Parameters", Order = 22, Name = " > Text Color")]
        public System.Windows.Media.Brush MinorTextColor { get; set; }

        /// <summary>
        /// Persists MinorTextColor as a string by converting in both directions with the platform's
        /// Serialize helpers.
        /// </summary>
        [Browsable(false)]
        public string MinorTextColorSerialize
        {
            get { return Serialize.BrushToString(MinorTextColor); }
            set { MinorTextColor = Serialize.StringToBrush(value); }
        }

        [Display(GroupName = "Parameters", Order = 23, Name = " > Line Style")]
        public Stroke MinorStructureLineStyle { get; set; }


        [Display(GroupName = "Parameters", Order = 30, Name = "Draw Major Structure")]
        public bool DrawMajorStructure {get;set;}

        [Display(GroupName = "Parameters", Order = 31, Name = " > Text Font")]
        public SimpleFont MajorTextFont { get; set; }

        [XmlIgnore]
        [Display(GroupName = "Parameters", Order = 32, Name = " > Text Color")]
        public System.Windows.Media.Brush MajorTextColor { get; set; }

        [Browsable(false)]
        public string MajorTextColorSerialize
        {
            get { return Serialize.BrushToString(MajorTextColor); }
            set { MajorTextColor = Serialize.StringToBrush(value); }
        }

        [Display(GroupName = "Parameters", Order = 33, Name = " > Line Style")]
        public Stroke MajorStructureLineStyle { get; set; }

        [Display(GroupName = "Parameters", Order = 40, Name = "Draw Weak Swings")]
        public bool DrawWeakSwings { get; set; }

        /// <summary>
        /// Shared by both weak swing lines in DrawWeakSwing.
        /// </summary>
        [Display(GroupName = "Parameters", Order = 41, Name = " > Line Style")]
        public Stroke WeakSwingsLineStyle { get; set; }
        #endregion



        /// <summary>
        /// A swing point. BarIdx is an absolute bar number, which DrawLine turns into bars-ago with
        /// CurrentBar - barIdx. IsFixed is not set by the constructor, so it starts as false.
        /// </summary>
        private class Pivot
        {

            public int Type;
            public int BarIdx;
            public double Price;
            public double Threshold;
            public bool IsFixed;

            public Pivot(int type, int barIdx, double price, double threshold)
            {
                this.Type = type;
                this.BarIdx = barIdx;
                this.Price = price;
                this.Threshold = threshold;
            }

            public override string ToString()
            {
                return string.Format("{0} {1} @ {2} Threshold @ {3}", PivotTypeToString(this.Type), this.BarIdx, this.Price, this.Threshold);
            }
        }

        #region Classes
        /// <summary>
        /// A broken level drawn as a horizontal line at Value from StartIdx. DrawStructure draws it
        /// only on the bar whose index equals EndIdx.
        /// </summary>
        private class Structure
        {
            public int Type;
            public double Value;
            public int StartIdx;
            public int EndIdx;

            public override string ToString()
            {
                return string.Format("{0} {1} @ {2}", StructureTypeToString(this.Type), Value, StartIdx);
            }
        }
        #endregion


        /// <summary>
        /// Any code outside the four pivot values, including 0, maps to "-".
        /// </summary>
        static string  PivotTypeToString(int type) {
            switch (type) {
                case HH: return "HH";
                case LH: return "LH";
                case HL: return "HL";
                case LL: return "LL";
                default: return "-";
            }
        }

        static string StructureTypeToString(int type) {
            switch (type) {
                case BULL_BOS:  return "BULL_BOS";
                case BULL_CHOCH: return "BULL_CHOCH";
                case BEAR_BOS: return "BEAR_BOS";
                case BEAR_CHOCH: return "BEAR_CHOCH";
                default: return "-";
            }
        }
 
        private partial class MS
        {
            private Bars _bars = null;
            /// <summary>
            /// Lists are kept oldest first: the backward scans and the Count-1, Count-2 lookups
            /// treat the last element as the newest.
            /// </summary>
            public List<Pivot> MinorPivots = new List<Pivot>();
            public List<Pivot> MajorPivots = new List<Pivot>();
            public List<Structure> MinorStructures = new List<Structure>();
            public List<Structure> MajorStructures = new List<Structure>();
 


            /// <summary>
            /// Null means there is no weak swing, and DrawWeakSwing then removes its line.
            /// </summary>
            public Pivot WeakSwingHigh = null;
            public Pivot WeakSwingLow = null;

            /// <summary>
            /// Both states start at 0 and are copied into the plots after every Update.
            /// </summary>
            public int MinorState = 0;
            public int MajorState = 0;

            private bool _init = false;
            private double _initHigh = 0;
            private double _initLow = 0;
            private int _initBarIdx = 0;

            /// <summary>
            /// Walks back from the newest major pivot and returns the first high (a positive code).
            /// It returns null if the list is empty or holds only lows.
            /// </summary>
            private Pivot LastUpperMajorPivot
            {
                get
                {
                    int idx = this.MajorPivots.Count - 1;

                    while (idx >= 0)
                    {
                        if (this.MajorPivots[idx].Type > 0)
                            return this.MajorPivots[idx];
                        idx--;
                    }

                    return null;
                }
            }

            private Pivot LastLowerMajorPivot
            {
                get
                {
                    int idx = this.MajorPivots.Count - 1;

                    while (idx >= 0)
                    {
                        if (this.MajorPivots[idx].Type < 0 )
                            return this.MajorPivots[idx];
                        idx--;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Scans minor pivots from newest to oldest and stops at the first one at or before
            /// fromIdx, so only bars strictly after fromIdx count. It keeps the lowest low; the
            /// strict &lt; means a tie keeps the newer pivot. It returns a copy with a zero
            /// threshold, leaving MinorPivots unchanged. It is then reclassified against the
            /// second-last major pivot. For example, with that pivot at 100, a low at 98 becomes
            /// LL, and 100 or 101 becomes HL. With fewer than two major pivots, the result is
            /// always LL.
            /// </summary>
            private Pivot GetLowestMinorPivot(int fromIdx)
            {
                double minPrice = double.MaxValue;
                Pivot p = null;

                for (int i = this.MinorPivots.Count - 1; i >= 0; i--)
                {
                    if (this.MinorPivots[i].BarIdx <= fromIdx)
                        break;
                    if (this.MinorPivots[i].Type < 0)
                    {
                        if (this.MinorPivots[i].Price < minPrice)
                        {
                            minPrice = this.MinorPivots[i].Price;
                            p = new Pivot(this.MinorPivots[i].Type, this.MinorPivots[i].BarIdx, this.MinorPivots[i].Price, 0);
                        }
                    }
                }

                if (p != null)
                    p.Type = (this.MajorPivots.Count < 2 ? LL :  (p.Price < this.MajorPivots[this.MajorPivots.Count - 2].Price ? LL : HL));
                
                return p;
            }

            /// <summary>
            /// Mirror of GetLowestMinorPivot for highs. With the second-last major pivot at 100, a
            /// high at 102 becomes HH, and 100 or 99 becomes LH. With fewer than two major pivots,
            /// the result is HH.
            /// </summary>
            private Pivot GetHighestMinorPivot(int fromIdx)
            {

                Pivot p = null;
                double maxPrice = double.MinValue;
 

                for (int i = this.MinorPivots.Count - 1; i >= 0; i--)
                {
                    if (this.MinorPivots[i].BarIdx <= fromIdx)
                        break;

                    if (this.MinorPivots[i].Type > 0)
                    {
                        if (this.MinorPivots[i].Price > maxPrice)
                        {
                            maxPrice = this.MinorPivots[i].Price;
                            p = new Pivot(this.MinorPivots[i].Type, this.MinorPivots[i].BarIdx, this.MinorPivots[i].Price, 0);
                        }
                    }
                }

                if (p != null)
                    p.Type = (this.MajorPivots.Count < 2 ? HH : (p.Price > this.MajorPivots[this.MajorPivots.Count - 2].Price ? HH : LH));

                return p;
            }

            /// <summary>
            /// Writes "barIdx ::: text" to the first output tab.
            /// </summary>
            private void Print(int barIdx, string text)
            {
                NinjaTrader.Code.Output.Process(string.Format("{0} ::: {1}", barIdx, text), PrintTo.OutputTab1);
            }
 
            #region Update MinorState
            /// <summary>
            /// These index from the end of MinorPivots, so they need at least two or three entries,
            /// or the list indexer throws.
            /// </summary>
            bool StartsAtSecondLastMinorPivot(Structure m) { return m.StartIdx == MinorPivots[MinorPivots.Count - 2].BarIdx; }
            bool StartsAtThirdLastMinorPivot(Structure m) { return m.StartIdx == MinorPivots[MinorPivots.Count - 3].BarIdx; }
 
            #endregion
 
            #region Update Major State
            /// <summary>
            /// Dereferences the weak swing, so it must not be null when called.
            /// </summary>
            bool StartsAtWeakSwingHigh(Structure m) { return m.StartIdx == WeakSwingHigh.BarIdx; }

            bool StartsAtWeakSwingLow(Structure m) { return m.StartIdx == WeakSwingLow.BarIdx; }

            /// <summary>
            /// Needs at least one major pivot.
            /// </summary>
            bool StartsAtLastMajorPivot(Structure m) { return m.StartIdx == MajorPivots[MajorPivots.Count - 1].BarIdx; }
            #endregion
             
 
            
 
 
        }

        #region Misc
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = "=== Market Structure ===\nPure price action, dual-tier (Minor + Major) swing detection, BOS/CHoCH\nhttps://indicators.example";
                Name = "Market Structure";
                // OnBarUpdate runs once per completed bar, so MS sees each bar index exactly once.
                Calculate = Calculate.OnBarClose;
                IsOverlay = true;
                DisplayInDataBox = true;
                DrawOnPricePanel = true;
                DrawHorizontalGridLines = true;
                DrawVerticalGridLines = true;
                PaintPriceMarkers = true;
                ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
                IsSuspendedWhileInactive = true;
                ShowTransparentPlotsInDataBox = true;

                // Registers this indicator's license check with the platform.
                VendorLicense("ixvivikstudio", "MarketStructure", "https://indicators.example/", "support@indicators.example");

                #region Parameters
                DrawMinorStructure = true;
                MinorTextFont = new SimpleFont("Arial", 10);
                MinorTextColor = System.Windows.Media.Brushes.DimGray;
                MinorStructureLineStyle = new Stroke(System.Windows.Media.Brushes.DimGray, 1);

                DrawMajorStructure = true;
                MajorTextFont = new SimpleFont("Arial", 12);
                MajorTextColor = System.Windows.Media.Brushes.White;
                MajorStructureLineStyle = new Stroke(System.Windows.Media.Brushes.White, 2);

                DrawWeakSwings = true;
                WeakSwingsLineStyle = new Stroke(System.Windows.Media.Brushes.White, DashStyleHelper.Solid, 1);
                #endregion
 

                // Plot order fixes the indexes: Values[0] is Minor State and Values[1] is Major
                // State.
                AddPlot(System.Windows.Media.Brushes.Transparent, "Minor State");
                AddPlot(System.Windows.Media.Brushes.Transparent, "Major State");

            }
            else if (State == State.DataLoaded)
                _ms = new MS(BarsArray[0]);
        }
        #endregion

        protected override void OnBarUpdate()
        {
            // MS must advance before the states are copied and the drawings made, so both reflect
            // this bar.
            _ms.Update(CurrentBar);
            MinorState[0] = this._ms.MinorState;
            MajorState[0] = this._ms.MajorState;

            if (DrawMinorStructure)
                DrawStructure("Minor", _ms.MinorPivots, _ms.MinorStructures, MinorTextFont, MinorTextColor, MinorStructureLineStyle);
            if (DrawMajorStructure)
                DrawStructure("Major", _ms.MajorPivots, _ms.MajorStructures, MajorTextFont, MajorTextColor, MajorStructureLineStyle);
            if (DrawWeakSwings)
            {
                DrawWeakSwing("WeakSwingHigh", _ms.WeakSwingHigh);
                DrawWeakSwing("WeakSwingLow", _ms.WeakSwingLow);
            }
        }

        /// <summary>
        /// Relabels only the last two pivots on each bar. Tags use the list index, so a pivot whose
        /// type changes gets its label replaced, while older labels stay as drawn. Structures are
        /// tagged by StartIdx, so each tier holds one line and one label per start bar.
        /// </summary>
        void DrawStructure(string tier, List<Pivot> pivots, List<Structure> structures, SimpleFont font, Brush color, Stroke line)
        {
            for (int i = Math.Max(0, pivots.Count - 2); i < pivots.Count; i++)
                DrawLabel(tier + "Pivot" + i, PivotTypeToString(pivots[i].Type), pivots[i].BarIdx, pivots[i].Price, pivots[i].Type, font, color);

            foreach (Structure s in structures.Where(s => s.EndIdx == CurrentBar))
            {
                DrawLine(tier + "Structure" + s.StartIdx, s.StartIdx, s.Value, line);
                // The label sits at the midpoint bar with integer division. For example, start 100
                // and end 110 gives 105, and start 100 and end 111 also gives 105.
                DrawLabel(tier + "StructureText" + s.StartIdx, s.Type == BULL_BOS || s.Type == BEAR_BOS ? "BOS" : "CHoCH", (s.StartIdx + s.EndIdx) / 2, s.Value, s.Type, font, color);
            }
        }

        void DrawWeakSwing(string tag, Pivot p)
        {
            // RemoveDrawObject clears a line drawn on an earlier bar once that swing no longer
            // exists.
            if (p == null)
                RemoveDrawObject(tag);
            else
                DrawLine(tag, p.BarIdx, p.Price, WeakSwingsLineStyle);
        }

        void DrawLine(string tag, int barIdx, double price, Stroke line)
        {
            // Converts the absolute bar to bars-ago: with CurrentBar 500 and barIdx 480 the line
            // starts 20 bars back and runs flat to the current bar at the same price. The width is
            // truncated to int, so 1.5 becomes 1.
            Draw.Line(this, tag, false, CurrentBar - barIdx, price, 0, price, line.Brush, line.DashStyleHelper, (int)line.Width);
        }

        void DrawLabel(string tag, string text, int barIdx, double price, int type, SimpleFont font, Brush color)
        {
            // Shifts the text 10 pixels up for positive codes and down for negative or zero codes.
            // The transparent outline and area with opacity 0 leave no box around the text.
            Draw.Text(this, tag, false, text, CurrentBar - barIdx, price, type > 0 ? 10 : -10, color, font, System.Windows.TextAlignment.Center,
                Brushes.Transparent, Brushes.Transparent, 0);
        }
    }
}
