/*
 * Defines the shared base for unit-cube game pieces. It holds each block's grid position and world
 * matrices, picks by block type which subclass to build, decides which block types may join, draws
 * its model through a custom effect, fades a flash value each update, and gathers face-adjacent
 * neighbours. The constructor runs Initialize first, so CurrentMaterials exists before the
 * subclass constructor and SetMaterials fill it. Draw later looks those materials up by mesh name.
 * FindConnectedInDict walks a position-keyed dictionary to collect a touching group, and
 * CanStickTo filters pairs by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared.Materials;

namespace BlocktShared.Components
{
    /// <summary>
    /// A 1 x 1 x 1 cube with its corner at [0,0,0].
    /// </summary>
    public abstract class Block : GameComponent
    {
        #region Fields
        /// <summary>
        /// All three matrices start equal. Matrix.CreateWorld with forward -Z and up +Y adds no
        /// rotation, so World.Translation equals the spawn position. Box, Sphere and Draw all read
        /// World, not Position. Nothing in this class changes TargetWorld or OldWorld after
        /// construction.
        /// </summary>
        public Matrix World;
        public Matrix TargetWorld;
        public Matrix OldWorld;

        protected Model model;
        private Vector3 facingValue;
        private Vector3 upValue;
        private BlockType blockTypeValue;

        /// <summary>
        /// Passed only to the effects of the mesh named "Sphere" in Draw. Update shrinks it toward
        /// 0 and then holds it at 0 until something outside this class raises it again.
        /// </summary>
        public float whiteness;

        /// <summary>
        /// Keyed by mesh name. Draw needs an entry for every mesh in Model, or the dictionary
        /// lookup throws.
        /// </summary>
        public Dictionary<string, BlockMaterial> CurrentMaterials;

        /// <summary>
        /// Both start at the spawn position. FindConnectedInDict builds its neighbour keys from
        /// Position.
        /// </summary>
        public Vector3 OldPosition;
        public Vector3 Position;
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor to -Z. This matches the forward vector given to CreateWorld,
        /// as up matches its up vector.
        /// </summary>
        public Vector3 facing
        {
            get { return facingValue; }
            protected set { facingValue = value; }
        }

        public Vector3 up
        {
            get { return upValue; }
            protected set { upValue = value; }
        }

        /// <summary>
        /// The Model of the block.
        /// </summary>
        public Model Model
        {
            get { return model; }
        }

        public BlockType blockType
        {
            get { return blockTypeValue; }
            protected set { blockTypeValue = value; }
        }

        /// <summary>
        /// Axis-aligned and one unit on each side from World.Translation; any rotation in World is
        /// ignored. Example: a translation of (2,0,3) gives the box from (2,0,3) to (3,1,4).
        /// </summary>
        public BoundingBox Box
        {
            get
            {
                return new BoundingBox(World.Translation, World.Translation + new Vector3(1f));
            }
        }

        /// <summary>
        /// The centre is the cube centre (0.5,0.5,0.5) carried through World. The radius is just
        /// under half the edge, so two face-adjacent blocks, whose centres are 1 apart, have radii
        /// summing to 0.99 and their spheres do not intersect.
        /// </summary>
        public BoundingSphere Sphere
        {
            get
            {
                return new BoundingSphere(Vector3.Transform(new Vector3(0.5f), World), 0.495f);
            }
        }

        public static bool IsTarget(Block block)
        {
            return block.blockType == Block.BlockType.Target;
        }
        public static bool IsSnobby(Block block)
        {
            return block.blockType == Block.BlockType.Snobby;
        }
        #endregion

        #region Vertices

        /// <summary>
        /// 36 entries make 12 triangles, two per face of the unit cube with its corner at the
        /// origin. Each vertex carries its face's outward normal. The back face is split across
        /// entries 0–2 and 12–14, and the bottom across 3–5 and 27–29.
        /// </summary>
        private VertexPositionNormalTexture[] vertices;
        public VertexPositionNormalTexture[] Vertices
        {
            get
            {
                return vertices;
            }
        }
        #endregion

        /// <summary>
        /// Called explicitly from the constructor before anything else. This way the dictionary is
        /// ready when the derived constructor's body and SetMaterials write into it.
        /// </summary>
        public override void Initialize()
        {
            this.CurrentMaterials = new Dictionary<string, BlockMaterial>();
            base.Initialize();
        }

        /// <summary>
        /// Ground and Target become SingleBlock; Normal, Optional and Snobby become MultiBlock.
        /// SingleBlock's constructor throws for any type but Ground and Target, so this routing is
        /// what keeps it valid.
        /// </summary>
        public static Block CreateBlock(Game game, Vector3 position, BlockType blockType)
        {
            if (BlockType.Ground == blockType || BlockType.Target == blockType)
                return new SingleBlock(game, position, blockType);
            else
                return new MultiBlock(game, position, blockType);
        }

        public Block(Game game, Vector3 position, BlockType blockType)
            : base(game)
        {
            this.Initialize();
            // Position and OldPosition start equal, as do the three matrices below, so nothing
            // differs between old and current state until something moves the block.
            Position = OldPosition = position;
            facing = -Vector3.UnitZ;
            up = Vector3.UnitY;
            World = TargetWorld = OldWorld = Matrix.CreateWorld(position, -Vector3.UnitZ, Vector3.UnitY);
            this.blockType = blockType;

            //set up the vertices
            vertices = new VertexPositionNormalTexture[36];
            // Back vertices  
            vertices[0] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitZ, new Vector2(0, 1));
            vertices[1] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitZ, new Vector2(1, 1));
            vertices[2] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), -Vector3.UnitZ, new Vector2(0, 0));
            // Bottom vertices   
            vertices[3] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitY, new Vector2(1, 1));
            vertices[4] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), -Vector3.UnitY, new Vector2(1, 0));
            vertices[5] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitY, new Vector2(0, 1));
            // Left vertices    
            vertices[6] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitX, new Vector2(1, 1));
            vertices[7] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), -Vector3.UnitX, new Vector2(0, 0));
            vertices[8] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), -Vector3.UnitX, new Vector2(0, 1));
            vertices[9] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitX, new Vector2(1, 1));
            vertices[10] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), -Vector3.UnitX, new Vector2(1, 0));
            vertices[11] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), -Vector3.UnitX, new Vector2(0, 0));
            // Back vertices    
            vertices[12] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), -Vector3.UnitZ, new Vector2(0, 0));
            vertices[13] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitZ, new Vector2(1, 1));
            vertices[14] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), -Vector3.UnitZ, new Vector2(1, 0));
            // Top vertices    
            vertices[15] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), Vector3.UnitY, new Vector2(0, 1));
            vertices[16] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitY, new Vector2(1, 1));
            vertices[17] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), Vector3.UnitY, new Vector2(0, 0));
            vertices[18] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitY, new Vector2(1, 1));
            vertices[19] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitY, new Vector2(0, 1));
            vertices[20] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), Vector3.UnitY, new Vector2(0, 0));
            // Right vertices    
            vertices[21] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitX, new Vector2(0, 0));
            vertices[22] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), Vector3.UnitX, new Vector2(1, 1));
            vertices[23] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitX, new Vector2(1, 0));
            vertices[24] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitX, new Vector2(0, 0));
            vertices[25] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), Vector3.UnitX, new Vector2(0, 1));
            vertices[26] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), Vector3.UnitX, new Vector2(1, 1));
            // Bottom vertices   
            vertices[27] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitY, new Vector2(0, 1));
            vertices[28] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), -Vector3.UnitY, new Vector2(1, 0));
            vertices[29] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), -Vector3.UnitY, new Vector2(0, 0));
            // Front vertices    
            vertices[30] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), Vector3.UnitZ, new Vector2(1, 1));
            vertices[31] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), Vector3.UnitZ, new Vector2(1, 0));
            vertices[32] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitZ, new Vector2(0, 0));
            vertices[33] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), Vector3.UnitZ, new Vector2(1, 1));
            vertices[34] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitZ, new Vector2(0, 0));
            vertices[35] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), Vector3.UnitZ, new Vector2(0, 1));
        }
        public enum BlockType
        {
            Ground,
            Normal,
            Optional,
            Snobby,
            Target
        }
        /// <summary>
        /// Decides by this block's type whether it may join thatBlock. The rules are not symmetric.
        /// A Normal block asked about a Snobby one answers true when HasSnobby is false, but the
        /// Snobby block asked about the Normal one always answers false.
        /// </summary>
        public bool CanStickTo(Block thatBlock, bool HasSnobby)
        {
            switch (this.blockType)
            {
                case BlockType.Ground:
                    // Ground never sticks to anything; Target also falls through to the default
                    // false.
                    return false;
                case BlockType.Normal:
                case BlockType.Optional:
                    if (thatBlock.blockType == Block.BlockType.Normal || thatBlock.blockType == Block.BlockType.Optional)
                    {
                        return true;
                    }
                    // A Normal or Optional block accepts a Snobby neighbour only while the caller
                    // reports that the group has no Snobby yet.
                    if (thatBlock.blockType == Block.BlockType.Snobby && !HasSnobby)
                    {
                        return true;
                    }
                    return false;
                case BlockType.Snobby:
                    // A Snobby block accepts only another Snobby, whatever HasSnobby says.
                    if (thatBlock.blockType == Block.BlockType.Snobby)
                    {
                        return true;
                    }
                    return false;
                default: return false;
            }
        }

        public abstract void SetMaterials(bool isPlayerBlock);

        /// <summary>
        /// Sets world, view and projection from this block and the camera on every effect of every
        /// mesh, plus that mesh's textures and specular intensity, then draws the mesh. Each effect
        /// must expose the parameter names used here.
        /// </summary>
        public void Draw(Camera camera)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Only the mesh named "Sphere" gets the whiteness value, so the effects of
                    // other meshes need not declare it.
                    if (mesh.Name == "Sphere")
                    {
                        effect.Parameters["whiteness"].SetValue(whiteness);
                    }
                    effect.Parameters["World"].SetValue(World);

                    effect.Parameters["View"].SetValue(camera.view);
                    effect.Parameters["Projection"].SetValue(camera.projection);

                    // All three lookups use the mesh name as key, so SetMaterials must have stored
                    // a material under each mesh name before the first Draw.
                    effect.Parameters["Texture"].SetValue(this.CurrentMaterials[mesh.Name].DiffuseTexture.Texture);
                    effect.Parameters["NormalMap"].SetValue(this.CurrentMaterials[mesh.Name].BumpMapTexture.Texture);
                    effect.Parameters["SpecularIntensity"].SetValue(this.CurrentMaterials[mesh.Name].LightMaterial.SpecularIntensity);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Whiteness loses 10% per update and is zeroed once below 0.05. Starting from 1 it takes
        /// 29 multiplications to reach about 0.047, and the next update sets it to 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (whiteness > 0f)
            {
                if (whiteness < 0.05) whiteness = 0f;
                else whiteness *= 0.9f;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Depth-first flood fill over the six face neighbours, each found by adding or subtracting
        /// a unit axis from Position. Neighbours must be keyed at exactly those float positions,
        /// which holds for integer-valued coordinates. Results accumulate in connectedBlocks. This
        /// block is added only if a neighbour's recursion finds it in the dictionary. The
        /// List.Contains checks make the cost grow with the square of the group size, and recursion
        /// depth can reach the group size.
        /// </summary>
        public void FindConnectedInDict(Dictionary<Vector3, Block> thoseBlocks, ref List<Block> connectedBlocks)
        {
            // Adding the neighbour before recursing is what stops cycles. Any later visit sees it
            // in connectedBlocks and skips it.
            if (thoseBlocks.ContainsKey(this.Position + Vector3.UnitX) && !connectedBlocks.Contains(thoseBlocks[this.Position + Vector3.UnitX]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position + Vector3.UnitX]);
                thoseBlocks[this.Position + Vector3.UnitX].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
            if (thoseBlocks.ContainsKey(this.Position + Vector3.UnitY) && !connectedBlocks.Contains(thoseBlocks[this.Position + Vector3.UnitY]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position + Vector3.UnitY]);
                thoseBlocks[this.Position + Vector3.UnitY].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
            if (thoseBlocks.ContainsKey(this.Position + Vector3.UnitZ) && !connectedBlocks.Contains(thoseBlocks[this.Position + Vector3.UnitZ]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position + Vector3.UnitZ]);
                thoseBlocks[this.Position + Vector3.UnitZ].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
            if (thoseBlocks.ContainsKey(this.Position - Vector3.UnitX) && !connectedBlocks.Contains(thoseBlocks[this.Position - Vector3.UnitX]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position - Vector3.UnitX]);
                thoseBlocks[this.Position - Vector3.UnitX].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
            if (thoseBlocks.ContainsKey(this.Position - Vector3.UnitY) && !connectedBlocks.Contains(thoseBlocks[this.Position - Vector3.UnitY]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position - Vector3.UnitY]);
                thoseBlocks[this.Position - Vector3.UnitY].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
            if (thoseBlocks.ContainsKey(this.Position - Vector3.UnitZ) && !connectedBlocks.Contains(thoseBlocks[this.Position - Vector3.UnitZ]))
            {
                connectedBlocks.Add(thoseBlocks[this.Position - Vector3.UnitZ]);
                thoseBlocks[this.Position - Vector3.UnitZ].FindConnectedInDict(thoseBlocks, ref connectedBlocks);
            }
        }
    }
}
