/*
 * Small helpers for Merger's diff: word ranges, the middle-snake result, and a vector indexed by
 * diagonal number.
 */
using System;

namespace FMRadio.Core
{
    /// <summary>
    /// Half-open range of word indexes, with StartIndex included and EndIndex excluded. It is
    /// mutable, and doMerge narrows it in place.
    /// </summary>
    class Sequence
    {
        public Int32 StartIndex;
        public Int32 EndIndex;

        public Sequence()
        {
        }

        public Sequence(Int32 startIndex, Int32 endIndex)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }
    }

    /// <summary>
    /// 中间比较子序列，包含源序列和目标序列的取值范围
    /// </summary>
    class MiddleSnake
    {

        public Sequence Source;
        public Sequence Destination;
        /// <summary>
        /// Number of edits in the script for the searched ranges, not a word count.
        /// </summary>
        public Int32 SES_Length;

        public MiddleSnake()
        {
            this.Source = new Sequence();
            this.Destination = new Sequence();
        }
    }

    /// <summary>
    /// 理论上是从-N到N，但是使用MergeVector会负数，所以把数组的取值范围转换为从0开始
    /// 所以现在变成了从0-2N
    /// </summary>
    class IntVector
    {
        Int32[] data;
        Int32 N;
        /// <summary>
        /// Index k maps to data[N + k], so valid keys run from -N to N.
        /// </summary>
        public IntVector(Int32 N)
        {
            // Example: N 3 gives seven slots, with key -3 at data[0] and key 3 at data[6]. Keys
            // beyond ±N throw IndexOutOfRangeException.
            this.data = new Int32[2 * N + 1];
            this.N = N;
        }

        public Int32 this[Int32 index]
        {
            get { return this.data[this.N + index]; }
            set { this.data[this.N + index] = value; }
        }
    }
}
