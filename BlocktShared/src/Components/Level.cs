/*
 * Describes a level as two collections, world blocks and player blocks, each keyed by grid
 * position and giving a block type. Load reads the level from "<number>.xml" in a folder relative
 * to the working directory, and Save writes it back to that file.
 */
using Microsoft.Xna.Framework;
using System.IO;
using BlocktShared.Materials;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Ralredex.Collections;

namespace BlocktShared.Components
{
    public struct Level
    {
        /// <summary>
        /// This path is resolved against the process's current directory.
        /// </summary>
        private static string baseFolder = "../../../Maps/";

        /// <summary>
        /// A private field, so XmlSerializer neither writes nor reads it. Load sets it from the
        /// number it was asked for.
        /// </summary>
        int levelNumber;

        /// <summary>
        /// Public fields, so XmlSerializer reads and writes them.
        /// </summary>
        public SerializableDictionary<Vector3, Block.BlockType> WorldBlocks;
        public SerializableDictionary<Vector3, Block.BlockType> PlayerBlocks;

        public Level(int levelNumber)
        {
            this.levelNumber = levelNumber;
            WorldBlocks = new SerializableDictionary<Vector3, Block.BlockType>();
            PlayerBlocks = new SerializableDictionary<Vector3, Block.BlockType>();
        }

        public Level(int levelNumber, SerializableDictionary<Vector3, Block.BlockType> worldBlocks, SerializableDictionary<Vector3, Block.BlockType> playerBlocks)
        {
            this.levelNumber = levelNumber;
            WorldBlocks = worldBlocks;
            PlayerBlocks = playerBlocks;
        }

        /// <summary>
        /// Returns null when the file does not exist. Errors from reading or deserializing are
        /// passed on to the caller.
        /// </summary>
        public static Level? Load(int levelNumber)
        {
            string fileName = levelNumber.ToString() + ".xml";
            if (!File.Exists(baseFolder + fileName))
                return null;
            using (FileStream fs = new FileStream(baseFolder + fileName, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer xmls = new XmlSerializer(typeof(Level));
                Level level = (Level)xmls.Deserialize(fs);
                // The number is restored after deserializing because the XML does not carry it.
                level.levelNumber = levelNumber;
                return level;
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file for this level number.
        /// </summary>
        public void Save()
        {
            XmlSerializer xmls = new XmlSerializer(typeof(Level));
            FileStream fs = new FileStream(baseFolder + levelNumber.ToString() + ".xml", FileMode.Create, FileAccess.Write);
            xmls.Serialize(fs, this);
            fs.Close();
        }
    }
}
