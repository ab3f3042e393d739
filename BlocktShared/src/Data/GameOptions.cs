/*
 * Keeps the game's settings as static fields with their starting values. It also defines the
 * record of a finished level, which can be compared and stored with XmlSerializer. Completed
 * levels are held in a static dictionary keyed by an int. That dictionary has no initializer here,
 * so it is null until some other code assigns it.
 */
using System;
using System.Xml.Serialization;
using Ralredex.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BlocktShared;

namespace BlocktShared.Data
{
    /// <summary>
    /// Every member is static, so settings are read and changed through the type name and are
    /// shared by the whole process.
    /// </summary>
    public struct GameOptions
    {
        public static SerializableDictionary<int, CompletedLevel> completedLevels;
        public enum ViewType
        {
            isometric,
            aligned
        }
        public enum MovementType
        {
            CardinalA,
            CardinalB,
            Ordinal
        }
        public static ViewType currentView = ViewType.isometric;
        public static MovementType currentDirection = MovementType.CardinalA;
        public static float soundVolume = .7f;
        public static float musicVolume = .7f;
        public static bool tutorials = true;
    }
    public class CompletedLevel
    {
        public int Moves;
        public int Falls;
        /// <summary>
        /// XmlSerializer does not write a TimeSpan's value, so Elapsed is skipped. Its tick count
        /// is written instead under the element name Elapsed, and reading that element back
        /// rebuilds the TimeSpan from the ticks.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Elapsed;
        [XmlElement("Elapsed")]
        public long ElapsedTicks
        {
            get { return Elapsed.Ticks; }
            set { Elapsed = new TimeSpan(value); }
        }
        /// <summary>
        /// Compares Moves first, then Falls, then Elapsed, so the greater record is the worse
        /// result. Example: (12 moves, 0 falls, 40 s) &gt; (10 moves, 3 falls, 20 s) is true,
        /// because moves decide the result before falls are checked. When all three are equal, both
        /// operators return false. A null operand throws, since its fields are read directly.
        /// </summary>
        public static bool operator > (CompletedLevel one, CompletedLevel two)
        {
            if (one.Moves < two.Moves)
                    return false;
            if (one.Moves > two.Moves)
                return true;
            // moves are equal
            if (one.Falls < two.Falls)
                return false;
            if (one.Falls > two.Falls)
                return true;
            // falls are equal
            if (one.Elapsed < two.Elapsed)
                return false;
            if (one.Elapsed > two.Elapsed)
                return true;
            // moves, falls and times are equal
            return false;
        }
        /// <summary>
        /// Works as the mirror of the greater-than operator and uses the same order. For example,
        /// (10, 0, 30 s) &lt; (10, 1, 20 s) is true, because with equal moves the decision passes
        /// to falls.
        /// </summary>
        public static bool operator < (CompletedLevel one, CompletedLevel two)
        {
            if (one.Moves < two.Moves)
                return true;
            if (one.Moves > two.Moves)
                return false;
            // moves are equal
            if (one.Falls < two.Falls)
                return true;
            if (one.Falls > two.Falls)
                return false;
            // falls are equal
            if (one.Elapsed < two.Elapsed)
                return true;
            if (one.Elapsed > two.Elapsed)
                return false;
            // moves, falls and times are equal
            return false;
        }
        public CompletedLevel(int moves, int falls, TimeSpan elapsed)
        {
            Moves = moves;
            Falls = falls;
            Elapsed = elapsed;
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading. The fields start at zero until the serializer sets them.
        /// </summary>
        public CompletedLevel()
        {
        }
    }
}
