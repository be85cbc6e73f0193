/*
 * Provides list-based arrays and matrices that mimic MATLAB's 1-based indexing and element-wise
 * arithmetic, plus a static set of MATLAB-style functions that work on them. MatlabArray<T>
 * extends List<T> with 1-based accessors such as MVal, MRange and SetMVal, which map the shared
 * sentinel MatlabAbstractions.end (-1) to the last position. MatlabArray holds doubles,
 * MatlabIndexArray holds ints used as positions, and MatlabMatrix is a list of MatlabArray rows.
 * The operator overloads only read their operands and build new collections. MatlabAbstractions
 * builds on these types: find returns 1-based positions that can be passed back to MVals, and
 * matrix functions either work row by row or first transpose with RotateMatrix.
 */
using MathNet.Numerics;
using Ixvabex.Common.Libraries.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// A matrix stored as a list of row arrays, where row r, column c is this.MVal(r).MVal(c), both
    /// counted from 1. Rows are not forced to have equal lengths, and no member here keeps them
    /// equal.
    /// </summary>
    public class MatlabMatrix : MatlabArray<MatlabArray>
    {
        public MatlabMatrix() : base() { }
        /// <summary>
        /// Copies each incoming row into a new MatlabArray, so later changes to the caller's rows
        /// do not reach this matrix.
        /// </summary>
        public MatlabMatrix(IEnumerable<MatlabArray> arr)
        {
            foreach (var item in arr)
            {
                this.Add(new MatlabArray(item));
            }
        }

        /// <summary>
        /// Builds a new array from element x (1-based, or end) of every row, in row order. this[i]
        /// is the 0-based row i, while x goes through MVal. Because MVal returns 0 past a row's
        /// length, a short row contributes 0 instead of throwing: with rows [1,2,3] and [4,5],
        /// GetColumn(3) gives [3,0].
        /// </summary>
        public MatlabArray GetColumn(int x)
        {
            MatlabArray column = new MatlabArray();
            for (int i = 0; i < Count; i++)
            {
                column.Add(this[i].MVal(x));
            }
            return column;
        }

        /// <summary>
        /// Returns the stored row object itself rather than a copy, so writing to the result
        /// changes the matrix. A row number past Count yields null.
        /// </summary>
        public MatlabArray GetRow(int x)
        {
            return this.MVal(x);
        }

        /// <summary>
        /// Writes val at position col of every existing row through SetMVal, so end targets each
        /// row's last element. The number of rows does not change.
        /// </summary>
        public void SetColumn(int col, double val)
        {
            for (int i = 1; i <= this.Count; i++)
            {
                var temp = MVal(i);
                temp.SetMVal(col, val);                
            }
        }

        /// <summary>
        /// Overwrites every element the row already has with val, and the row keeps its length.
        /// </summary>
        public void SetRow(int row, double val)
        {
            var temp = MVal(row);
            for (int i = 1; i <= temp.Count; i++)
            {
                temp.SetMVal(i, val);
            }
        }

        /// <summary>
        /// When row is beyond the current row count, an empty row is first passed to SetMVal for
        /// that position, so the following MVal(row) has an array to write into. The cell is then
        /// written by the row's own SetMVal, which also accepts end.
        /// </summary>
        public void SetValue(int row, int col, double val)
        {
            if (this.Count < row)
            {
                this.SetMVal(row, new MatlabArray());
            }

            var temp = this.MVal(row);
            temp.SetMVal(col, val);
        }

        /// <summary>
        /// Hides the base SetMVal so that rows written through a MatlabMatrix reference are copies
        /// of variable, not the caller's instance. A call made through a
        /// MatlabArray&lt;MatlabArray&gt; reference binds to the base method instead and stores the
        /// reference itself. end maps to Count, the position of the current last row.
        /// </summary>
        public new void SetMVal(int index, MatlabArray variable)
        {
            if (index == MatlabAbstractions.end) index = Count;
            this.AddOrSet(index - 1, new MatlabArray(variable));
        }

        #region "Over Ride Operators"

        /// <summary>
        /// Row-wise addition. Each pair of rows is combined by the MatlabArray operator, which
        /// throws when a pair differs in length, so both matrices must match in row count and in
        /// every row's length.
        /// </summary>
        public static MatlabMatrix operator +(MatlabMatrix a, MatlabMatrix b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Matrix Lengths Must Match!");
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b[i]);
            }
            return result;
        }
        public static MatlabMatrix operator -(MatlabMatrix a, MatlabMatrix b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Matrix Lengths Must Match!");
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b[i]);
            }
            return result;
        }
        /// <summary>
        /// Element-wise (Hadamard) product, not the linear-algebra matrix product: [[1,2],[3,4]] *
        /// [[5,6],[7,8]] gives [[5,12],[21,32]].
        /// </summary>
        public static MatlabMatrix operator *(MatlabMatrix a, MatlabMatrix b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Matrix Lengths Must Match!");
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b[i]);
            }
            return result;
        }
        /// <summary>
        /// Dividing doubles by zero gives infinity or NaN rather than an exception.
        /// </summary>
        public static MatlabMatrix operator /(MatlabMatrix a, MatlabMatrix b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Matrix Lengths Must Match!");
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b[i]);
            }
            return result;
        }

        /// <summary>
        /// The scalar forms apply b to every element of every row and do no length checks. Only the
        /// matrix-on-the-left order is declared for MatlabMatrix.
        /// </summary>
        public static MatlabMatrix operator +(MatlabMatrix a, double b)
        {
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b);
            }
            return result;
        }
        public static MatlabMatrix operator -(MatlabMatrix a, double b)
        {
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b);
            }
            return result;
        }
        public static MatlabMatrix operator *(MatlabMatrix a, double b)
        {
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b);
            }
            return result;
        }
        public static MatlabMatrix operator /(MatlabMatrix a, double b)
        {
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b);
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Double-valued array with MATLAB-style element-wise arithmetic. MRange, MVals and Filter
    /// return MatlabArray here so that these operators can be applied to their results.
    /// </summary>
    public class MatlabArray : MatlabArray<double>
    {
        public MatlabArray() : base() { }
        public MatlabArray(IEnumerable<double> data) : base(data) { }

        /// <summary>
        /// Collects MVal(i) for each index in order, so out-of-range indexes give 0 and repeated
        /// indexes repeat values: [10,20,30] with indexes [3,1,3] gives [30,10,30]. C# prefers an
        /// applicable method declared in the more derived class, so a MatlabIndexArray argument
        /// also binds here, and the result is a MatlabArray rather than the base
        /// MatlabArray&lt;double&gt;.
        /// </summary>
        public MatlabArray MVals(MatlabArray<int> indexes)
        {
            MatlabArray values = new MatlabArray();
            foreach (var i in indexes)
            {
                values.Add(this.MVal(i));
            }
            return values;
        }
        /// <summary>
        /// Hides the base MRange and rewraps its inclusive 1-based slice as a MatlabArray. The
        /// slice is built by copying elements, so it is independent of this array.
        /// </summary>
        public new MatlabArray MRange(int start, int end)
        {
            return new MatlabArray(base.MRange(start, end));
        }
        /// <summary>
        /// Returns a new array of the elements for which func is true, in their original order.
        /// </summary>
        public MatlabArray Filter(Func<double, bool> func)
        {
            return new MatlabArray(this.Where(x => func(x)));
        }

        #region "Over Ride Operators"

        /// <summary>
        /// The array-array operators pair elements by position and throw when the lengths differ:
        /// [1,2,3] + [10,20,30] gives [11,22,33].
        /// </summary>
        public static MatlabArray operator +(MatlabArray a, MatlabArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b[i]);
            }
            return result;
        }
        public static MatlabArray operator -(MatlabArray a, MatlabArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b[i]);
            }
            return result;
        }
        public static MatlabArray operator *(MatlabArray a, MatlabArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b[i]);
            }
            return result;
        }
        /// <summary>
        /// Dividing doubles by zero gives infinity or NaN, not an exception.
        /// </summary>
        public static MatlabArray operator /(MatlabArray a, MatlabArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b[i]);
            }
            return result;
        }

        /// <summary>
        /// The scalar operators apply b to every element without any length check, and an empty
        /// array gives an empty result.
        /// </summary>
        public static MatlabArray operator +(MatlabArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b);
            }
            return result;
        }
        public static MatlabArray operator -(MatlabArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b);
            }
            return result;
        }
        public static MatlabArray operator *(MatlabArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b);
            }
            return result;
        }
        public static MatlabArray operator /(MatlabArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b);
            }
            return result;
        }
        /// <summary>
        /// The scalar-first forms keep the operand order, so 1 - [1,2] gives [0,-1] and 6 / [2,3]
        /// gives [3,2].
        /// </summary>
        public static MatlabArray operator +(double a, MatlabArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a + b[i]);
            }
            return result;
        }
        public static MatlabArray operator -(double a, MatlabArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a - b[i]);
            }
            return result;
        }
        public static MatlabArray operator *(double a, MatlabArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a * b[i]);
            }
            return result;
        }
        public static MatlabArray operator /(double a, MatlabArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a / b[i]);
            }
            return result;
        }
        #endregion

    }

    /// <summary>
    /// Base for all the array types: a List&lt;T&gt; with MATLAB-style 1-based accessors. The
    /// List&lt;T&gt; indexer stays 0-based, so code that mixes this[i] and MVal(i) must shift by
    /// one.
    /// </summary>
    public class MatlabArray<T> : List<T>
    {
        public MatlabArray() : base() { }
        public MatlabArray(IEnumerable<T> data) : base(data) { }
        /// <summary>
        /// Reads the position index, counted from 1, and end (-1) reads the last element. An empty
        /// array, or an index past Count, returns default(T) instead of throwing: 0 for numbers and
        /// null for rows. Index 0, or any negative value other than end, reaches the List&lt;T&gt;
        /// indexer with a negative position, which throws ArgumentOutOfRangeException. For
        /// [10,20,30], MVal(1) is 10, MVal(end) is 30 and MVal(4) is 0.
        /// </summary>
        public T MVal(int index)
        {
            if (!this.Any()) return default(T);
            if (index == MatlabAbstractions.end) return this[this.Count - 1];
            if (index <= this.Count) return this[index - 1];
            return default(T);
        }
        /// <summary>
        /// Looks up each index with MVal, so out-of-range indexes contribute default(T).
        /// </summary>
        public MatlabArray<T> MVals(MatlabIndexArray indexes)
        {
            MatlabArray<T> values = new MatlabArray<T>();
            foreach (var i in indexes)
            {
                values.Add(this.MVal(i));
            }
            return values;
        }
        /// <summary>
        /// Returns a new array holding positions start through end, both inclusive and 1-based, and
        /// end may be the sentinel. For [10,20,30,40,50], MRange(2,4) gives [20,30,40] and
        /// MRange(3,end) gives [30,40,50]. Unlike MVal, a position outside the array throws through
        /// the List&lt;T&gt; indexer. A start greater than end gives an empty array.
        /// </summary>
        public MatlabArray<T> MRange(int start, int end)
        {
            if (end == MatlabAbstractions.end) end = Count;

            int s = start - 1;
            int e = end - 1;
            MatlabArray<T> matlabArray = new MatlabArray<T>();
            for (int i = s; i <= e; i++)
            {
                matlabArray.Add(this[i]);
            }
            return matlabArray;
        }
        /// <summary>
        /// Writes at position index, counted from 1, by passing index-1 to AddOrSet. end maps to
        /// Count, the position of the current last element.
        /// </summary>
        public void SetMVal(int index, T variable)
        {
            if (index == MatlabAbstractions.end) index = Count;            
            this.AddOrSet(index-1,variable);
        }

        /// <summary>
        /// Pairs indexes[i] with values[i] by position, so values needs at least as many elements
        /// as indexes or the List&lt;T&gt; indexer throws.
        /// </summary>
        public void SetMVals(MatlabIndexArray indexes, MatlabArray<T> values)
        {
            for (int i = 0; i < indexes.Count; i++)
            {
                SetMVal(indexes[i],values[i]);
            }
        }

        /// <summary>
        /// Writes the same value at every listed index, and a repeated index just writes it again.
        /// </summary>
        public void SetMVals(MatlabIndexArray indexes, T value)
        {
            for (int i = 0; i < indexes.Count; i++)
            {
                SetMVal(indexes[i],value);
            }
        }

        /// <summary>
        /// Unlike MRange, this loop runs over 1-based positions directly, because SetMVal does the
        /// shift. Both start and end are written.
        /// </summary>
        public void SetMRange(int start, int end, T value)
        {
            if (end == MatlabAbstractions.end) end = Count;
            
            int s = start;
            int e = end;
            for (int i = s; i <= e; i++)
            {
                SetMVal(i,value);
            }            
        }
        /// <summary>
        /// Position start receives array[0], start+1 receives array[1], and so on:
        /// SetMRange(2,4,[7,8,9]) writes 7, 8 and 9 at positions 2, 3 and 4. array must hold at
        /// least end-start+1 elements.
        /// </summary>
        public void SetMRange(int start, int end, MatlabArray<T> array)
        {
            if (end == MatlabAbstractions.end) end = Count;

            int s = start;
            int e = end;
            for (int i = s; i <= e; i++)
            {
                SetMVal(i, array[i - s]);
            }
        }
        /// <summary>
        /// Removes the position index, counted from 1, or the last element for end. The elements
        /// after it move down one position.
        /// </summary>
        public void RemoveMVal(int index)
        {
            if (index == MatlabAbstractions.end) index = Count;
            this.RemoveAt(index-1);
        }
        /// <summary>
        /// Returns the 1-based position of the first element equal to value. When value is absent,
        /// List&lt;T&gt;.IndexOf gives -1 and that is returned unchanged. -1 is also the end
        /// sentinel, so a caller must test for -1 before passing the result to MVal or SetMVal.
        /// </summary>
        public int MIndex(T value)
        {
            var result = this.IndexOf(value);
            if (result >= 0) return result + 1;
            else return result;
        }
    }
    /// <summary>
    /// Integer array used for 1-based positions, such as the results of find and ArrayFromRange.
    /// Integer operators keep this type, while mixing with a double yields a MatlabArray.
    /// </summary>
    public class MatlabIndexArray : MatlabArray<int>
    {
        public MatlabIndexArray() : base() { }
        public MatlabIndexArray(IEnumerable<int> data) : base(data) { }


        /// <summary>
        /// Performs the same inclusive 1-based slicing as the base MRange, rebuilt here so the
        /// result is a MatlabIndexArray.
        /// </summary>
        public new MatlabIndexArray MRange(int start, int end)
        {
            if (end == MatlabAbstractions.end) end = Count;

            int s = start - 1;
            int e = end - 1;
            MatlabIndexArray matlabArray = new MatlabIndexArray();
            for (int i = s; i <= e; i++)
            {
                matlabArray.Add(this[i]);
            }
            return matlabArray;
        }

        #region "Over Ride Operators"

        /// <summary>
        /// The integer element-wise operators throw when the lengths differ.
        /// </summary>
        public static MatlabIndexArray operator +(MatlabIndexArray a, MatlabIndexArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b[i]);
            }
            return result;
        }
        public static MatlabIndexArray operator -(MatlabIndexArray a, MatlabIndexArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b[i]);
            }
            return result;
        }
        public static MatlabIndexArray operator *(MatlabIndexArray a, MatlabIndexArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b[i]);
            }
            return result;
        }
        /// <summary>
        /// Integer division truncates toward zero, so [7,-7] / [2,2] gives [3,-3], and a zero
        /// divisor throws DivideByZeroException.
        /// </summary>
        public static MatlabIndexArray operator /(MatlabIndexArray a, MatlabIndexArray b)
        {
            if (a.Count != b.Count) throw new Exception("Matlab Array Lengths Must Match!");
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b[i]);
            }
            return result;
        }

        /// <summary>
        /// The integer scalar forms shift or scale a list of positions: find(...) + 1 moves every
        /// position one step to the right.
        /// </summary>
        public static MatlabIndexArray operator +(MatlabIndexArray a, int b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b);
            }
            return result;
        }
        public static MatlabIndexArray operator -(MatlabIndexArray a, int b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b);
            }
            return result;
        }
        public static MatlabIndexArray operator *(MatlabIndexArray a, int b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b);
            }
            return result;
        }
        /// <summary>
        /// Truncating integer division, and dividing by 0 throws DivideByZeroException.
        /// </summary>
        public static MatlabIndexArray operator /(MatlabIndexArray a, int b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b);
            }
            return result;
        }
        public static MatlabIndexArray operator +(int a, MatlabIndexArray b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a + b[i]);
            }
            return result;
        }
        public static MatlabIndexArray operator -(int a, MatlabIndexArray b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a - b[i]);
            }
            return result;
        }
        public static MatlabIndexArray operator *(int a, MatlabIndexArray b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a * b[i]);
            }
            return result;
        }
        /// <summary>
        /// Each element divides a, so 7 / [2,3] gives [3,2], and an element of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static MatlabIndexArray operator /(int a, MatlabIndexArray b)
        {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a / b[i]);
            }
            return result;
        }
        /// <summary>
        /// Mixing an index array with a double promotes each element to double and returns a
        /// MatlabArray, so [1,2] + 0.5 gives [1.5,2.5] instead of truncated integers.
        /// </summary>
        public static MatlabArray operator +(MatlabIndexArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] + b);
            }
            return result;
        }
        public static MatlabArray operator -(MatlabIndexArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] - b);
            }
            return result;
        }
        public static MatlabArray operator *(MatlabIndexArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] * b);
            }
            return result;
        }
        public static MatlabArray operator /(MatlabIndexArray a, double b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(a[i] / b);
            }
            return result;
        }
        public static MatlabArray operator +(double a, MatlabIndexArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a + b[i]);
            }
            return result;
        }
        public static MatlabArray operator -(double a, MatlabIndexArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a - b[i]);
            }
            return result;
        }
        public static MatlabArray operator *(double a, MatlabIndexArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a * b[i]);
            }
            return result;
        }
        public static MatlabArray operator /(double a, MatlabIndexArray b)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < b.Count; i++)
            {
                result.Add(a / b[i]);
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Static MATLAB-style functions over the array types, plus the end sentinel used by every
    /// 1-based accessor.
    /// </summary>
    public class MatlabAbstractions
    {
        /// <summary>
        /// pi is an instance property, unlike the other members, so it is read through an instance
        /// of this class.
        /// </summary>
        public double pi { get { return Math.PI; } }
        /// <summary>
        /// Sentinel for MATLAB's end: MVal, MRange, SetMVal, SetMRange and RemoveMVal map it to the
        /// last position. It has the same value as the -1 that MIndex returns for a missing value.
        /// </summary>
        public const int end = -1;
        /// <summary>
        /// Element-wise sine of values in radians, returned as a new array.
        /// </summary>
        public static MatlabArray sin(MatlabArray a)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(Math.Sin(a[i]));
            }
            return result;
        }
        /// <summary>
        /// Math.Asin returns NaN for inputs outside [-1, 1], and no clamping is done here.
        /// </summary>
        public static MatlabArray asin(MatlabArray a)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(Math.Asin(a[i]));
            }
            return result;
        }
        public static MatlabArray cos(MatlabArray a)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                result.Add(Math.Cos(a[i]));
            }
            return result;
        }
        /// <summary>
        /// Inputs above 1 map to 0 and inputs below -1 map to π, which are acos(1) and acos(-1).
        /// Rounding noise such as 1.0000000001 therefore gives a number instead of the NaN that
        /// Math.Acos would return.
        /// </summary>
        public static MatlabArray acos(MatlabArray a)
        {
            MatlabArray result = new MatlabArray();
            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] > 1) result.Add(0);
                else if (a[i] < -1) result.Add(Math.PI);
                else result.Add(Math.Acos(a[i]));
            }
            return result;
        }
        /// <summary>
        /// Wraps the result of MathExtensions.GetLinearlySpacedData for first, last and records as
        /// a MatlabArray.
        /// </summary>
        public static MatlabArray linspace(double first, double last, int records)
        {
            return new MatlabArray(MathExtensions.GetLinearlySpacedData(first,last,records));
        }
        /// <summary>
        /// LINQ Max, Min and Average throw InvalidOperationException on an empty sequence, so these
        /// functions need at least one element.
        /// </summary>
        public static double max(MatlabArray array)
        {
            return array.Max();
        }
        public static int max(MatlabIndexArray array)
        {
            return array.Max();
        }
        public static double min(MatlabArray array)
        {
            return array.Min();
        }
        public static double mean(MatlabArray array)
        {
            return array.Average();
        }
        /// <summary>
        /// Averages the integers as doubles, so [1,2] gives 1.5.
        /// </summary>
        public static double mean(MatlabIndexArray array)
        {
            return array.Average();
        }
        public static double median(MatlabArray array)
        {
            return array.Median();
        }
        /// <summary>
        /// Element count for any array type. For a MatlabMatrix it is the number of rows.
        /// </summary>
        public static int length<T>(MatlabArray<T> array) {
            return array.Count;
        }
        public static double abs(double d)
        {
            return Math.Abs(d);
        }
        public static MatlabArray abs(MatlabArray d)
        {
            return new MatlabArray(d.Select(x => Math.Abs(x)));
        }
        public static double sqrt(double d)
        {
            return Math.Sqrt(d);
        }
        /// <summary>
        /// Negative elements give NaN from Math.Sqrt.
        /// </summary>
        public static MatlabArray sqrt(MatlabArray d)
        {
            return new MatlabArray(d.Select(x => Math.Sqrt(x)));
        }

        public static double square(double d)
        {
            return d * d;
        }
        public static MatlabArray square(MatlabArray d)
        {
            return new MatlabArray(d.Select(x => x * x));
        }

        //FOR VECTORS ONLY:
        //Create a row of zeros in a vector
        public static MatlabArray zeros(int first, int last)
        {
            // The two arguments bound a range, not dimensions: the result holds |last - first| + 1
            // zeros. Reversed arguments are swapped first, so zeros(1,5) and zeros(5,1) both give
            // five zeros, and zeros(3,3) gives one.
            MatlabArray result = new MatlabArray();
            if (first>last) {
                int temp = first;
                first = last;
                last = temp;
            }
            for (int i = first; i <= last; i++)
            {
                result.Add(0);
            }
            return result;
        }

        //FOR INDEXES ONLY:
        //Create a row of zeros in a vector
        public static MatlabIndexArray zeros_index(int first, int last)
        {
            // Follows the same length rule as zeros, producing integer zeros for index arrays.
            MatlabIndexArray result = new MatlabIndexArray();
            if (first > last)
            {
                int temp = first;
                first = last;
                last = temp;
            }
            for (int i = first; i <= last; i++)
            {
                result.Add(0);
            }
            return result;
        }

        //FOR VECTORS ONLY:
        //Create a row of ones in a vector
        public static MatlabArray ones(int first, int last)
        {
            // Follows the same length rule as zeros: ones(2,4) gives [1,1,1].
            MatlabArray result = new MatlabArray();
            if (first > last)
            {
                int temp = first;
                first = last;
                last = temp;
            }
            for (int i = first; i <= last; i++)
            {
                result.Add(1);
            }
            return result;
        }

        /// <summary>
        /// Returns the 1-based positions, in ascending order, of elements that Equals value, or an
        /// empty index array when none match: find([5,7,5], 5) gives [1,3]. For doubles, Equals
        /// compares exactly with no tolerance.
        /// </summary>
        public static MatlabIndexArray find<T>(MatlabArray<T> array, T value) {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i].Equals(value))
                {
                    result.Add(i + 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Works like the value overload but tests each element with func: find([4,9,1], x =&gt; x
        /// &gt; 3) gives [1,2].
        /// </summary>
        public static MatlabIndexArray find<T>(MatlabArray<T> array, Func<T, bool> func) {
            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < array.Count; i++)
            {
                if (func(array[i]))
                {
                    result.Add(i + 1);
                }
            }
            return result;
        }
        /// <summary>
        /// Only column mode is supported. rowOrColumnIndex is a 1-based column, and the result
        /// lists the 1-based rows whose value in that column passes func. A row shorter than that
        /// column is tested with 0, because MVal returns the default.
        /// </summary>
        public static MatlabIndexArray find(MatlabMatrix matrix, bool isRow, int rowOrColumnIndex, Func<double, bool> func)
        {
            if (isRow) throw new Exception("Row not implemented yet");

            MatlabIndexArray result = new MatlabIndexArray();
            for (int i = 0; i < matrix.Count; i++)
            {
                if (func(matrix[i].MVal(rowOrColumnIndex)))
                {
                    result.Add(i + 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Sum returns 0 for an empty array.
        /// </summary>
        public static double sum(MatlabArray arr)
        {
            return arr.Sum();
        }
        public static int sum(MatlabIndexArray arr)
        {
            return arr.Sum();
        }
        /// <summary>
        /// dim 1 transposes first so that each column is summed, dim 2 sums each row, and any other
        /// value throws. For [[1,2],[3,4]], dim 1 gives [4,6] and dim 2 gives [3,7].
        /// </summary>
        public static MatlabArray sum(MatlabMatrix arr, int dim)
        {
            if (dim == 1) arr = RotateMatrix(arr);
            else if (dim == 2)
            { }
            else throw new Exception("dimension other than 2 not supported yet");

            MatlabArray result = new MatlabArray();
            foreach (var item in arr)
            {
                result.Add(sum(item));
            }
            return result;
        }
        public static double std(MatlabArray arr)
        {
            return arr.StdDev();
        }
        /// <summary>
        /// Euclidean length, the square root of the sum of squares: [3,4] gives 5, and an empty
        /// array gives 0.
        /// </summary>
        public static double norm(MatlabArray arr)
        {
            double sum = 0;
            foreach (var item in arr)
            {
                sum += item * item;
            }
            return Math.Sqrt(sum);
        }
        /// <summary>
        /// Math.Round without a mode rounds halves to the nearest even number, so round(2.5) is 2
        /// and round(3.5) is 4. Convert.ToInt32 throws OverflowException for results outside the
        /// int range.
        /// </summary>
        public static int round(double val)
        {
            return Convert.ToInt32(Math.Round(val));
        }

        /// <summary>
        /// Concatenates array end to end columns times to form one row, then adds rows copies of
        /// that row: repmat([1,2],2,3) gives two rows of [1,2,1,2,1,2]. array is enumerated once
        /// per column. A columns of 0 gives empty rows, and a rows of 0 gives no rows.
        /// </summary>
        public static MatlabMatrix repmat(IEnumerable<double> array, int rows, int columns)
        {
            MatlabArray arr = new MatlabArray();
            for (int i = 0; i < columns; i++)
            {
                arr.AddRange(array);
            }
            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < rows; i++)
            {
                // Each row is built by the copying constructor, so changing one row leaves the
                // others unchanged.
                result.Add(new MatlabArray(arr));
            }
            return result;
        }
        /// <summary>
        /// Row-by-row cross product of two matrices made of 3-element rows. dim must be 2, both
        /// matrices must have the same number of rows, and any row that is not 3 long throws.
        /// </summary>
        public static MatlabMatrix cross(MatlabMatrix m1, MatlabMatrix m2, int dim)
        {
            if (dim != 2) throw new Exception("This dimension is not created yet");
            if (m1.Count != m2.Count) throw new Exception("Invalid matrix for cross product");
            var left = m1;
            var right = m2;

            MatlabMatrix result = new MatlabMatrix();
            for (int i = 0; i < left.Count; i++)
            {
                if (left[i].Count != 3 || right[i].Count != 3) throw new Exception("Invalid matrix for cross product");
                result.Add(cross(left[i], right[i]));
            }

            return result;
        }
        /// <summary>
        /// Standard 3-D cross product left × right: [1,0,0] × [0,1,0] gives [0,0,1].
        /// </summary>
        public static MatlabArray cross(MatlabArray left, MatlabArray right)
        {
            if (left.Count != 3 || right.Count != 3) throw new Exception("Invalid arguments");
            MatlabArray result = new MatlabArray();
            result.Add(left[1] * right[2] - left[2] * right[1]);
            result.Add(-left[0] * right[2] + left[2] * right[0]);
            result.Add(left[0] * right[1] - left[1] * right[0]);
            return result;
        }

        /// <summary>
        /// Treats null as empty, as well as an array with no elements.
        /// </summary>
        public static bool isempty<T>(MatlabArray<T> array) {
            if (array == null) return true;
            if (!array.Any()) return true;
            return false;
        }

        /// <summary>
        /// Uses an absolute tolerance of 1E-10, whatever the size of the numbers, so
        /// roughequals(0.1+0.2, 0.3) is true.
        /// </summary>
        public static bool roughequals(double d1, double d2)
        {
            return Math.Abs(d1 - d2) < 1E-10;
        }

        /// <summary>
        /// The target length is ceil(Count * p / q), computed in double. 10 samples with p=3, q=2
        /// give 15, and 5 samples with p=1, q=2 give ceil(2.5) = 3. LinearResample is asked for
        /// that many values.
        /// </summary>
        public static MatlabArray resample(MatlabArray x, int p, int q)
        {
            return new MatlabArray(x.LinearResample((int)Math.Ceiling((double)x.Count * p / q)));
        }
        public static MatlabArray cat(int dim, MatlabMatrix x)
        {
            if (dim != 3) throw new Exception("This dimension is not created yet");
            return null;
        }
        /// <summary>
        /// Accepts only dim 3 and throws for any other value. It transposes x and averages each
        /// resulting row, which gives the mean of each column of x: [[1,2],[3,4]] gives [2,3].
        /// </summary>
        public static MatlabArray mean(MatlabMatrix x, int dim)
        {
            if (dim != 3) throw new Exception("This dimension is not created yet");
            var matrix = RotateMatrix(x);

            MatlabArray result = new MatlabArray();
            for (int i = 1; i <= length(matrix); i++)
            {
                result.Add(mean(matrix.MVal(i)));
            }
            return result;
        }

        public static MatlabArray diff(MatlabArray x)
        {
            return new MatlabArray(x.GetChangeBetweenItems());
        }
        public static MatlabIndexArray diff(MatlabIndexArray x)
        {
            return new MatlabIndexArray(x.GetChangeBetweenItems());
        }
        public static MatlabArray movvar(MatlabArray x, int leadingWindow, int trailingWindow)
        {
            return new MatlabArray(x.MovVariance(leadingWindow,trailingWindow));
        }
        /// <summary>
        /// Row-wise dot product, with dim 2 only. Each output element sums the products across one
        /// pair of rows, so [[1,2],[3,4]] and [[5,6],[7,8]] give [17,53]. Row counts and the length
        /// of each row pair must match, or it throws.
        /// </summary>
        public static MatlabArray dot(MatlabMatrix x, MatlabMatrix y, int dim)
        {
            if (dim != 2) throw new Exception("This dimension is not created yet");
            if (x.Count != y.Count) throw new Exception("Matrices must be the same size");

            MatlabArray result = new MatlabArray();
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i].Count != y[i].Count) throw new Exception("Matrices must be the same size");
                double currentRow = 0;
                for (int j = 0; j < x[i].Count; j++)
                {
                    currentRow += x[i][j] * y[i][j];
                }
                result.Add(currentRow);
            }
            return result;
        }

        /// <summary>
        /// Running total in order: [1,2,3] gives [1,3,6]. dim may be omitted or 2, and any other
        /// value throws.
        /// </summary>
        public static MatlabArray cumsum(MatlabArray x, int? dim = null)
        {
            if (dim.HasValue && dim != 2) throw new Exception("cumsum must be in 2nd dimension");
            MatlabArray result = new MatlabArray();
            double sum = 0;
            foreach (var a in x)
            {
                sum += a;
                result.Add(sum);
            }
            return result;
        }

        /// <summary>
        /// Returns a new ascending copy. OrderBy is stable, and x is left unchanged.
        /// </summary>
        public static MatlabArray sort(MatlabArray x)
        {
            MatlabArray result = new MatlabArray(x.OrderBy(n => n));
            return result;
        }

        public static MatlabIndexArray sort(MatlabIndexArray x)
        {
            MatlabIndexArray result = new MatlabIndexArray(x.OrderBy(n => n));
            return result;
        }

        /// <summary>
        /// dim picks the order of trend to remove. 0 subtracts the mean through the
        /// array-minus-scalar operator, so [1,2,3] gives [-1,0,1]. 1 is linear and the default, 2
        /// is quadratic and 3 is cubic, each through the array's extension methods. Any other value
        /// throws.
        /// </summary>
        public static MatlabArray detrend(MatlabArray x, int dim = 1)
        {
            if (dim == 0)
            {
                return x - x.Average(); //remove DC component
            }
            else if (dim == 1)
            {
                return x.LinearDetrend();
            }
            else if (dim == 2) { return x.QuadraticDetrend(); }
            else if (dim == 3) { return x.CubicDetrend(); }
            else { throw new Exception("higher detrend not yet implemented"); }
        }
        /// <summary>
        /// Transposes a matrix: element (i, j) of x becomes element (j, i) of the result, so
        /// [[1,2,3],[4,5,6]] gives [[1,4],[2,5],[3,6]]. An empty x gives an empty matrix.
        /// </summary>
        public static MatlabMatrix RotateMatrix(MatlabMatrix x)
        {
            MatlabMatrix matrix = new MatlabMatrix();
            for (int i = 1; i <= length(x); i++)
            {
                var arr = x.MVal(i);
                for (int j = 1; j <= length(arr); j++)
                {
                    // MVal returns null when column j has no result row yet, which is the signal
                    // to create one. matrix is a MatlabMatrix, so its SetMVal stores a copy, and
                    // the next line fetches that stored copy before writing to it.
                    if (matrix.MVal(j) == null)
                    {
                        matrix.SetMVal(j, new MatlabArray());
                    }
                    // Rows of x are visited in order, so each result row receives its values at
                    // positions 1, 2, and so on in turn.
                    matrix.MVal(j).SetMVal(i, x.MVal(i).MVal(j));
                }
            }
            return matrix;
        }

        /// <summary>
        /// Builds the inclusive run from start to end: ArrayFromRange(2,5) gives [2,3,4,5], and a
        /// start greater than end gives an empty array.
        /// </summary>
        public static MatlabIndexArray ArrayFromRange(int start, int end)
        {
            int s = start;
            MatlabIndexArray result = new MatlabIndexArray();
            while (s <= end)
            {
                result.Add(s);
                s++;
            }
            return result;
        }
    }
}
