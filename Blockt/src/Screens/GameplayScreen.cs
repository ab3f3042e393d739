/*
 * Runs one level of a block-rolling puzzle. SetupLevel builds world blocks and player-controlled
 * block groups from AssetManager.Levels. HandleInput turns arrows, pad and stick into Move calls,
 * and MoveX/MoveZ ask CanMoveX/CanMoveZ for a pivot before starting a group's quarter-turn. Update
 * reverses any turning group that hits something. When a group's animation ends, AnimationStopped
 * re-keys its blocks in WorldBlocks, merges neighbours, lets LookDown settle or drop groups, and
 * calls CheckVictory. WorldBlocks is the shared grid for all of these: it holds every block,
 * player blocks included, keyed by cell, so every move must be followed by re-keying.
 */
#region Using Statements
using System;
using System.Threading;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Blockt.Graphics;
using BlocktShared.Components;
using BlocktShared.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ralredex.Collections;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace Blockt.Screens
{
    class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Playing takes movement input; Editing takes mouse picking, block placement and level
        /// switching, and is toggled with the tilde key.
        /// </summary>
        enum GameStates
        {
            Playing,
            Editing
        }
        /// <summary>
        /// Taken from the game's services in the constructor. Its Destination follows the player
        /// blocks, and its RotationCount turns the on-screen direction into a world axis in Move.
        /// </summary>
        Camera camera;
        /// <summary>
        /// Type given to blocks placed with the right mouse button in Editing; the scroll wheel
        /// cycles it.
        /// </summary>
        Block.BlockType currentBlockType;
        /// <summary>
        /// Normal of the nearest face under the mouse ray, in the block's local space. It decides
        /// where a right-click places the new block, and the edit overlay shows it.
        /// </summary>
        Vector3 targetNormal;
        /// <summary>
        /// Position of the block under the mouse, kept only for the edit overlay.
        /// </summary>
        Vector3 targetBlock;
        GameStates gameState;
        /// <summary>
        /// Mouse state from the previous HandleInput, used to find click and wheel changes. It is
        /// not updated on frames where the pause menu opens.
        /// </summary>
        MouseState oldMouse;
        
        /// <summary>
        /// Set from AssetManager in LoadContent; they are null until then.
        /// </summary>
        SoundEffect blockMove, blockAttach, blockCollide, blockFall, cantMoveSound;
        /// <summary>
        /// Latch so the can't-move sound plays once per press. It is cleared only when every arrow,
        /// d-pad direction and the left stick are released.
        /// </summary>
        bool cantMovePlayed;
        int levelNum;
        /// <summary>
        /// Counts calls to MoveX/MoveZ that started at least one group, not the number of groups
        /// moved.
        /// </summary>
        int moves;
        /// <summary>
        /// Counted in ResetLevel when a group was falling at the time of the reset.
        /// </summary>
        int falls;
        /// <summary>
        /// Times the current level for CompletedLevel. SetupLevel only calls Start, so paths that
        /// want a fresh time call Reset first.
        /// </summary>
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// DateTime ticks of the last move sound, so sounds from groups stopping together are
        /// spaced at least 5 ms apart.
        /// </summary>
        long movePlayed;

        /// <summary>
        /// Set in the constructor so the first Update shows the level's help screen exactly once.
        /// </summary>
        bool checkTutorial;

        /// <summary>
        /// Created in LoadContent and added to the game's components; Draw calls its Render before
        /// the 2D overlay.
        /// </summary>
        DeferredRenderer dr;
        /// <summary>
        /// Darkening level from 0 to 1 while another screen covers this one. It moves 1/32 per
        /// Update, so 32 updates take it from clear to full.
        /// </summary>
        float pauseAlpha;

        /// <summary>
        /// Every block of the level keyed by its grid cell, including the blocks that belong to
        /// player groups.
        /// </summary>
        Dictionary<Vector3, Block> worldBlocks = new Dictionary<Vector3, Block>();
        /// <summary>
        /// The groups the player moves; blocks merge into them as they touch.
        /// </summary>
        List<BlockGroup> playerGroupList = new List<BlockGroup>();
        public Dictionary<Vector3, Block> WorldBlocks { get { return worldBlocks; } protected set { worldBlocks = value; } }
        public List<BlockGroup> playerGroups { get { return this.playerGroupList; } protected set { this.playerGroupList = value; } }
        /// <summary>
        /// Builds a fresh list on each read by walking all groups. Methods such as CheckAdjacent
        /// and CanMoveX read it inside loops, so each read costs a full pass.
        /// </summary>
        public List<Block> PlayerBlocks
        {
            get
            {
                List<Block> bs = new List<Block>();
                foreach (BlockGroup bg in playerGroups)
                    bs.AddRange(bg.Blocks);
                return bs;
            }
        }

        public int LevelNum { get { return this.levelNum; } }
        /// <summary>
        /// Yields world blocks and then group blocks. Player blocks are also stored in WorldBlocks
        /// after SetupLevel, so they can come out of both loops.
        /// </summary>
        public IEnumerator<Block> GetEnumerator()
        {
            foreach (Block b in WorldBlocks.Values)
                yield return b;
            foreach (BlockGroup bg in playerGroups)
                foreach (Block b in bg.Blocks)
                    yield return b;
        }

        /// <summary>
        /// The game must already have a Camera registered as a service, or camera ends up null.
        /// levelNum is 1-based.
        /// </summary>
        public GameplayScreen(ScreenManager screenManager, int levelNum)
        {
            this.ScreenManager = screenManager;
            this.levelNum = levelNum;

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            gameState = GameStates.Playing;
            currentBlockType = Block.BlockType.Ground;

            cantMovePlayed = false;

            camera = (Camera)this.ScreenManager.Game.Services.GetService(typeof(Camera));
            checkTutorial = true;
        }
        /// <summary>
        /// Polls AssetManager.LoadComplete every 100 ms and blocks the calling thread until it is
        /// true. After that it creates the renderer, takes the sounds and builds the level.
        /// ResetElapsedTime keeps the game loop from treating the wait as one long frame to catch
        /// up on.
        /// </summary>
        public override void LoadContent()
        {
            while (!AssetManager.LoadComplete)
            {
                Thread.Sleep(100);
            }
            dr = new DeferredRenderer(this);
            dr.Initialize();
            ScreenManager.Game.Components.Add(dr);

            blockMove = AssetManager.BlockMove;
            blockAttach = AssetManager.BlockAttach;
            blockCollide = AssetManager.BlockCollide;
            blockFall = AssetManager.BlockFall;
            cantMoveSound = AssetManager.CantMove;

            SetupLevel();

            ScreenManager.Game.ResetElapsedTime();
        }
        /// <summary>
        /// Takes the level's blocks and the renderer out of the game's components again.
        /// </summary>
        public override void UnloadContent()
        {
            ClearLevel();
            ScreenManager.Game.Components.Remove(dr);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base always receives false for coveredByOtherScreen. Being covered only affects
            // pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);

            if (checkTutorial)
            {
                checkTutorial = false;
                // The flag is cleared before the call, so the help screen added here is not added
                // again on later updates.
                CheckTutorial();
            }

            // Fades toward darkened while covered and back while not, clamped to the 0..1 range.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + (1f / 32), 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - (1f / 32), 0);

            if (IsActive)
            {
                if (gameState == GameStates.Playing)
                {
                    // Update target camera position
                    Vector3 accum = Vector3.Zero;
                    // Groups at rest (FallVelocity 0) feed the camera average. Groups in the
                    // middle of a turn are tested for a collision and sent back if one is found.
                    foreach (BlockGroup bg in playerGroups)
                    {
                        if (bg.FallVelocity == 0)
                        {
                            foreach (Block b in bg.Blocks)
                                accum += b.Position;
                        }
                        if (bg.rotDirection != BlockGroup.RotationDirection.none)
                        {
                            // For a group-against-group hit, CollisionsExist has already called
                            // Reverse on both groups. Reverse is then called on bg again here.
                            if (CollisionsExist(bg))
                            {
                                if (bg.Reverse())
                                {
                                    blockCollide.Play(GameOptions.soundVolume, 0, 0);
                                }
                            }
                        }
                    }

                    // The divisor counts every player block, including those in falling groups
                    // that were left out of accum. If accum is exactly zero, the camera keeps its
                    // old destination.
                    if (accum != Vector3.Zero)
                    {
                        camera.Destination = accum / PlayerBlocks.Count;
                    }
                }
            }
        }
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            KeyboardState lastKeyboardState = input.LastKeyboardStates[playerIndex];

            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
            GamePadState lastGamePadState = input.LastGamePadStates[playerIndex];

            // The mouse is read directly, not through InputState, so only the Editing branch and
            // oldMouse depend on it.
            MouseState mouseState = Mouse.GetState();

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            // Opening the pause menu skips all other input on that frame.
            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(this), ControllingPlayer);
            }

            else
            {
                //Check for camera rotation buttons
                if ((keyboardState.IsKeyDown(Keys.OemPlus) && !lastKeyboardState.IsKeyDown(Keys.OemPlus)) ||
                    (keyboardState.IsKeyDown(Keys.Add) && !lastKeyboardState.IsKeyDown(Keys.Add)) ||
                    ((gamePadState.IsButtonDown(Buttons.RightShoulder) && !lastGamePadState.IsButtonDown(Buttons.RightShoulder))))
                {
                    camera.Rotate(false);
                }
                else if ((keyboardState.IsKeyDown(Keys.OemMinus) && !lastKeyboardState.IsKeyDown(Keys.OemMinus)) ||
                         (keyboardState.IsKeyDown(Keys.Subtract) && !lastKeyboardState.IsKeyDown(Keys.Subtract)) ||
                         (gamePadState.IsButtonDown(Buttons.LeftShoulder) && !lastGamePadState.IsButtonDown(Buttons.LeftShoulder)))
                {
                    camera.Rotate(true);
                }

                // Alt tilts fully. The triggers give an analog tilt taken from whichever is
                // pressed further. With neither, the view returns to normal every frame.
                if (keyboardState.IsKeyDown(Keys.LeftAlt) || keyboardState.IsKeyDown(Keys.RightAlt))
                {
                    camera.LookUp(1);
                }
                else if (gamePadState.Triggers.Left > 0.01f || gamePadState.Triggers.Right > 0.01f)
                {
                    camera.LookUp(MathHelper.Max(gamePadState.Triggers.Left, gamePadState.Triggers.Right));
                }
                else
                {
                    camera.LookNormal();
                }

                // Moving the right stick detaches the camera from the player; clicking the stick
                // reattaches it.
                if (gamePadState.ThumbSticks.Right.Length() > 0.05f)
                {
                    camera.Free = true;
                    camera.Pan(gamePadState.ThumbSticks.Right * 0.5f);
                }

                if (gamePadState.IsButtonDown(Buttons.RightStick))
                {
                    camera.Free = false;
                }

                // Held numpad keys pan 0.1 per frame on each axis. NumPad5 reattaches the camera
                // as the stick click does.
                if (keyboardState.IsKeyDown(Keys.NumPad1))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(-0.1f, -0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad2))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(-0.0f, -0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad3))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(0.1f, -0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad4))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(-0.1f, -0.0f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad6))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(0.1f, -0.0f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad7))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(-0.1f, 0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad8))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(0.0f, 0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad9))
                {
                    camera.Free = true;
                    camera.Pan(new Vector2(0.1f, 0.1f));
                }
                if (keyboardState.IsKeyDown(Keys.NumPad5))
                {
                    camera.Free = false;
                }

                if (gameState == GameStates.Playing)
                {
                    // Holding Y passes slowMo to the group rotations.
                    bool slowMo = gamePadState.IsButtonDown(Buttons.Y) || keyboardState.IsKeyDown(Keys.Y);

                    // CardinalA movement maps the arrows straight to directions 0 to 3. The
                    // isometric view with the other movement types uses a rotated mapping instead.
                    if (GameOptions.currentView != GameOptions.ViewType.isometric || GameOptions.currentDirection == GameOptions.MovementType.CardinalA)
                    {
                        // These are checked while held, not on the press, so Move runs every
                        // frame. MoveX/MoveZ skip groups that are still animating, so a held arrow
                        // starts the next roll when the previous one ends.
                        if (keyboardState.IsKeyDown(Keys.Left)  || gamePadState.IsButtonDown(Buttons.DPadLeft)  || gamePadState.ThumbSticks.Left.X < -0.5f) Move(0, slowMo);
                        if (keyboardState.IsKeyDown(Keys.Up)    || gamePadState.IsButtonDown(Buttons.DPadUp)    || gamePadState.ThumbSticks.Left.Y >  0.5f) Move(1, slowMo);
                        if (keyboardState.IsKeyDown(Keys.Right) || gamePadState.IsButtonDown(Buttons.DPadRight) || gamePadState.ThumbSticks.Left.X >  0.5f) Move(2, slowMo);
                        if (keyboardState.IsKeyDown(Keys.Down)  || gamePadState.IsButtonDown(Buttons.DPadDown)  || gamePadState.ThumbSticks.Left.Y < -0.5f) Move(3, slowMo);
                    }
                    else
                    {
                        if (GameOptions.currentDirection == GameOptions.MovementType.CardinalB)
                        {
                            // CardinalB shifts the mapping by one step: Left gives 3, Up 0, Right
                            // 1 and Down 2.
                            if (keyboardState.IsKeyDown(Keys.Left) || gamePadState.IsButtonDown(Buttons.DPadLeft) || gamePadState.ThumbSticks.Left.X < -0.5f) Move(3, slowMo);
                            if (keyboardState.IsKeyDown(Keys.Up) || gamePadState.IsButtonDown(Buttons.DPadUp) || gamePadState.ThumbSticks.Left.Y > 0.5f) Move(0, slowMo);
                            if (keyboardState.IsKeyDown(Keys.Right) || gamePadState.IsButtonDown(Buttons.DPadRight) || gamePadState.ThumbSticks.Left.X > 0.5f) Move(1, slowMo);
                            if (keyboardState.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.DPadDown) || gamePadState.ThumbSticks.Left.Y < -0.5f) Move(2, slowMo);
                        }
                        if (GameOptions.currentDirection == GameOptions.MovementType.Ordinal)
                        {
                            // Ordinal moves only on diagonal pairs. The stick uses a 0.3
                            // threshold on both axes, lower than the 0.5 single-axis threshold, so
                            // diagonals are reachable.
                            if ((keyboardState.IsKeyDown(Keys.Left) && keyboardState.IsKeyDown(Keys.Up)) || (gamePadState.IsButtonDown(Buttons.DPadLeft) && gamePadState.IsButtonDown(Buttons.DPadUp)) || (gamePadState.ThumbSticks.Left.X < -0.3f && gamePadState.ThumbSticks.Left.Y > 0.3f))
                            {
                                // A single arrow alone moves nothing in Ordinal mode; only the
                                // four diagonal pairs call Move.
                                Move(0, slowMo);
                            }
                            if ((keyboardState.IsKeyDown(Keys.Right) && keyboardState.IsKeyDown(Keys.Up)) || (gamePadState.IsButtonDown(Buttons.DPadRight) && gamePadState.IsButtonDown(Buttons.DPadUp)) || (gamePadState.ThumbSticks.Left.X > 0.3f && gamePadState.ThumbSticks.Left.Y > 0.3f))
                            {
                                Move(1, slowMo);
                            }
                            if ((keyboardState.IsKeyDown(Keys.Right) && keyboardState.IsKeyDown(Keys.Down)) || (gamePadState.IsButtonDown(Buttons.DPadRight) && gamePadState.IsButtonDown(Buttons.DPadDown)) || (gamePadState.ThumbSticks.Left.X > 0.3f && gamePadState.ThumbSticks.Left.Y < -0.3f))
                            {
                                Move(2, slowMo);
                            }
                            if ((keyboardState.IsKeyDown(Keys.Left) && keyboardState.IsKeyDown(Keys.Down)) || (gamePadState.IsButtonDown(Buttons.DPadLeft) && gamePadState.IsButtonDown(Buttons.DPadDown)) || (gamePadState.ThumbSticks.Left.X < -0.3f && gamePadState.ThumbSticks.Left.Y < -0.3f))
                            {
                                Move(3, slowMo);
                            }
                        }
                    }

                    // Re-arms the can't-move sound once all direction input is released, with the
                    // stick counted as released below a length of 0.05.
                    if (!keyboardState.IsKeyDown(Keys.Up) && !keyboardState.IsKeyDown(Keys.Right) && !keyboardState.IsKeyDown(Keys.Left) && !keyboardState.IsKeyDown(Keys.Down)
                        && !gamePadState.IsButtonDown(Buttons.DPadUp) && !gamePadState.IsButtonDown(Buttons.DPadRight) && !gamePadState.IsButtonDown(Buttons.DPadLeft) && !gamePadState.IsButtonDown(Buttons.DPadDown)
                        && gamePadState.ThumbSticks.Left.Length() < 0.05f)
                    {
                        cantMovePlayed = false;
                    }

                    if ((keyboardState.IsKeyDown(Keys.Back) && !lastKeyboardState.IsKeyDown(Keys.Back))
                        || (keyboardState.IsKeyDown(Keys.Delete) && !lastKeyboardState.IsKeyDown(Keys.Delete))
                        || (gamePadState.IsButtonDown(Buttons.Back) && !lastGamePadState.IsButtonDown(Buttons.Back)))
                    {
                        // This reset leaves moves and the stopwatch running. A group that is
                        // falling at that moment adds one to falls.
                        ResetLevel();
                    }

                    if (keyboardState.IsKeyDown(Keys.OemTilde) && !lastKeyboardState.IsKeyDown(Keys.OemTilde))
                    {
                        // The level is rebuilt from its stored layout before editing, so edits
                        // start from a clean layout and not from a half-played one.
                        ResetLevel();
                        gameState = GameStates.Editing;
                        ScreenManager.Game.IsMouseVisible = true;
                    }
                }

                else if (gameState == GameStates.Editing)
                {
                    // Builds a picking ray by unprojecting the cursor at depth 0 (near plane) and
                    // depth 1 (far plane) and joining the two points.
                    int mouseX = mouseState.X;
                    int mouseY = mouseState.Y;

                    Vector3 mouseStartPos = new Vector3(mouseX, mouseY, 0);
                    Vector3 mouseEndPos = new Vector3(mouseX, mouseY, 1);

                    Matrix world = Matrix.Identity;

                    Vector3 nearPoint = ScreenManager.Game.GraphicsDevice.Viewport.Unproject(mouseStartPos, camera.projection, camera.view, world);
                    Vector3 farPoint = ScreenManager.Game.GraphicsDevice.Viewport.Unproject(mouseEndPos, camera.projection, camera.view, world);

                    Vector3 direction = farPoint - nearPoint;
                    direction.Normalize();

                    Ray mouseRay = new Ray(nearPoint, direction);

                    // Keeps the block whose box the ray enters nearest its origin. World blocks
                    // and player blocks are both searched.
                    Block closestBlock = null;
                    float closestBlockIntersection = float.MaxValue;

                    foreach (Block thisBlock in WorldBlocks.Values)
                    {

                        BoundingBox bb = thisBlock.Box;

                        float? intersection = mouseRay.Intersects(bb);

                        if (intersection != null)
                        {
                            if (intersection < closestBlockIntersection)
                            {
                                closestBlock = thisBlock;
                                closestBlockIntersection = (float)intersection;
                            }
                        }
                    }
                    foreach (Block thisBlock in PlayerBlocks)
                    {

                        BoundingBox bb = thisBlock.Box;

                        float? intersection = mouseRay.Intersects(bb);

                        if (intersection != null)
                        {
                            if (intersection < closestBlockIntersection)
                            {
                                closestBlock = thisBlock;
                                closestBlockIntersection = (float)intersection;
                            }
                        }
                    }
                    if (closestBlock != null)
                    {
                        targetBlock = closestBlock.Position;

                        // A left-click on the press frame removes the block from the grid and from
                        // any group, then disposes it.
                        if (mouseState.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Released)
                        {
                            WorldBlocks.Remove(closestBlock.Position);
                            foreach (BlockGroup bg in playerGroups)
                                bg.Blocks.Remove(closestBlock);
                            closestBlock.Dispose();
                        }

                        // Moves the ray into the block's local space so the triangle test can use
                        // the untransformed vertex positions.
                        Matrix inverseWorld = Matrix.Invert(Matrix.CreateWorld(closestBlock.Position, closestBlock.facing, closestBlock.up));

                        mouseRay.Position = Vector3.Transform(mouseRay.Position, inverseWorld);
                        mouseRay.Direction = Vector3.TransformNormal(mouseRay.Direction, inverseWorld);

                        float? minDistance = null;

                        // 36 vertices make 12 triangles, two per cube face, so the loop steps by
                        // 3. The normal of the first vertex of the nearest hit triangle is taken
                        // as the face normal.
                        for (int x = 0; x < 36; x += 3)
                        {
                            float? distance;

                            Vector3 v1 = closestBlock.Vertices[x + 0].Position;
                            Vector3 v2 = closestBlock.Vertices[x + 1].Position;
                            Vector3 v3 = closestBlock.Vertices[x + 2].Position;

                            RayIntersectsTriangle(ref mouseRay, ref v1, ref v2, ref v3, out distance);

                            if (distance != null)
                            {
                                if (minDistance == null || distance < minDistance)
                                {
                                    minDistance = distance;
                                    targetNormal = closestBlock.Vertices[x + 0].Normal;
                                }
                            }
                        }

                        if (mouseState.RightButton == ButtonState.Pressed && oldMouse.RightButton == ButtonState.Released)
                        {
                            // The face normal is transformed as a point by the block's World. If
                            // World is a plain translation to (2,0,5), a normal of (1,0,0) places
                            // the new block at (3,0,5). Dictionary.Add throws if that cell is
                            // already taken.
                            Block b = Block.CreateBlock(ScreenManager.Game, Vector3.Transform(targetNormal, closestBlock.World), currentBlockType);
                            WorldBlocks.Add(b.Position, b);
                            // With Shift held, the new block also becomes a one-block player
                            // group. Saving and leaving Editing rebuilds the level, which turns it
                            // into a normal player group.
                            if (keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift))
                            {
                                playerGroups.Add(new BlockGroup(ScreenManager.Game, b));
                            }
                            ScreenManager.Game.Components.Add(b);
                        }

                        if (keyboardState.IsKeyDown(Keys.Space))
                        {
                            // Space centres the camera on the block under the mouse without
                            // detaching it.
                            camera.Destination = closestBlock.Position;
                        }
                    }

                    // The wheel steps through the block type's underlying values and wraps between
                    // Ground and Target in both directions.
                    if (mouseState.ScrollWheelValue > oldMouse.ScrollWheelValue) 
                    {
                        if (currentBlockType == Block.BlockType.Target)
                            currentBlockType = Block.BlockType.Ground;
                        else
                            currentBlockType = currentBlockType + 1;
                    }
                    if (mouseState.ScrollWheelValue < oldMouse.ScrollWheelValue) 
                    {
                        if (currentBlockType == Block.BlockType.Ground)
                            currentBlockType = Block.BlockType.Target;
                        else
                            currentBlockType = currentBlockType - 1;
                    }

                    if (keyboardState.IsKeyDown(Keys.OemTilde) && !lastKeyboardState.IsKeyDown(Keys.OemTilde))
                    {
                        // Saves, reloads this level into AssetManager.Levels (index levelNum - 1)
                        // and rebuilds from it, so play resumes on the saved layout. Reading Value
                        // throws if Level.Load returns nothing.
                        SaveLevel();
                        AssetManager.Levels[levelNum - 1] = Level.Load(levelNum).Value;
                        ResetLevel();
                        stopwatch.Reset();
                        stopwatch.Start();
                        ScreenManager.Game.IsMouseVisible = false;
                        gameState = GameStates.Playing;
                    }

                    if (keyboardState.IsKeyDown(Keys.OemOpenBrackets) && !lastKeyboardState.IsKeyDown(Keys.OemOpenBrackets))
                    {
                        // The level cannot go below 1 because SetupLevel indexes Levels with
                        // levelNum - 1.
                        if (levelNum > 1)
                        {
                            ClearLevel();
                            levelNum--;
                            SetupLevel();
                            moves = 0;
                            falls = 0;
                        }
                    }

                    // Nor can it go above the last level in AssetManager.Levels.
                    if (keyboardState.IsKeyDown(Keys.OemCloseBrackets) && !lastKeyboardState.IsKeyDown(Keys.OemCloseBrackets) && levelNum < AssetManager.Levels.Length)
                    {
                        ClearLevel();
                        levelNum++;
                        SetupLevel();
                        moves = 0;
                        falls = 0;
                    }

                }
                // Saved on every non-pause frame so click and wheel changes are seen only once.
                oldMouse = mouseState;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // The 3D scene is rendered first; the sprite batch below draws text on top of it.
            dr.Render(gameTime);

            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // The edit overlay places three lines at 30, 60 and 90 pixels above the bottom edge.
            if (gameState == GameStates.Editing)
            {
                string blockType;
                switch (currentBlockType)
                {
                    case Block.BlockType.Ground:
                        blockType = "Ground";
                        break;
                    case Block.BlockType.Normal:
                        blockType = "Normal";
                        break;
                    case Block.BlockType.Optional:
                        blockType = "Optional";
                        break;
                    case Block.BlockType.Snobby:
                        blockType = "Snobby";
                        break;
                    case Block.BlockType.Target:
                        blockType = "Target";
                        break;
                    default:
                        blockType = "None";
                        break;
                }
                sb.DrawString(ScreenManager.BaseFont, "Block Type: " + blockType, new Vector2(10, ScreenManager.Game.GraphicsDevice.Viewport.Height - 30), Color.White, 0, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);

                sb.DrawString(ScreenManager.BaseFont, "Target: (" + targetBlock.X + ", " + targetBlock.Y + ", " + targetBlock.Z + ")", new Vector2(10, ScreenManager.Game.GraphicsDevice.Viewport.Height - 60), Color.White, 0, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
                sb.DrawString(ScreenManager.BaseFont, "Normal: (" + targetNormal.X + ", " + targetNormal.Y + ", " + targetNormal.Z + ")", new Vector2(10, ScreenManager.Game.GraphicsDevice.Viewport.Height - 90), Color.White, 0, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
            }
            sb.DrawString(ScreenManager.BaseFont, "Level " + levelNum.ToString(), new Vector2(128, 72), Color.White, 0, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
            sb.End();
            // While the screen is fully on (TransitionAlpha 1) and fully covered (pauseAlpha 1),
            // Lerp(0, 1, 0.5) gives 0.5, so the pause darkens the scene to half. During a
            // transition without pause, the fade is 1 - TransitionAlpha.
            if (TransitionPosition > 0 || pauseAlpha > 0)
            {
                float alpha = MathHelper.Lerp(1 - TransitionAlpha, 1, pauseAlpha / 2);
                ScreenManager.FadeBackBufferToBlack(alpha);
            }
        }
        /// <summary>
        /// Tears down the current level. Groups are marked IsDisposed so that AnimationStopped
        /// events arriving after the teardown are ignored. Both collections are emptied last, after
        /// the loops that enumerate them.
        /// </summary>
        private void ClearLevel()
        {
            foreach (Block b in WorldBlocks.Values)
            {
                b.Dispose();
                ScreenManager.Game.Components.Remove(b);
            }
            foreach (Block b in PlayerBlocks)
            {
                b.Dispose();
            }
            foreach (BlockGroup bg in playerGroups)
            {
                bg.Dispose();
                bg.IsDisposed = true;
                ScreenManager.Game.Components.Remove(bg);
            }
            WorldBlocks.Clear();
            playerGroups.Clear();
        }
        /// <summary>
        /// Rebuilds the level from AssetManager.Levels. A reset while any group is falling plays
        /// the fall sound and counts a fall; moves and time carry on.
        /// </summary>
        public void ResetLevel()
        {
            if (playerGroups.Any(n => n.FallVelocity > 0)) 
            {
                blockFall.Play(GameOptions.soundVolume, 0.5f, 0);
                falls++;
            }

            ClearLevel();
            SetupLevel();
        }
        /// <summary>
        /// Runs when the level-complete screen is cancelled and replays the same level with all
        /// statistics reset.
        /// </summary>
        void LevelCompleteCancelled(object sender, PlayerIndexEventArgs e)
        {
            ResetLevel();
            moves = 0;
            falls = 0;
            stopwatch.Reset();
            stopwatch.Start();
        }
        public void NextLevelEvent(object sender, PlayerIndexEventArgs e)
        {
            NextLevel();
        }
        /// <summary>
        /// Level 75 is the last one handled here: finishing it returns to the main menu with a
        /// closing message. In trial mode, finishing level 15 or any later one offers the purchase
        /// instead of advancing.
        /// </summary>
        public void NextLevel()
        {
            if (levelNum == 75)
            {
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new MainMenuScreen(), new MessageBoxScreen("Congratulations!  You've completed every level\ncurrently available in this game.\n\nThanks for playing!", "ok", null));
                return;
            }
            if (levelNum >= 15 && Guide.IsTrialMode)
            {
                MessageBoxScreen messageBox = new MessageBoxScreen("purchase the full game to access levels 16 and up.", "unlock full game", "back to main menu");
                // Accepting forwards to the game's purchase request; cancelling loads the main
                // menu.
                messageBox.Accepted += RequestPurchase;
                messageBox.Cancelled += QuitToMainMenu;
                ScreenManager.AddScreen(messageBox, ControllingPlayer);
            }
            else
            {
                // Advancing resets moves, falls and the stopwatch, forces Playing and shows any
                // help screen for the new level.
                ClearLevel();
                levelNum++;
                SetupLevel();
                moves = 0;
                falls = 0;
                stopwatch.Reset();
                stopwatch.Start();
                gameState = GameStates.Playing;
                CheckTutorial();
            }
        }
        
        void QuitToMainMenu(object sender, PlayerIndexEventArgs e)
        {
            // Loads the main menu for the player who answered the message box.
            LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new BackgroundScreen(), new MainMenuScreen());
        }
        void RequestPurchase(object sender, PlayerIndexEventArgs e)
        {
            ((BlocktGame)ScreenManager.Game).RequestPurchase(sender, e);
        }
        private void SetupLevel()
        {
            // levelNum is 1-based, so level 1 reads index 0.
            Level nextLevel = AssetManager.Levels[levelNum - 1];

            // Every block becomes a game component and is keyed by its cell.
            foreach (var kvp in nextLevel.WorldBlocks)
            {
                Block b = Block.CreateBlock(ScreenManager.Game, kvp.Key, kvp.Value);
                ScreenManager.Game.Components.Add(b);
                WorldBlocks.Add(kvp.Key, b);
            }
            Vector3 playerAccum = Vector3.Zero;
            int playerBlockCount = 0;
            Dictionary<Vector3, Block> playerDict = new Dictionary<Vector3, Block>();
            // Player blocks are taken from the blocks just created, so every player key in the
            // level must also be a world key, or the lookup throws.
            foreach (var kvp in nextLevel.PlayerBlocks)
            {
                Block b = WorldBlocks[kvp.Key];
                playerDict[b.Position] = b;
                playerBlockCount++;
                playerAccum += b.Position;
            }
            // Splits the player blocks into groups. Each pass takes the first remaining block,
            // asks FindConnectedInDict for the blocks connected to it, and removes them all. If
            // that call returns (1,0,0) for a first block at (0,0,0), with (5,0,0) also present,
            // one two-block group forms and (5,0,0) is left alone for the single-block case below.
            while (playerDict.Count > 1)
            {
                Block startBlock = playerDict.ElementAt(0).Value;
                playerDict.Remove(startBlock.Position);
                BlockGroup bg = new BlockGroup(ScreenManager.Game, startBlock);
                // Every group gets the AnimationStopped handler; it drives re-keying, merging,
                // settling and victory checks.
                bg.AnimationStopped += AnimationStopped;
                List<Block> connBlocks = new List<Block>();
                startBlock.FindConnectedInDict(playerDict, ref connBlocks);

                foreach (Block thisBlock in connBlocks)
                {
                    bg.Blocks.Add(thisBlock);
                    playerDict.Remove(thisBlock.Position);
                }

                playerGroups.Add(bg);
                ScreenManager.Game.Components.Add(bg);
            }
            if (playerDict.Count == 1)
            {
                BlockGroup bg = new BlockGroup(ScreenManager.Game, playerDict.ElementAt(0).Value);
                bg.AnimationStopped += AnimationStopped;
                playerGroups.Add(bg);
                ScreenManager.Game.Components.Add(bg);
            }
            playerDict.Clear();
            // The average of the player block positions becomes the initial camera target.
            playerAccum /= playerBlockCount;

            if (playerAccum != Vector3.Zero)
            {
                camera.Destination = playerAccum;
            }

            // Start resumes without resetting, so callers that want a fresh time call Reset first.
            stopwatch.Start();

            MusicManager musicManager = (MusicManager)ScreenManager.Game.Services.GetService(typeof(MusicManager));
            int numSongs = AssetManager.Songs.Length;
            // One song per five levels, wrapping around the song list. With 3 songs, level 12
            // gives 12/5 = 2 and song 2, and level 17 gives 3 % 3 = 0.
            int songToPlay = levelNum / 5;
            songToPlay %= numSongs;
            musicManager.SetMusic(songToPlay);
        }
        void AnimationStopped(object sender, EventArgs e)
        {
            // The sender must be a BlockGroup. Events from groups disposed by ClearLevel are
            // ignored.
            BlockGroup bg = (BlockGroup)sender;
            if (!bg.IsDisposed)
            {
                // A group that is still falling when its animation ends causes a reset of the
                // level.
                if (bg.FallVelocity > 0)
                {
                    ResetLevel();
                }
                else
                {
                    // Removes a block's old cell only if it still maps to that block, since
                    // another block may have moved in. All removals run before any additions, so a
                    // block moving into a cell its neighbour just left is not deleted again.
                    foreach (Block thisBlock in bg.Blocks)
                    {
                        if (WorldBlocks.ContainsKey(thisBlock.OldPosition) && WorldBlocks[thisBlock.OldPosition] == thisBlock)
                            WorldBlocks.Remove(thisBlock.OldPosition);
                    }
                    foreach (Block thisBlock in bg.Blocks)
                    {
                        WorldBlocks[thisBlock.Position] = thisBlock;
                    }

                    List<Block> blocksToAdd = new List<Block>();
                    List<BlockGroup> groupsToAdd = new List<BlockGroup>();
                    // Collects touching player groups and world blocks that should join bg.
                    CheckAdjacent(bg, ref blocksToAdd, ref groupsToAdd);
                    if (blocksToAdd.Count > 0 || groupsToAdd.Count > 0)
                    {
                        blockAttach.Play(GameOptions.soundVolume, 0.5f, 0);
                    }
                    foreach (BlockGroup bg2 in groupsToAdd)
                    {
                        // The other group's blocks are copied into bg. That group is taken out of
                        // playerGroups only while bg itself is still listed there.
                        bg.Blocks.AddRange(bg2.Blocks);
                        if (playerGroups.Contains(bg))
                            playerGroups.Remove(bg2);
                    }
                    foreach (Block b in blocksToAdd)
                    {
                        bg.Blocks.Add(b);
                        b.whiteness = 1.0f;
                    }

                    // LookDown runs only once bg's MovingGroups list is empty.
                    if (bg.MovingGroups.Count == 0)
                        LookDown();

                    if (!bg.IsAnimating)
                    {
                        // The gap check is in ticks; TicksPerMillisecond is 10,000, so the limit
                        // is 50,000 ticks. Turns about x use pitch 0, groups with no rotation
                        // direction play louder at pitch -0.1, and other directions use +0.1.
                        if (DateTime.Now.Ticks - movePlayed > TimeSpan.TicksPerMillisecond * 5)
                        {
                            movePlayed = DateTime.Now.Ticks;
                            if (bg.rotDirection == BlockGroup.RotationDirection.xPos || bg.rotDirection == BlockGroup.RotationDirection.xNeg)
                            {
                                blockMove.Play(GameOptions.soundVolume * 0.35f, 0, 0);
                            }
                            else if (bg.rotDirection == BlockGroup.RotationDirection.none)
                            {
                                blockMove.Play(GameOptions.soundVolume * 0.6f, -0.1f, 0);
                            }
                            else
                            {
                                blockMove.Play(GameOptions.soundVolume * 0.35f, 0.1f, 0);
                            }
                        }
                    }
                    // Victory is checked only once every group is idle, so no block is counted in
                    // the middle of a turn.
                    if (playerGroups.All(n => !n.IsAnimating))
                        CheckVictory();
                }
            }
        }
        /// <summary>
        /// Gathers what should merge into thisGroup: other groups that SticksTo reports, and world
        /// blocks reached through the block-level overload.
        /// </summary>
        private void CheckAdjacent(BlockGroup thisGroup, ref List<Block> blocksToAdd, ref List<BlockGroup> groupsToAdd)
        {
            foreach (BlockGroup otherGroup in playerGroups)
            {
                if (otherGroup == thisGroup) continue;

                if (thisGroup.SticksTo(otherGroup, PlayerBlocks))
                {
                    groupsToAdd.Add(otherGroup);
                }
            }

            foreach (Block b in thisGroup.Blocks)
            {
                CheckAdjacent(b, ref blocksToAdd, PlayerBlocks);
            }
        }
        /// <summary>
        /// Tests the six axis neighbours of a block. A neighbour joins if it exists, is not Ground,
        /// is not yet collected, is not a player block, and passes CanStickTo. Its flag says
        /// whether any Snobby block is among the collected or player blocks. Each newly collected
        /// block is searched in turn, so a chain of touching blocks can join in one call, and the
        /// recursion grows as deep as the chain is long.
        /// </summary>
        private void CheckAdjacent(Block thisBlock, ref List<Block> blocksToAdd, List<Block> playerBlocks)
        {
            Vector3[] directions = new Vector3[6] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitX, -Vector3.UnitY, -Vector3.UnitZ };
            for (int i = 0; i < 6; i++)
            {
                if (WorldBlocks.ContainsKey(thisBlock.Position + directions[i])
                    && WorldBlocks[thisBlock.Position + directions[i]].blockType != Block.BlockType.Ground
                    && !blocksToAdd.Contains(WorldBlocks[thisBlock.Position + directions[i]])
                    && !PlayerBlocks.Contains(WorldBlocks[thisBlock.Position + directions[i]])
                    && thisBlock.CanStickTo(WorldBlocks[thisBlock.Position + directions[i]], blocksToAdd.Any(n => n.blockType == Block.BlockType.Snobby) || playerBlocks.Any(n => n.blockType == Block.BlockType.Snobby)))
                {
                    blocksToAdd.Add(WorldBlocks[thisBlock.Position + directions[i]]);
                    CheckAdjacent(WorldBlocks[thisBlock.Position + directions[i]], ref blocksToAdd, playerBlocks);
                }
            }
        }
        private void Move(int direction, bool slowMo)
        {
            // Adds the camera's rotation count to the screen direction. Results 0 to 3 give +Z,
            // +X, -Z and -X. Direction 1 with RotationCount 3 gives 4 % 4 = 0, so the roll is
            // along +Z.
            switch ((direction + camera.RotationCount) % 4)
            {
                case 0:
                    MoveZ(true, slowMo);
                    break;
                case 1:
                    MoveX(true, slowMo);
                    break;
                case 2:
                    MoveZ(false, slowMo);
                    break;
                case 3:
                    MoveX(false, slowMo);
                    break;
            }

            // The sound plays when, after the attempt, no group is animating, meaning nothing
            // could start. The latch keeps it to once per press.
            if (!cantMovePlayed && !playerGroups.Any(n => n.IsAnimating))
            {
                cantMoveSound.Play(GameOptions.soundVolume, 0, 0);
                cantMovePlayed = true;
            }
        }
        /// <summary>
        /// Starts a roll about an X-edge for every idle group that CanMoveX allows. Groups started
        /// in one call share one movingGroups list. A single call adds at most one to moves.
        /// </summary>
        private void MoveX(bool positive, bool slowMo)
        {
            bool hasMoved = false;

            List<BlockGroup> movingGroups = new List<BlockGroup>();

            foreach (BlockGroup blockGroup in playerGroups)
            {
                if (!blockGroup.IsAnimating)
                {
                    Vector3? rotCenter;
                    if (CanMoveX(blockGroup, positive, out rotCenter))
                    {
                        hasMoved = true;
                        blockGroup.RotateX(rotCenter.Value, positive, slowMo);
                        movingGroups.Add(blockGroup);
                        blockGroup.MovingGroups = movingGroups;
                    }

                }
            }
            if (hasMoved)
            {
                moves++;
            }
        }
        private void MoveZ(bool positive, bool slowMo)
        {
            bool hasMoved = false;

            List<BlockGroup> movingGroups = new List<BlockGroup>();

            foreach (BlockGroup blockGroup in playerGroups)
            {
                if (!blockGroup.IsAnimating)
                {
                    Vector3? rotCenter;
                    if (CanMoveZ(blockGroup, positive, out rotCenter))
                    {
                        hasMoved = true;
                        blockGroup.RotateZ(rotCenter.Value, positive, slowMo);
                        movingGroups.Add(blockGroup);
                        blockGroup.MovingGroups = movingGroups;
                    }

                }
            }
            if (hasMoved)
            {
                moves++;
            }
        }
        /// <summary>
        /// Support is looked for at +Y: only blocks with a non-group block in the +Y cell can act
        /// as the pivot, the same side LookDown searches. The group needs at least one such block,
        /// or minColBlocks[0] throws. The BlocktHelper comparer picks the pivot for the direction.
        /// </summary>
        private bool CanMoveX(BlockGroup blockGroup, bool positive, out Vector3? rotCenter)
        {
            List<Block> minColBlocks = blockGroup.Blocks.Where(n => WorldBlocks.ContainsKey(n.Position + Vector3.UnitY) && !blockGroup.Blocks.Contains(WorldBlocks[n.Position + Vector3.UnitY])).ToList();
            if (positive)
                minColBlocks.Sort(BlocktHelper.xRotPositiveCompare);
            else
                minColBlocks.Sort(BlocktHelper.xRotNegativeCompare);
            int pivotX = (int)minColBlocks[0].Position.X;
            int pivotY = (int)minColBlocks[0].Position.Y;
            int pivotZ = (int)minColBlocks[0].Position.Z;

            foreach (Block n in blockGroup.Blocks)
            {
                int z = (int)n.Position.Z;
                int newX, newY;
                if (positive)
                {
                    // Quarter turn about the pivot's edge. With the pivot at the origin, turning
                    // positive moves the pivot block itself to (1,0,0), a block at (0,-1,0) to
                    // (2,0,0) and one at (-1,0,0) to (1,-1,0).
                    newX = pivotX + 1 + pivotY - (int)n.Position.Y;
                    newY = pivotY - (pivotX - (int)n.Position.X);
                }
                else
                {
                    // The negative turn mirrors it: with the pivot at the origin, the pivot block
                    // goes to (-1,0,0) and a block at (0,-1,0) goes to (-2,0,0).
                    newX = pivotX - 1 - pivotY + (int)n.Position.Y;
                    newY = pivotY - ((int)n.Position.X - pivotX);
                }
                Vector3 newPosition = new Vector3(newX, newY, z);

                // Only non-player blocks block a turn. Overlaps with other player groups are found
                // during the animation by CollisionsExist.
                if (WorldBlocks.ContainsKey(newPosition) && !PlayerBlocks.Contains(WorldBlocks[newPosition]))
                {
                    rotCenter = null;
                    return false;
                }
            }
            rotCenter = new Vector3(pivotX, pivotY, pivotZ);
            return true;
        }
        /// <summary>
        /// Same test as CanMoveX with Z in place of X; X stays unchanged. With the pivot at the
        /// origin, a positive turn moves the pivot block to (0,0,1).
        /// </summary>
        private bool CanMoveZ(BlockGroup blockGroup, bool positive, out Vector3? rotCenter)
        {
            List<Block> minColBlocks = blockGroup.Blocks.Where(n => WorldBlocks.ContainsKey(n.Position + Vector3.UnitY) && !blockGroup.Blocks.Contains(WorldBlocks[n.Position + Vector3.UnitY])).ToList();
            if (positive)
                minColBlocks.Sort(BlocktHelper.zRotPositiveCompare);
            else
                minColBlocks.Sort(BlocktHelper.zRotNegativeCompare);
            int pivotX = (int)minColBlocks[0].Position.X;
            int pivotY = (int)minColBlocks[0].Position.Y;
            int pivotZ = (int)minColBlocks[0].Position.Z;

            foreach (Block n in blockGroup.Blocks)
            {
                int x = (int)n.Position.X;
                int newY, newZ;
                if (positive)
                {
                    newZ = pivotZ + 1 + pivotY - (int)n.Position.Y;
                    newY = pivotY - (pivotZ - (int)n.Position.Z);
                }
                else
                {
                    newZ = pivotZ - 1 - pivotY + (int)n.Position.Y;
                    newY = pivotY - ((int)n.Position.Z - pivotZ);
                }
                Vector3 newPosition = new Vector3(x, newY, newZ);

                if (WorldBlocks.ContainsKey(newPosition) && !PlayerBlocks.Contains(WorldBlocks[newPosition]))
                {
                    rotCenter = null;
                    return false;
                }
            }
            rotCenter = new Vector3(pivotX, pivotY, pivotZ);
            return true;
        }
        /// <summary>
        /// Settles each idle group that has no support in the +Y cell of any block. First, another
        /// player group's block in that cell counts as support. Otherwise it measures the distance
        /// to the nearest support further along +Y and moves the group to touch it; with nothing
        /// found, the group falls.
        /// </summary>
        private void LookDown()
        {
            int lookDown;
            foreach (BlockGroup blockGroup in playerGroups)
            {
                if (blockGroup.IsAnimating)
                    continue;
                lookDown = -1;
                List<Block> supportedBlocks = blockGroup.Blocks.Where(n => WorldBlocks.ContainsKey(n.Position + Vector3.UnitY) && !blockGroup.Blocks.Contains(WorldBlocks[n.Position + Vector3.UnitY])).ToList();
                if (supportedBlocks.Count == 0)
                {
                    foreach (BlockGroup otherGroup in playerGroups)
                    {
                        if (otherGroup == blockGroup) continue;
                        foreach (Block thisBlock in blockGroup)
                        {
                            foreach (Block otherBlock in otherGroup)
                            {
                                if (otherBlock.Position == thisBlock.Position + Vector3.UnitY)
                                    supportedBlocks.Add(thisBlock);
                            }
                        }
                    }
                }
                if (supportedBlocks.Count == 0)
                {
                    foreach (Block block in blockGroup.Blocks)
                    {
                        // The scan starts at +2 because +1 is already known to be empty of
                        // support, and stops before +8. For a block at y 0 with a world block at y
                        // 4, lookDown is 4 and MoveDown(3) closes the gap.
                        for (int y = (int)block.Position.Y + 2; y < block.Position.Y + 8; y++)
                        {
                            Block tempBlock;
                            if (WorldBlocks.TryGetValue(new Vector3(block.Position.X, y, block.Position.Z), out tempBlock) && !blockGroup.Blocks.Contains(tempBlock))
                            {
                                int newLookDown = y - (int)block.Position.Y;
                                if (lookDown == -1 || newLookDown < lookDown)
                                {
                                    lookDown = newLookDown;
                                }
                                break;
                            }
                        }
                    }

                    // Other player groups are considered only when no world support lies within
                    // two cells. A closer block of another group then shortens the drop, and with
                    // no world support in range, any group beneath gives one.
                    if (lookDown == -1 || lookDown > 2)
                    {
                        if (playerGroups.Count > 1)
                        {
                            foreach (BlockGroup otherGroup in playerGroups)
                            {
                                if (otherGroup == blockGroup) continue;
                                foreach (Block thisBlock in blockGroup)
                                {
                                    foreach (Block otherBlock in otherGroup)
                                    {
                                        if (thisBlock.Position.X == otherBlock.Position.X
                                            && thisBlock.Position.Z == otherBlock.Position.Z
                                            && thisBlock.Position.Y < otherBlock.Position.Y
                                            && (lookDown == -1 || otherBlock.Position.Y - thisBlock.Position.Y < lookDown))
                                        {
                                            // This check has no 8-cell limit, so another group any
                                            // distance along +Y can become the support.
                                            lookDown = (int)(otherBlock.Position.Y - thisBlock.Position.Y);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (lookDown != -1)
                    {
                        // After the move, the group's blocks are re-keyed in the grid the same way
                        // AnimationStopped does it.
                        blockGroup.MoveDown(lookDown - 1);
                        foreach (Block thisBlock in blockGroup.Blocks)
                        {
                            if (WorldBlocks.ContainsKey(thisBlock.OldPosition) && WorldBlocks[thisBlock.OldPosition] == thisBlock)
                                WorldBlocks.Remove(thisBlock.OldPosition);
                        }
                        foreach (Block thisBlock in blockGroup.Blocks)
                        {
                            WorldBlocks[thisBlock.Position] = thisBlock;
                        }
                    }
                    else
                    {
                        blockGroup.Fall();
                    }
                }
            }
        }
        /// <summary>
        /// Returns early while a LevelCompleteScreen is active so a level is not completed twice.
        /// Every Normal and Snobby block must have joined the player first.
        /// </summary>
        public void CheckVictory()
        {
            if (this.ScreenManager.ActiveScreen.GetType() == typeof(LevelCompleteScreen))
                return;

            List<Block> blocksToGo = WorldBlocks.Values.Where(n => (n.blockType == Block.BlockType.Normal || n.blockType == Block.BlockType.Snobby) && !PlayerBlocks.Contains(n)).ToList();

            if (blocksToGo.Count > 0)
            {
                return;
            }

            List<Block> targets = WorldBlocks.Values.Where(n => n.blockType == Block.BlockType.Target).ToList();

            if (targets.Count == 0)
            {
                LevelComplete();
                return;
            }

            else
            {
                List<Block> blocksOnTargets = new List<Block>();
                // When targets exist, every player block with a non-player block in its +Y cell
                // must rest on a Target. A single other block there ends the check. For 2 targets
                // each covered by a player block, 2 equals 2 and the level is complete.
                foreach (Block b in PlayerBlocks)
                {
                    Block tempBlock;
                    if (WorldBlocks.TryGetValue(b.Position + Vector3.UnitY, out tempBlock))
                    {
                        if (tempBlock.blockType == Block.BlockType.Target)
                        {
                            blocksOnTargets.Add(tempBlock);
                        }
                        else if (!PlayerBlocks.Contains(tempBlock))
                        {
                            return;
                        }
                    }
                }

                if (blocksOnTargets.Count == targets.Count)
                {
                    LevelComplete();
                }
            }
        }
        void LevelComplete()
        {
            AssetManager.Victory.Play(GameOptions.soundVolume, 0, 0);
            // A record is stored the first time, or when CompletedLevel's < operator ranks it
            // better than the saved one.
            CompletedLevel lev = new CompletedLevel(moves, falls, stopwatch.Elapsed);

            if (BlocktShared.Data.GameOptions.completedLevels.ContainsKey(levelNum))
            {
                if (lev < BlocktShared.Data.GameOptions.completedLevels[levelNum])
                {
                    if (lev.Elapsed.Milliseconds < 0)
                        lev.Elapsed = new TimeSpan(0, 0, 1);
                    BlocktShared.Data.GameOptions.completedLevels[levelNum] = lev;
                }
            }
            else
            {
                BlocktShared.Data.GameOptions.completedLevels[levelNum] = lev;
            }
            LevelCompleteScreen victoryScreen = new LevelCompleteScreen(levelNum, moves, falls, BlocktHelper.FormatTime(stopwatch.Elapsed));
            // Accepting moves to the next level; cancelling replays this one with fresh
            // statistics.
            victoryScreen.Accepted += NextLevelEvent;
            victoryScreen.Cancelled += LevelCompleteCancelled;
            ScreenManager.AddScreen(victoryScreen, ControllingPlayer);
        }
        /// <summary>
        /// Player blocks are also in WorldBlocks, so they land in both dictionaries. This matches
        /// SetupLevel, which looks player keys up among the world blocks. Add throws if two player
        /// blocks share a cell.
        /// </summary>
        public void SaveLevel()
        {
            SerializableDictionary<Vector3, Block.BlockType> playerBlocks = new SerializableDictionary<Vector3, Block.BlockType>();
            SerializableDictionary<Vector3, Block.BlockType> blocks = new SerializableDictionary<Vector3, Block.BlockType>();
            foreach (Block b in PlayerBlocks)
            {
                playerBlocks.Add(b.Position, b.blockType);
            }
            foreach (Block b in WorldBlocks.Values)
            {
                blocks.Add(b.Position, b.blockType);
            }

            Level level = new Level(levelNum, blocks, playerBlocks);
            level.Save();
        }
        /// <summary>
        /// Barycentric ray-triangle test. beta and gamma are the hit point's weights along the two
        /// edges from vertex1; the hit lies inside when both are at least 0 and their sum is at
        /// most 1. result is the distance along the ray in multiples of its direction length, and
        /// it stays null for parallel rays, misses and hits behind the origin.
        /// </summary>
        private static void RayIntersectsTriangle(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? result)
        {
            // Source: Ray-Tracing from the Ground up
            Vector3 va, vb, pe;
            Vector3.Subtract(ref vertex2, ref vertex1, out va);
            Vector3.Subtract(ref vertex3, ref vertex1, out vb);
            Vector3.Cross(ref ray.Direction, ref vb, out pe);

            float a;
            Vector3.Dot(ref va, ref pe, out a);

            // If the ray is parallel to the triangle plane, there is no collision.
            if (a > -float.Epsilon && a < float.Epsilon)
            {
                result = null;
            }
            else
            {
                float inverse_a = 1.0f / a;

                Vector3 s;
                Vector3.Subtract(ref ray.Position, ref vertex1, out s);
                float beta;
                Vector3.Dot(ref s, ref pe, out beta);
                beta *= inverse_a;

                if (beta < 0.0f || beta > 1.0f)
                {
                    result = null;
                }
                else
                {
                    Vector3 q;
                    Vector3.Cross(ref s, ref va, out q);
                    float gamma;
                    Vector3.Dot(ref ray.Direction, ref q, out gamma);
                    gamma *= inverse_a;

                    if (gamma < 0.0f || beta + gamma > 1.0f)
                    {
                        result = null;
                    }
                    else
                    {
                        float nearestDistance;
                        Vector3.Dot(ref vb, ref q, out nearestDistance);
                        nearestDistance *= inverse_a;

                        if (nearestDistance < 0.0f)
                        {
                            result = null;
                        }
                        else
                            result = nearestDistance;
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether a turning group overlaps anything. Eight points just inside each block's
        /// unit cube are moved by the block's World and floored to a grid cell; a non-player block
        /// in that cell is a hit. The 0.01 and 0.99 inset keeps a resting block at (2,0,5) inside
        /// its own cell: the far corner floors to (2,0,5), where 1.0 would give (3,1,6).
        /// </summary>
        bool CollisionsExist(BlockGroup thisGroup)
        {
            Vector3[] blockCorners = new Vector3[8] {
                new Vector3(0.01f, 0.01f, 0.01f),
                new Vector3(0.01f, 0.01f, 0.99f),
                new Vector3(0.01f, 0.99f, 0.01f),
                new Vector3(0.99f, 0.01f, 0.01f),
                new Vector3(0.01f, 0.99f, 0.99f),
                new Vector3(0.99f, 0.99f, 0.01f),
                new Vector3(0.99f, 0.01f, 0.99f),
                new Vector3(0.99f, 0.99f, 0.99f) };

            foreach (Block thisBlock in thisGroup.Blocks)
            {
                foreach (Vector3 b in blockCorners)
                {
                    Vector3 pos = Vector3.Transform(b, thisBlock.World);
                    Vector3 key = new Vector3((float)Math.Floor(pos.X), (float)Math.Floor(pos.Y), (float)Math.Floor(pos.Z));
                    Block colBlock;

                    if (WorldBlocks.TryGetValue(key, out colBlock) && !PlayerBlocks.Contains(colBlock))
                    {
                        return true;
                    }
                }
            }
            if (playerGroups.Count > 0)
            {
                foreach (BlockGroup n in playerGroups)
                {
                    if (n == thisGroup) continue;
                    foreach (Block otherBlock in n.Blocks)
                    {
                        foreach (Block thisBlock in thisGroup.Blocks)
                        {
                            // Another group counts as touching when any pair of bounding spheres
                            // overlaps. Both groups are asked to reverse, and the sound plays if
                            // either agrees.
                            if (otherBlock.Sphere.Intersects(thisBlock.Sphere))
                            {
                                bool playSound = thisGroup.Reverse() || n.Reverse();
                                if (playSound)
                                    blockCollide.Play(GameOptions.soundVolume, 0, 0);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the help page for levels 1, 2, 3, 15, 30, 45 and 60 when tutorials are enabled. It
        /// runs on the first Update and after NextLevel, but not on level changes made in Editing.
        /// </summary>
        private void CheckTutorial()
        {
            if (GameOptions.tutorials)
            {
                if (levelNum == 1) ScreenManager.AddScreen(new HelpScreen(1), ControllingPlayer);
                if (levelNum == 2) ScreenManager.AddScreen(new HelpScreen(2), ControllingPlayer);
                if (levelNum == 3) ScreenManager.AddScreen(new HelpScreen(3), ControllingPlayer);

                if (levelNum == 15) ScreenManager.AddScreen(new HelpScreen(5), ControllingPlayer);

                if (levelNum == 30) ScreenManager.AddScreen(new HelpScreen(6), ControllingPlayer);

                if(levelNum == 45) ScreenManager.AddScreen(new HelpScreen(7), ControllingPlayer);

                if (levelNum == 60) ScreenManager.AddScreen(new HelpScreen(8), ControllingPlayer);
            }

        }
    }
}
