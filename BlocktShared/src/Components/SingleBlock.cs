/*
 * Builds the concrete block used for the Ground and Target types. It loads the chamfer model and
 * two texture-and-bump materials for its type, both with zero specular, and throws for any other
 * type. SetMaterials stores one of the two under the key "chamfer". Block.Draw looks materials up
 * by mesh name, so it finds this entry only if the model's mesh has that name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared.Materials;

namespace BlocktShared.Components
{
    /// <summary>
    /// A block that can have different materials.
    /// </summary>
    class SingleBlock : Block
    {
        #region Fields

        /// <summary>
        /// Index 0 is used when the flag passed to SetMaterials is false and index 1 when it is
        /// true. For both types the two entries are built from the same texture pair.
        /// </summary>
        private BlockMaterial[] material;

        #endregion

        #region Constructors
        public SingleBlock(Game game, Vector3 position, BlockType blockType)
            : base(game, position, blockType)
        {
            // Runs after the Block constructor, so CurrentMaterials already exists. Draw reads
            // this model through the Model property.
            this.model = game.Content.Load<Model>(@"Models/chamfer");
            Texture2D plain = game.Content.Load<Texture2D>(@"Textures/plain");

            switch (blockType)
            {
                case BlockType.Ground:
                    material = new BlockMaterial[2];
                    material[0] = new BlockMaterial(
                        game.Content.Load<Texture2D>(@"Textures/Ground/color"),
                        game.Content.Load<Texture2D>(@"Textures/Ground/bump")
                    );
                    material[1] = new BlockMaterial(
                        game.Content.Load<Texture2D>(@"Textures/Ground/color"),
                        game.Content.Load<Texture2D>(@"Textures/Ground/bump")
                    );
                    material[0].LightMaterial.SpecularIntensity = 0;
                    material[0].LightMaterial.SpecularColor = new Vector3(0.00f,0.00f,0.00f); 
                    material[1].LightMaterial.SpecularIntensity = 0;
                    material[1].LightMaterial.SpecularColor = new Vector3(0.00f,0.00f,0.00f);
                    break;
                case  BlockType.Target:
                    material = new BlockMaterial[2];
                    material[0] = new BlockMaterial(
                        game.Content.Load<Texture2D>(@"Textures/Target/color"),
                        game.Content.Load<Texture2D>(@"Textures/Target/bump")
                    );
                    material[1] = new BlockMaterial(
                        game.Content.Load<Texture2D>(@"Textures/Target/color"),
                        game.Content.Load<Texture2D>(@"Textures/Target/bump")
                    );

                    material[0].LightMaterial.SpecularIntensity = 0;
                    material[0].LightMaterial.SpecularColor = new Vector3(0.00f, 0.00f, 0.00f);
                    material[1].LightMaterial.SpecularIntensity = 0;
                    material[1].LightMaterial.SpecularColor = new Vector3(0.00f, 0.00f, 0.00f);
                    break;
                default:
                    // Block.CreateBlock sends only Ground and Target here, so this is reached only
                    // by direct construction with another type.
                    throw new InvalidOperationException("Cannot create a SingleBlock with this BlockType.");


            }
        }
        #endregion

        public override void SetMaterials(bool connected)
        {
            // A true flag selects material 1 and false selects material 0, replacing any entry
            // already under that key.
            this.CurrentMaterials["chamfer"] = material[connected?1:0];
        }
    }
}
