/*
 * Draws a sky as a sphere model that is scaled up and recentred on the camera every frame, shaded
 * by an effect that samples a cube texture. The constructor loads the sphere, the named cube
 * texture from the Skyboxes folder and the skybox effect. Draw then assigns that effect to each
 * mesh part and feeds it the world, view, projection, texture and camera position before drawing
 * each mesh.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace Blockt.Graphics
{
    public class Skybox
    {
        Model skyBox;
        TextureCube skyBoxTexture;
        Effect skyBoxEffect;
        public Texture2D NormalDepthRT;

        /// <summary>
        /// Uniform scale applied to the sphere model in Draw.
        /// </summary>
        float size = 90f;

        public Skybox(string skyboxTexture, ContentManager Content)
        {
            this.skyBox = Content.Load<Model>("Models/sphere");
            this.skyBoxTexture = Content.Load<TextureCube>("Skyboxes/" + skyboxTexture);
            this.skyBoxEffect = Content.Load<Effect>("Effects/skybox");
        }

        public void Draw(Matrix view, Matrix projection, Vector3 cameraPosition)
        {
            foreach (EffectPass pass in skyBoxEffect.CurrentTechnique.Passes)
            {
                // Скайбокс задаётся как большая сфера со спец. эффектом
                foreach (ModelMesh mesh in skyBox.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = skyBoxEffect;
                        // Scale comes before translation, so the sphere is enlarged about its own
                        // centre and then moved onto the camera. For example, with the camera at
                        // (10, 0, 0), a model vertex at (1, 0, 0) ends up at (100, 0, 0).
                        // Reversing the order would scale the camera offset too.
                        part.Effect.Parameters["World"].SetValue(
                            Matrix.CreateScale(this.size)
                            * Matrix.CreateTranslation(cameraPosition));
                        part.Effect.Parameters["View"].SetValue(view);
                        part.Effect.Parameters["Projection"].SetValue(projection);
                        part.Effect.Parameters["SkyBoxTexture"].SetValue(this.skyBoxTexture);
                        part.Effect.Parameters["CameraPosition"].SetValue(cameraPosition);
                    }
                    mesh.Draw();
                }
            }
        
        }
    }
}
