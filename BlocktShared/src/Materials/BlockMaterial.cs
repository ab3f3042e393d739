/*
 * Groups the data used to draw a block: lighting parameters, diffuse and bump-map texture
 * wrappers, and a light colour. The texture constructors wrap the two given textures and give each
 * instance its own default LightMaterial; only the light colour differs between the two
 * constructors.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BlocktShared.Materials
{
    public class BlockMaterial
    {
        private LightMaterial lightMaterial;
        private TextureMaterial diffuseTexture;
        private TextureMaterial bumpMapTexture;
        private Color lightColor;

        public LightMaterial LightMaterial
        {
            get { return lightMaterial; }
            set { lightMaterial = value; }
        }

        public TextureMaterial DiffuseTexture
        {
            get { return diffuseTexture; }
            set { diffuseTexture = value; }
        }

        public TextureMaterial BumpMapTexture
        {
            get { return bumpMapTexture; }
            set { bumpMapTexture = value; }
        }

        public Color LightColor
        {
            get { return lightColor; }
            set { lightColor = value; }
        }

        /// <summary>
        /// Leaves every reference null, so the properties must be set before use.
        /// </summary>
        public BlockMaterial() { }

        public BlockMaterial(Texture2D diffuse, Texture2D bump)
        {
            lightMaterial = new LightMaterial();
            diffuseTexture = new TextureMaterial(diffuse);
            bumpMapTexture = new TextureMaterial(bump);
            // Without a colour argument, the light colour defaults to black.
            lightColor = Color.Black;
        }

        public BlockMaterial(Texture2D diffuse, Texture2D bump, Color lightColor)
        {
            lightMaterial = new LightMaterial();
            diffuseTexture = new TextureMaterial(diffuse);
            bumpMapTexture = new TextureMaterial(bump);
            this.lightColor = lightColor;

        }
    }
}
