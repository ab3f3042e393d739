using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using BlocktShared.Components;
using Blockt.Screens;

namespace Blockt.Graphics
{
    //This class handles go from the original render targets to the final image.
    //It also created the sphere model and other resources that we need for this process.
    class DeferredRenderer : DrawableGameComponent
    {
        //Screen that the deferred renderer will use.
        GameplayScreen screen;

        //All render target used in the deferred rendering process.
        private RenderTarget2D colorRT;
        /// <summary>
        /// colorRT and normalDepthRT are bound together as the g-buffer, so they must keep the same
        /// size; only colorRT carries a depth buffer.
        /// </summary>
        private RenderTarget2D normalDepthRT;
        private RenderTarget2D lightRT;
        private Color[] lightColor;

        //Model used in drawing the point light.
        private Model sphereModel;

        //A half pixel used in the projective texture coords calculation.
        private Vector2 halfPixel;

        //Various classes used in drawing.
        private SpriteBatch spriteBatch;
        private Camera camera;
        private QuadRenderComponent quadRenderer;

        //Various effects used in drawing.
        private Effect clearBufferEffect;
        private Effect directionalLightEffect;
        private Effect pointLightEffect;
        private Effect finalCombineEffect;

        //The only constructor for the renderer.
        public DeferredRenderer(GameScreen screen) : base(screen.ScreenManager.Game)
        {
            // The cast throws InvalidCastException unless the screen is a GameplayScreen, which is
            // needed for LevelNum, the block collections and block enumeration.
            this.screen = (GameplayScreen)screen;
        }

        public override void Initialize()
        {
            base.Initialize();

            //Get the camera and create the quad renderer.
            camera = (Camera)Game.Services.GetService(typeof(Camera));
            // Camera must be registered as a game service before Initialize runs, otherwise camera
            // is null and every light pass fails.
            quadRenderer = new QuadRenderComponent(Game);

            //This adds the quad renderer as a component, which allows XNA to update it based on
            //the update cycle and to draw it for debugging purposes.
            Game.Components.Add(quadRenderer);
        }
        protected override void LoadContent()
        {
            //Get the width and height of the back buffer.
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = GraphicsDevice.PresentationParameters.BackBufferHeight;

            //Initialize all of the render targets, and specify that the color render target
            //should have a depth buffer as well.
            colorRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color,
                DepthFormat.Depth24);
            // The light pass runs with depth testing off, so this target has no depth buffer.
            lightRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color,
                DepthFormat.None);
            normalDepthRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color,
                DepthFormat.None);

            //Get the sphere model from the asset manager.
            sphereModel = AssetManager.SphereModel;

            //Calculate the half pixel for projective texture coordinates.
            halfPixel = new Vector2()
            {
                X = 0.5f / GraphicsDevice.PresentationParameters.BackBufferWidth,
                Y = 0.5f / GraphicsDevice.PresentationParameters.BackBufferHeight
            };

            //This function also gets the all of the needed effects from the asset manager.
            clearBufferEffect = AssetManager.ClearBufferEffect;
            directionalLightEffect = AssetManager.DirectionalLightEffect;
            pointLightEffect = AssetManager.PointLightEffect;
            finalCombineEffect = AssetManager.FinalCombineEffect;
            // Five entries, matching the Math.Min(..., 4) cap on the level-based index in Render.
            lightColor = new Color[5];

            // Indexed in the same way as AssetManager.Skyboxes, so each sky pairs with its
            // directional light tint.
            lightColor[0] = new Color(0.9f, 0.95f, 1.0f);
            lightColor[1] = new Color(0.95f, 0.9f, 1.0f);
            lightColor[2] = new Color(1.0f, 0.95f, 0.9f);
            lightColor[3] = new Color(0.95f, 0.9f, 1.0f);
            lightColor[4] = new Color(1.0f, 1.0f, 1.0f);

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            //Allow the component to load content.
            base.LoadContent();
        }

        //This function draws a directional light. The first three parameters specify what the light looks like, and the last parameter specifies
        //whether the light should calculate specular lighting.
        private void DrawDirectionalLight(Vector3 lightDirection, Color color, bool drawSpecular)
        {
            //Set the texture parameters for the effect, setting the color and normal/depth render targets as input.
            directionalLightEffect.Parameters["colorMap"].SetValue(colorRT);
            directionalLightEffect.Parameters["normalDepthMap"].SetValue(normalDepthRT);

            //This sets all of the light based parameters that the directional light effect will use.
            directionalLightEffect.Parameters["lightDirection"].SetValue(Vector3.TransformNormal(lightDirection, camera.view));
            directionalLightEffect.Parameters["Color"].SetValue(color.ToVector3());
            directionalLightEffect.Parameters["cameraPosition"].SetValue(camera.Position);

            //This sets the matrices and scalars required by the shader to project the texture coords to their correct locations on the screen, and to
            //specify whether this light draws specular lighting.
            directionalLightEffect.Parameters["InvertProjection"].SetValue(Matrix.Invert(camera.projection));
            // halfPixel lines up screen pixels with texel centres; at 1280x720 it is about
            // (0.00039, 0.00069).
            directionalLightEffect.Parameters["halfPixel"].SetValue(halfPixel);
            // Only the first of the two directional lights passes true.
            directionalLightEffect.Parameters["drawSpecular"].SetValue(drawSpecular);

            //Apply the effect, which actually sets all of the above variables into the shader.
            directionalLightEffect.Techniques[0].Passes[0].Apply();

            //Finally, render the quad.
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
        }

        //This function takes similar parameters to the above one, however applies to point lights. It contains no option for specular lighting.
        private void DrawPointLight(Vector3 lightPosition, Color color, float lightRadius, float lightIntensity)
        {
            //Set the texture parameters for the effect, setting the color and normal/depth render targets as input.
            pointLightEffect.Parameters["colorMap"].SetValue(colorRT);
            pointLightEffect.Parameters["normalDepthMap"].SetValue(normalDepthRT);

            //Create a Matrix that draws the sphere at the correct location with the correct radius, and set this as world matrix to
            //transform the light on the screen.
            Matrix sphereWorldMatrix = Matrix.CreateScale(lightRadius) * Matrix.CreateTranslation(lightPosition);
            // Scale comes before translation so the sphere grows about its own origin and then
            // moves to the light.
            pointLightEffect.Parameters["World"].SetValue(sphereWorldMatrix);

            pointLightEffect.Parameters["View"].SetValue(camera.view);
            pointLightEffect.Parameters["Projection"].SetValue(camera.projection);

            //This sets all of the light based parameters that the point light effect will use.
            pointLightEffect.Parameters["lightPosition"].SetValue(Vector3.Transform(lightPosition, camera.view));
            pointLightEffect.Parameters["Color"].SetValue(color.ToVector3());
            pointLightEffect.Parameters["lightRadius"].SetValue(lightRadius);
            pointLightEffect.Parameters["lightIntensity"].SetValue(lightIntensity);
            pointLightEffect.Parameters["cameraPosition"].SetValue(camera.Position);

            //This sets the matrices and scalars required by the shader to project the texture coords to their correct locations on the screen.
            pointLightEffect.Parameters["InvertProjection"].SetValue(Matrix.Invert(camera.projection));
            pointLightEffect.Parameters["halfPixel"].SetValue(halfPixel);

            //Find out if the camera is inside the point light and set the rasterizer state appropriately.
            var distance = Vector3.Distance(camera.Position, lightPosition);
            // With the camera inside the sphere the front faces lie behind it, so the front faces
            // are culled and the back faces drawn instead; this keeps the light visible.
            if (distance < lightRadius)
                GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            else
                GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // The light volume is not depth-tested against the scene.
            GraphicsDevice.DepthStencilState = DepthStencilState.None;

            //Apply the effect, which actually sets all of the above variables into the shader.
            pointLightEffect.Techniques[0].Passes[0].Apply();

            //This draws the actual sphere model while the point light effect is applied.
            foreach (ModelMesh mesh in sphereModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    //Set the vertex and index buffers to the ones the mesh part uses.
                    GraphicsDevice.Indices = meshPart.IndexBuffer;
                    // Each mesh part may use its own buffers, so both are bound again before every
                    // draw.
                    GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);

                    //Finally, draw the mesh part.
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
            // Restores the defaults so later drawing does not inherit the inside-sphere culling or
            // disabled depth.
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Colour goes to target 0 and normal/depth to target 1; the block and clear shaders must
        /// write in that order.
        /// </summary>
        private void SetGBuffer()
        {
            //Sets the render target to be the color and normal/depth render targets.
            GraphicsDevice.SetRenderTargets(colorRT, normalDepthRT);
        }

        //Clears the g-buffer, setting the values to ones that will not be colored in later.
        private void ClearGBuffer()
        {
            clearBufferEffect.Techniques[0].Passes[0].Apply();
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
        }

        //This function resolves the g-buffer and allows the values placed into the render targets to be
        //used in a shader.
        private void ResolveGBuffer()
        {
            // Unbinding the targets lets them be sampled as textures; XNA refuses a texture that
            // is still bound as a render target.
            GraphicsDevice.SetRenderTargets(null);
        }

        public void Render(GameTime gameTime)
        {
            //Get the graphics device, and choose the skybox to use based off of the current level.
            GraphicsDevice device = screen.ScreenManager.Game.GraphicsDevice;
            // Levels 1–15 map to 0, 16–30 to 1, and so on; level 61 and above stay at 4. Integer
            // division truncates, so level 0 also gives 0.
            int itemToDraw = Math.Min((screen.LevelNum - 1) / 15, 4);

            //Set the color and normal/depth render targets.
            SetGBuffer();

            //Clear the device to white.
            device.Clear(Color.White);

            //This function that clears the g-buffer is called.
            ClearGBuffer();

            //The two next lines are standard now.
            device.DepthStencilState = DepthStencilState.Default;
            // G-buffer writes must replace existing values, not blend with them.
            device.BlendState = BlendState.Opaque;

            //This sets the materials of the world and player blocks, then draws the world blocks.
            foreach (Block block in screen.WorldBlocks.Values)
                block.SetMaterials(false);

            // Materials are set on world and player blocks before anything is drawn; only the
            // world blocks are drawn in this pass.
            foreach (Block block in screen.PlayerBlocks)
                block.SetMaterials(true);

            foreach (Block block in screen.WorldBlocks.Values)
                block.Draw(camera);

            // The skybox is seen from inside, so its visible faces wind the other way and
            // clockwise culling is needed.
            device.RasterizerState = RasterizerState.CullClockwise;
            AssetManager.Skyboxes[itemToDraw].Draw(camera.view, camera.projection, camera.Position);
            device.RasterizerState = RasterizerState.CullCounterClockwise;

            //This function resolves the g-buffer, allowing its values to be used in a shader.
            ResolveGBuffer();

            //This function draws all of the lights in the level.
            DrawLights(gameTime, lightColor[itemToDraw]);
                       
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        //This function draws all of the lights.
        void DrawLights(GameTime gameTime, Color directionalColor)
        {
            //Set the light render target, and clear it to draw all of the lights.
            GraphicsDevice.SetRenderTarget(lightRT);
            // Pixels no light touches keep zero light.
            GraphicsDevice.Clear(Color.Transparent);
            // Each light is alpha-blended over the lights already drawn.
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;

            //This draws a point light for every block that has a sphere material.
            foreach (Block block in screen)
            {
                // Only blocks with a "Sphere" material emit a point light.
                if (block.CurrentMaterials.ContainsKey("Sphere"))
                {
                    // Whiteness is added to every channel, and the float Color constructor clamps
                    // to 1; LightColor (255,128,0) with whiteness 0.5 gives about (1, 1, 0.5).
                    Color light = new Color(block.CurrentMaterials["Sphere"].LightColor.R / 255f + block.whiteness,
                        block.CurrentMaterials["Sphere"].LightColor.G / 255f + block.whiteness,
                        block.CurrentMaterials["Sphere"].LightColor.B / 255f + block.whiteness);
                    // (0.5, 0.5, 0.5) through the block's World matrix is the block centre; every
                    // light has radius 4 and intensity 0.5.
                    DrawPointLight(Vector3.Transform(new Vector3(0.5f, 0.5f, 0.5f), block.World), light, 4f, 0.5f);
                }
            }

            //These two lines draw two separate directional lights: one that performs specular lighting, and one that does not.
            DrawDirectionalLight(new Vector3(0.4f, 0.5f, 0.2f), directionalColor, true);
            // A fill light from the opposite side at half the colour, alpha included, with no
            // specular.
            DrawDirectionalLight(new Vector3(-0.4f, -0.5f, -0.2f), directionalColor * 0.5f, false);

            //This resets back to our standard settings.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // Switching back to the back buffer frees colorRT and lightRT for sampling in the
            // combine step.
            GraphicsDevice.SetRenderTarget(null);
            //This combined the information in colorRT and lightRT to draw the final image.

            //Set the color map and the light map textures.
            finalCombineEffect.Parameters["colorMap"].SetValue(colorRT);
            finalCombineEffect.Parameters["lightMap"].SetValue(lightRT);
            finalCombineEffect.Parameters["halfPixel"].SetValue(halfPixel);

            //Finally, apply the effect and draw the fullscreen quad.
            finalCombineEffect.Techniques[0].Passes[0].Apply();
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
        }
    } 
}
