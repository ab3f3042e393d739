/*
 * Builds a block drawn from two parts, a box and a sphere, and picks each part's textures by block
 * type when the block is created. Each part gets one material for the unconnected state and one
 * for the connected state. The constructor loads the model and all textures through the game's
 * content manager and fills two-slot arrays with them. SetMaterials later copies the slot that
 * matches the connection state into CurrentMaterials. SetMaterials depends on the constructor
 * having run first, because it only reads the arrays the constructor fills.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BlocktShared.Materials;

namespace BlocktShared.Components
{
    class MultiBlock : Block
    {
        /// <summary>
        /// Each array has exactly two slots: index 0 is used while not connected and index 1 while
        /// connected.
        /// </summary>
        BlockMaterial[] boxMaterials, sphereMaterials;
        /// <summary>
        /// Only the entries keyed "Sphere" and "HolyBox" are replaced, and any other entries in
        /// CurrentMaterials are left as they are. For example, connected = true puts
        /// sphereMaterials[1] and boxMaterials[1] in place, and false puts back slot 0.
        /// </summary>
        public override void SetMaterials(bool connected)
        {
            CurrentMaterials["Sphere"] = sphereMaterials[connected ? 1 : 0];
            CurrentMaterials["HolyBox"] = boxMaterials[connected ? 1 : 0];
        }
        public MultiBlock(Game game, Vector3 position, BlockType blockType)
            : base(game, position,blockType)
        {
            model = game.Content.Load<Model>("Models/block");
            // One flat normal texture is shared by both sphere materials of every block type.
            Texture2D normal = game.Content.Load<Texture2D>("Textures/flat");
            whiteness = 1;
            boxMaterials = new BlockMaterial[2];
            sphereMaterials = new BlockMaterial[2];
            switch (blockType)
            {
                case BlockType.Optional:
                    // Both box slots hold the same instance, so the box looks the same whether
                    // connected or not, and only the sphere changes.
                    boxMaterials[1] = boxMaterials[0] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Optional/HolyBox/color"),
                            game.Content.Load<Texture2D>("Textures/Normal/HolyBox/bump")
                        );
                    // Each sphere material gets its own color texture plus a per-type color value,
                    // which is how the two states of a type differ.
                    sphereMaterials[0] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Optional/Sphere/color0"),
                            normal,
                            new Color(.5f,.5f,0f)
                        );
                    sphereMaterials[1] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Normal/Sphere/color1"),
                            normal,
                            new Color(0,.25f,.75f)
                        );
                    break;
                case BlockType.Snobby:
                    boxMaterials[1] = boxMaterials[0] =
                        new BlockMaterial(
                             game.Content.Load<Texture2D>("Textures/Snobby/HolyBox/color"),
                             game.Content.Load<Texture2D>("Textures/Normal/HolyBox/bump")
                         );
                    sphereMaterials[0] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Snobby/Sphere/color0"),
                            normal,
                            new Color(1,0,0)
                        );
                    sphereMaterials[1] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Snobby/Sphere/color1"),
                            normal,
                            new Color(.4f,0,.6f)
                        );
                    break;
                // Every block type other than Optional and Snobby falls through to here and gets
                // the Normal textures.
                default:
                    boxMaterials[1] = boxMaterials[0] =
                        new BlockMaterial(
                             game.Content.Load<Texture2D>("Textures/Normal/HolyBox/color"),
                             game.Content.Load<Texture2D>("Textures/Normal/HolyBox/bump")
                         );
                    sphereMaterials[0] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Normal/Sphere/color0"),
                            normal,
                            new Color(0,1,0)
                        );
                    sphereMaterials[1] =
                        new BlockMaterial(
                            game.Content.Load<Texture2D>("Textures/Normal/Sphere/color1"),
                            normal,
                            new Color(0, .3f, .7f)
                        );
                    break;
            }
            // These values are set after the switch so that every block type gets the same ones:
            // .1 for the box and .2 for the sphere. Because both box slots share one instance, the
            // two box assignments write to the same object.
            boxMaterials[0].LightMaterial.SpecularIntensity = .1f;
            sphereMaterials[0].LightMaterial.SpecularIntensity = .2f;
            boxMaterials[1].LightMaterial.SpecularIntensity = .1f;
            sphereMaterials[1].LightMaterial.SpecularIntensity = .2f;
        }
    }
}
