/*
 * Draws a textured rectangle spanned by two opposite corners. LoadContent builds one four-vertex
 * array with fixed texture coordinates and a six-entry index list. Render needs LoadContent to
 * have run first; it rewrites only each corner's X and Y, then draws two indexed triangles on the
 * graphics service's device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Blockt.Graphics
{
    public class QuadRenderComponent : DrawableGameComponent
    {
        VertexPositionTexture[] verts = null;
        short[] ib = null;

        public QuadRenderComponent(Game game) 
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            verts = new VertexPositionTexture[4];
            verts[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 1));
            verts[1] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1));
            verts[2] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0));
            verts[3] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 0));
            // Triangles 0-1-2 and 2-3-0 share the diagonal from vertex 0 to vertex 2, and together
            // they cover the quad.
            ib = new short[] { 0, 1, 2, 2, 3, 0 };
        }

        /// <summary>
        /// With v1 (0,0) and v2 (10,5) the corners become (10,0), (0,0), (0,5) and (10,5). Texture
        /// V is then 1 along v1.Y and 0 along v2.Y, and U is 1 along v2.X.
        /// </summary>
        public void Render(Vector2 v1, Vector2 v2)
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)base.Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsService.GraphicsDevice;

            // if you need to communicate dimensions - you can when you draw these individlual sprites...
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;

            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;

            verts[2].Position.X = v1.X;                        
            verts[2].Position.Y = v2.Y;

            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;

            device.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList,
                verts, 0, 4,
                ib, 0, 2);
        }
    }
}
