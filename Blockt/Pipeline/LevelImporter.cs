using System.IO;
using System.Xml.Serialization;
using BlocktShared.Components;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace BlocktPipeline
{
    /// <summary>
    /// Reads a level in the XML form that Level.Save writes, for the Levels/N content.
    /// </summary>
    [ContentImporter(".xml", DisplayName = "Blockt Level Importer", DefaultProcessor = "PassThroughProcessor")]
    public class LevelImporter : ContentImporter<Level>
    {
        public override Level Import(string filename, ContentImporterContext context)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return (Level)new XmlSerializer(typeof(Level)).Deserialize(fs);
            }
        }
    }
}
