/*
 * Tracks minor and major swing pivots over bars fed in order, one Update per bar, and records
 * where closes break them. Update first waits for a close outside the starting bar's range. After
 * that it keeps one unfixed minor candidate, which moves to each new extreme and is fixed when a
 * close crosses its threshold, and then an opposite candidate starts. Closes beyond fixed minor
 * pivots add minor structures. Closes beyond the stored major pivot or, failing that, the weak
 * swing add a major structure and new major pivots. MinorState and MajorState take the type of any
 * structure made on the bar.
 */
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
                // Only the side of the previous state is kept, so a structure's type lasts just
                // the bar that made it: in the tests the minor state reads 2 on bar 7 and 3 on bar
                // 8. A zero state stays zero until the first structure.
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
                    // A close above the starting range makes its low the first pivot, with the
                    // range high as threshold; in the tests this gives Major LL 0 @ 99 Threshold @
                    // 101 on bar 1. A close inside the range waits for the next bar.
                    if (close > this._initHigh)
                        last = new Pivot(LL, this._initBarIdx, this._initLow, this._initHigh);
                    else if (close < this._initLow)
                        last = new Pivot(HH, this._initBarIdx, this._initHigh, this._initLow);
                    else
                        return;
                    // The first pivot is fixed at once and seeds MajorPivots, which the code below
                    // indexes from the end.
                    this._init = last.IsFixed = true;
                    this.MinorPivots.Add(last);
                    AddMajorPivot(barIdx, last);
                }
                else
                {
                    // side: 1 for a high candidate, -1 for a low one.
                    last = this.MinorPivots[this.MinorPivots.Count - 1];
                    int side = Math.Sign(last.Type);
                    // A new extreme on the candidate's side moves the candidate to this bar;
                    // otherwise a close past its threshold fixes it. Values equal to the price or
                    // the threshold do neither.
                    if (side * Extreme(barIdx, side) > side * last.Price)
                    {
                        this.MinorPivots.RemoveAt(this.MinorPivots.Count - 1);
                        AddCandidate(barIdx, barIdx, side);
                    }
                    else if (side * close < side * last.Threshold)
                        last.IsFixed = true;
                }

                // The newest minor pivot is otherwise an unfixed candidate, so this runs only when
                // a pivot was fixed at init or on this bar.
                if (last.IsFixed)
                {
                    // The weak swings are set again each time a minor pivot is fixed: a high while
                    // the last major pivot is a low, otherwise a low; the other is cleared.
                    bool lastMajorIsLow = this.MajorPivots[this.MajorPivots.Count - 1].Type < 0;
                    this.WeakSwingHigh = lastMajorIsLow ? GetHighestMinorPivot(this.LastLowerMajorPivot.BarIdx) : null;
                    this.WeakSwingLow = lastMajorIsLow ? null : GetLowestMinorPivot(this.LastUpperMajorPivot.BarIdx);
                    // The opposite candidate is searched over the bars after the fixed pivot, up
                    // to now: a high at bar 8 fixed on bar 13 starts a low search over bars 9 to
                    // 13.
                    AddCandidate(last.BarIdx + 1, barIdx, -Math.Sign(last.Type));
                }

                int count = this.MinorPivots.Count;
                // Pivots alternate sides, so both orders test the fixed high before the fixed low.
                // If one bar breaks both, the low's structure comes second and sets MinorState.
                if (this.MinorPivots[count - 1].Type > 0)
                {
                    BreakMinorPivot(barIdx, count - 3, StartsAtThirdLastMinorPivot);
                    BreakMinorPivot(barIdx, count - 2, StartsAtSecondLastMinorPivot);
                }
                else
                {
                    BreakMinorPivot(barIdx, count - 2, StartsAtSecondLastMinorPivot);
                    BreakMinorPivot(barIdx, count - 3, StartsAtThirdLastMinorPivot);
                }

                // The weak swing is tried only when the stored major pivot gives no structure, so
                // one bar adds at most one major structure.
                if (this.MajorPivots[this.MajorPivots.Count - 1].Type < 0)
                {
                    if (!BreakMajorPivot(barIdx, this.LastLowerMajorPivot, StartsAtLastMajorPivot, false))
                        BreakMajorPivot(barIdx, this.WeakSwingHigh, StartsAtWeakSwingHigh, true);
                }
                else if (!BreakMajorPivot(barIdx, this.LastUpperMajorPivot, StartsAtLastMajorPivot, false))
                    BreakMajorPivot(barIdx, this.WeakSwingLow, StartsAtWeakSwingLow, true);
            }

            void AddCandidate(int firstIdx, int lastIdx, int side)
            {
                // Ties keep the earliest bar, because only a strictly greater extreme replaces
                // best.
                int best = firstIdx;
                for (int i = firstIdx + 1; i <= lastIdx; i++)
                {
                    if (side * Extreme(i, side) > side * Extreme(best, side))
                        best = i;
                }

                Pivot p = new Pivot(side, best, Extreme(best, side), Extreme(best, -side));
                int count = this.MinorPivots.Count;
                // Pivots alternate, so count - 2 is the previous pivot on the same side: a high of
                // 108 against 105 there gets side * HH, and against 110 side * LH. The first two
                // pivots always get side * HH.
                p.Type = count < 2 || side * p.Price > side * this.MinorPivots[count - 2].Price ? side * HH : side * LH;
                this.MinorPivots.Add(p);
            }

            double Extreme(int barIdx, int side) { return side > 0 ? this._bars.GetHigh(barIdx) : this._bars.GetLow(barIdx); }

            // A close above a high, or below a low.
            bool Beyond(int barIdx, Pivot p) { return p.Type * (this._bars.GetClose(barIdx) - p.Price) > 0; }

            void BreakMinorPivot(int barIdx, int idx, Func<Structure, bool> startsThere)
            {
                // idx is negative while there are fewer than three minor pivots. A pivot is also
                // skipped when any minor structure satisfies startsThere.
                if (idx >= 0 && Beyond(barIdx, this.MinorPivots[idx]) && !this.MinorStructures.Any(startsThere))
                    this.MinorState = AddStructure(this.MinorStructures, "Minor ", this.MinorState, this.MinorPivots[idx], barIdx);
            }

            bool BreakMajorPivot(int barIdx, Pivot pivot, Func<Structure, bool> startsThere, bool weakSwing)
            {
                // A false result lets the caller try the weak swing.
                if (pivot == null || !Beyond(barIdx, pivot) || this.MajorStructures.Any(startsThere))
                    return false;
                this.MajorState = AddStructure(this.MajorStructures, "Major ", this.MajorState, pivot, barIdx);
                // A broken weak swing becomes a major pivot first. In the tests, bar 7 breaks 105
                // at bar 3 and adds Major HH 3 @ 105, then Major HL 5 @ 99.5.
                if (weakSwing)
                    AddMajorPivot(barIdx, pivot);
                AddMajorPivot(barIdx, pivot.Type > 0 ? GetLowestMinorPivot(pivot.BarIdx) : GetHighestMinorPivot(pivot.BarIdx));
                return true;
            }

            int AddStructure(List<Structure> structures, string tier, int state, Pivot p, int barIdx)
            {
                int side = Math.Sign(p.Type);
                // A break against the sign of the state is a CHoCH, and one with it or from a zero
                // state is a BOS: a high broken while the state is negative gives BULL_CHOCH.
                Structure s = new Structure { Type = side * state < 0 ? side * BULL_CHOCH : side * BULL_BOS, Value = p.Price, StartIdx = p.BarIdx, EndIdx = barIdx };
                structures.Add(s);
                Print(barIdx, tier + s);
                return s.Type;
            }

            void AddMajorPivot(int barIdx, Pivot p)
            {
                if (p == null)
                    return;
                this.MajorPivots.Add(p);
                Print(barIdx, "Major " + p);
                // Every new major pivot clears both weak swings until the next minor pivot is
                // fixed.
                this.WeakSwingHigh = this.WeakSwingLow = null;
            }
        }
    }
}
