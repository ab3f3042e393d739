/*
 * Wraps one Texture2D behind a settable property. The parameterless constructor leaves Texture
 * null until it is assigned, while the other constructor sets it at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlocktShared.Materials
{
    public class TextureMaterial
    {
        #region Fields
        Texture2D texture;
         #endregion

        #region Properties
        public Texture2D Texture
        {
            get
            {
                return texture;
            }
            set
            {
                texture = value;
            }
        }
        
         #endregion
        #region Constructors
        public TextureMaterial()
        {
        }
        public TextureMaterial(Texture2D texture)
        {
            this.texture = texture;
        }
        #endregion
    }
}
