using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Data;

namespace NinjaTrader.NinjaScript.Indicators.ixvivik_studio
{
    public partial class MarketStructure
    {
        private partial class MS
        {
            public MS(Bars bars)
            {
                this._bars = bars;
            }

            public void Update(int barIdx)
            {
                // A state carries over as BULL or BEAR until a structure sets it to its Type.
                this.MinorState = Math.Sign(this.MinorState) * BULL;
                this.MajorState = Math.Sign(this.MajorState) * BULL;
                double close = this._bars.GetClose(barIdx);
                Pivot last;

                if (!this._init)
                {
                    if (barIdx == this._initBarIdx)
                    {
                        this._initHigh = this._bars.GetHigh(barIdx);
                        this._initLow = this._bars.GetLow(barIdx);
                        return;
                    }
                    if (close > this._initHigh)
                        last = new Pivot(LL, this._initBarIdx, this._initLow, this._initHigh);
                    else if (close < this._initLow)
                        last = new Pivot(HH, this._initBarIdx, this._initHigh, this._initLow);
                    else
                        return;
                    this._init = last.IsFixed = true;
                    this.MinorPivots.Add(last);
                    this.AddMajorPivot(barIdx, last);
                }
                else
                {
                    // The candidate (side 1 for a high, -1 for a low) moves to a new extreme, or a close beyond its Threshold fixes it.
                    last = this.MinorPivots[this.MinorPivots.Count - 1];
                    int side = Math.Sign(last.Type);
                    if (side * this.Extreme(barIdx, side) > side * last.Price)
                    {
                        this.MinorPivots.Remove(last);
                        this.AddCandidate(barIdx, barIdx, side);
                    }
                    else if (side * close < side * last.Threshold)
                        last.IsFixed = true;
                }

                if (last.IsFixed)
                {
                    this.RefreshWeakSwings();
                    this.AddCandidate(last.BarIdx + 1, barIdx, -Math.Sign(last.Type));
                }

                int count = this.MinorPivots.Count;
                if (this.MinorPivots[count - 1].Type > 0)
                {
                    this.BreakMinorPivot(barIdx, count - 3, this.StartsAtThirdLastMinorPivot);
                    this.BreakMinorPivot(barIdx, count - 2, this.StartsAtSecondLastMinorPivotAlt);
                }
                else
                {
                    this.BreakMinorPivot(barIdx, count - 2, this.StartsAtSecondLastMinorPivot);
                    this.BreakMinorPivot(barIdx, count - 3, this.StartsAtThirdLastMinorPivotAlt);
                }

                if (this.MajorPivots[this.MajorPivots.Count - 1].Type < 0)
                {
                    if (!this.BreakMajorPivot(barIdx, this._lastLowerMajorPivot, this.StartsAtLastMajorPivot, false))
                        this.BreakMajorPivot(barIdx, this.WeakSwingHigh, this.StartsAtWeakSwingHigh, true);
                }
                else if (!this.BreakMajorPivot(barIdx, this._lastUpperMajorPivot, this.StartsAtLastMajorPivotAlt, false))
                    this.BreakMajorPivot(barIdx, this.WeakSwingLow, this.StartsAtWeakSwingLow, true);
            }

            // At the highest high (or lowest low) from firstIdx to lastIdx, the earliest on a tie; typed against the previous pivot of its side.
            private void AddCandidate(int firstIdx, int lastIdx, int side)
            {
                int best = firstIdx;
                for (int i = firstIdx + 1; i <= lastIdx; i = i + 1)
                {
                    if (side * this.Extreme(i, side) > side * this.Extreme(best, side))
                        best = i;
                }

                Pivot p = new Pivot(side, best, this.Extreme(best, side), this.Extreme(best, -side));
                int count = this.MinorPivots.Count;
                p.Type = count < 2 || side * p.Price > side * this.MinorPivots[count - 2].Price ? side * HH : side * LH;
                this.MinorPivots.Add(p);
            }

            double Extreme(int barIdx, int side) { return side > 0 ? this._bars.GetHigh(barIdx) : this._bars.GetLow(barIdx); }

            bool Beyond(int barIdx, Pivot p) { return p.Type > 0 ? this._bars.GetClose(barIdx) > p.Price : this._bars.GetClose(barIdx) < p.Price; }

            private void RefreshWeakSwings()
            {
                bool lastIsLow = this.MajorPivots[this.MajorPivots.Count - 1].Type < 0;
                this.WeakSwingHigh = lastIsLow ? this.GetHighestMinorPivot(this._lastLowerMajorPivot.BarIdx) : null;
                this.WeakSwingLow = lastIsLow ? null : this.GetLowestMinorPivot(this._lastUpperMajorPivot.BarIdx);
            }

            private void BreakMinorPivot(int barIdx, int idx, Func<Structure, bool> startsThere)
            {
                if (idx >= 0 && this.Beyond(barIdx, this.MinorPivots[idx]) && !this.MinorStructures.Any(startsThere))
                    this.MinorState = this.AddStructure(this.MinorStructures, "Minor ", this.MinorState, this.MinorPivots[idx], barIdx);
            }

            // Adds the weak swing when it is the one broken, then the swing since as major pivots.
            private bool BreakMajorPivot(int barIdx, Pivot pivot, Func<Structure, bool> startsThere, bool weakSwing)
            {
                if (pivot == null || !this.Beyond(barIdx, pivot) || this.MajorStructures.Any(startsThere))
                    return false;
                this.MajorState = this.AddStructure(this.MajorStructures, "Major ", this.MajorState, pivot, barIdx);
                if (weakSwing)
                    this.AddMajorPivot(barIdx, pivot);
                this.AddMajorPivot(barIdx, pivot.Type > 0 ? this.GetLowestMinorPivot(pivot.BarIdx) : this.GetHighestMinorPivot(pivot.BarIdx));
                return true;
            }

            // Bull at a high, bear at a low: CHoCH against the state, else BOS.
            private int AddStructure(List<Structure> structures, string tier, int state, Pivot p, int barIdx)
            {
                int side = Math.Sign(p.Type);
                Structure s = new Structure { Type = side * state < 0 ? side * BULL_CHOCH : side * BULL_BOS, Value = p.Price, StartIdx = p.BarIdx, EndIdx = barIdx };
                structures.Add(s);
                this.Print(barIdx, tier + s);
                return s.Type;
            }

            private void AddMajorPivot(int barIdx, Pivot p)
            {
                if (p == null)
                    return;
                this.MajorPivots.Add(p);
                this.Print(barIdx, "Major " + p);
                this.WeakSwingHigh = this.WeakSwingLow = null;
            }
        }
    }
}
