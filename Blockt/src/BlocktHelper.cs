using System;
using BlocktShared.Components;

namespace Blockt
{
    /// <summary>
    /// Comparison methods for sorting blocks before a rotation, plus time formatting.
    /// </summary>
    class BlocktHelper
    {
        /// <summary>
        /// used to sort blocks as part of a rotation.
        /// </summary>
        /// <param name="firstBlock">block one to compare.</param>
        /// <param name="secondBlock">block two to compare.</param>
        /// <returns>-1, 0, or 1 based on the sorting.</returns>
        public static int xRotPositiveCompare(Block firstBlock, Block secondBlock)
        {
            // Orders by X descending, then Y ascending. For example (2,0) sorts before (1,5), and
            // (1,0) before (1,3). Blocks equal in both X and Y compare as 0; Z is ignored.
            if (firstBlock.Position.X < secondBlock.Position.X)
            {
                return 1;
            }
            else if (firstBlock.Position.X > secondBlock.Position.X)
            {
                return -1;
            }
            else
            {
                if (firstBlock.Position.Y > secondBlock.Position.Y)
                {
                    return 1;
                }
                else if (firstBlock.Position.Y < secondBlock.Position.Y)
                {
                    return -1;
                }
                else return 0;
            }
        }

        /// <summary>
        /// used to sort blocks as part of a rotation.
        /// </summary>
        /// <param name="firstBlock">block one to compare.</param>
        /// <param name="secondBlock">block two to compare.</param>
        /// <returns>-1, 0, or 1 based on the sorting.</returns>
        public static int xRotNegativeCompare(Block firstBlock, Block secondBlock)
        {
            // Orders by X ascending, then Y ascending; Z is ignored.
            if (firstBlock.Position.X > secondBlock.Position.X)
            {
                return 1;
            }
            else if (firstBlock.Position.X < secondBlock.Position.X)
            {
                return -1;
            }
            else
            {
                if (firstBlock.Position.Y > secondBlock.Position.Y)
                {
                    return 1;
                }
                else if (firstBlock.Position.Y < secondBlock.Position.Y)
                {
                    return -1;
                }
                else return 0;
            }
        }

        /// <summary>
        /// used to sort blocks as part of a rotation.
        /// </summary>
        /// <param name="firstBlock">block one to compare.</param>
        /// <param name="secondBlock">block two to compare.</param>
        /// <returns>-1, 0, or 1 based on the sorting.</returns>
        public static int zRotPositiveCompare(Block firstBlock, Block secondBlock)
        {
            // Orders by Z descending, then Y ascending; X is ignored.
            if (firstBlock.Position.Z < secondBlock.Position.Z)
            {
                return 1;
            }
            else if (firstBlock.Position.Z > secondBlock.Position.Z)
            {
                return -1;
            }
            else
            {
                if (firstBlock.Position.Y > secondBlock.Position.Y)
                {
                    return 1;
                }
                else if (firstBlock.Position.Y < secondBlock.Position.Y)
                {
                    return -1;
                }
                else return 0;
            }
        }

        /// <summary>
        /// used to sort blocks as part of a rotation.
        /// </summary>
        /// <param name="firstBlock">block one to compare.</param>
        /// <param name="secondBlock">block two to compare.</param>
        /// <returns>-1, 0, or 1 based on the sorting.</returns>
        public static int zRotNegativeCompare(Block firstBlock, Block secondBlock)
        {
            // Orders by Z ascending, then Y ascending; X is ignored.
            if (firstBlock.Position.Z > secondBlock.Position.Z)
            {
                return 1;
            }
            else if (firstBlock.Position.Z < secondBlock.Position.Z)
            {
                return -1;
            }
            else
            {
                if (firstBlock.Position.Y > secondBlock.Position.Y)
                {
                    return 1;
                }
                else if (firstBlock.Position.Y < secondBlock.Position.Y)
                {
                    return -1;
                }
                else return 0;
            }
        }

        /// <summary>
        /// formats a timespan object to be nice and readable
        /// 
        /// <1 minutes -> x seconds
        /// <1 hour    -> x minutes and y seconds (mm::ss)
        /// else       -> x hours, y minutes and z seconds (hh:mm:ss)
        /// 
        /// </summary>
        static public string FormatTime(TimeSpan timeSpan)
        {
            // Examples: 3725 s gives "1:02:05", 125 s gives "2:05", 1 s gives "1 second", 0 gives
            // "0 seconds". Fractions are truncated, so 59.9 s gives "59 seconds".
            if (timeSpan.TotalHours >= 1)
            {
                return string.Format("{0}:{1}:{2}", (int)timeSpan.TotalHours, timeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.Seconds.ToString().PadLeft(2, '0'));
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                return string.Format("{0}:{1}", timeSpan.Minutes, timeSpan.Seconds.ToString().PadLeft(2, '0'));
            }
            else
            {
                // Plural is used for every count but exactly 1.
                return string.Format("{0} second" + (timeSpan.Seconds == 1 ? "" : "s"), timeSpan.Seconds);
            }
        }
    }
}
