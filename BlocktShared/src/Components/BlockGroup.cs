/*
 * Holds a set of blocks that move as one unit and plays that move over several frames. RotateX,
 * RotateZ, MoveDown and Fall update the blocks' grid positions at once (Fall excepted) and arm a
 * timed animation. Update then carries it out on the world matrices: it starts the timer and
 * computes target matrices on the first frame, steps towards them on later frames, and snaps to
 * them when time runs out. Clearing IsAnimating raises AnimationStopped. Reverse can send a
 * rotation back while it runs, and SticksTo tests whether the group touches another group or
 * block.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace BlocktShared.Components
{
    public class BlockGroup : GameComponent
    {
        /// <summary>
        /// Base duration of a rotation. Slow motion makes it 500 ms, and MoveDown scales it by
        /// distance / 3 with integer division, so a drop of 3 takes 200 ms and a drop of 1 takes 66
        /// ms.
        /// </summary>
        private const int ANIM_TIME_MS = 200;

        public enum RotationDirection { xPos, xNeg, zPos, zNeg, none }

        /// <summary>
        /// A list shared from outside the group. The group removes itself from it when it stops
        /// with a handler attached, and whenever Reverse succeeds.
        /// </summary>
        public List<BlockGroup> MovingGroups;

        public List<Block> Blocks { get; protected set; } 
        public bool IsAnimating
        {
            get { return isAnimating; }
            protected set
            {
                isAnimating = value;
                // Every assignment of false runs OnAnimationStop, including the one in the
                // constructor.
                if (!value) OnAnimationStop();
            }
        }
        /// <summary>
        /// A positive value sends Update down the falling branch instead of the rotate-or-move
        /// branch.
        /// </summary>
        public float FallVelocity { get; protected set; }
        /// <summary>
        /// Set by Reverse and cleared when the rotation finishes. It blocks a second reversal and
        /// makes Update use the forward rotation's pivot.
        /// </summary>
        public bool Reversed { get; protected set; }
        public RotationDirection rotDirection { get; protected set; }

        private bool isAnimating;

        /// <summary>
        /// An end time of 0 means the animation has not started, so Update sets it on its next
        /// call. A negative duration tells Update that Reverse has just run.
        /// </summary>
        private int animationDuration, animationEnds;

        public event EventHandler<EventArgs> AnimationStopped;

        public bool IsDisposed = false;

        /// <summary>
        /// Leaves MovingGroups and notifies listeners, but only when at least one handler is
        /// subscribed.
        /// </summary>
        public void OnAnimationStop()
        {
            if (AnimationStopped != null)
            {
                MovingGroups.Remove(this);
                AnimationStopped(this, new EventArgs());
            }
        }

        /// <summary>
        /// With this method, foreach can walk a group directly, because C# foreach only needs a
        /// GetEnumerator method.
        /// </summary>
        public IEnumerator<Block> GetEnumerator()
        {
            foreach (Block block in Blocks)
            {
                yield return block;
            }
        }

        public BlockGroup(Game game) : base(game) { Blocks = new List<Block>(); IsAnimating = false; IsDisposed = false; }
        public BlockGroup(Game game, Block startingBlock) : this(game) { Blocks.Add(startingBlock); }

        /// <summary>
        /// Does nothing while IsAnimating is false. All timing uses total game time in whole
        /// milliseconds.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (IsAnimating)
            {
                if (FallVelocity > 0)
                {
                    // Speed rises by 0.05 per frame and is added to each block's Y. Starting from
                    // Fall's 0.01, the blocks shift by 0.06, then 0.11, then 0.16.
                    FallVelocity += 0.05f;
                    foreach (Block block in Blocks)
                    {
                        block.World.Translation += new Vector3(0, FallVelocity, 0);
                    }
                    // The fall timer starts on the first animated frame and ends the fall 1200 ms
                    // later; Position is never changed.
                    if (animationEnds == 0)
                    {
                        animationEnds = (int)gameTime.TotalGameTime.TotalMilliseconds + animationDuration;
                    }
                    if (gameTime.TotalGameTime.TotalMilliseconds > animationEnds)
                    {
                        IsAnimating = false;
                    }
                }
                else
                {
                    // Reverse negates animationDuration. The end time is then rebuilt so the way
                    // back takes as long as the rotation had already run. For example, at 1150 ms
                    // with an end of 1200 ms: 1150 + 1150 - (1200 - 200) = 1300. A rotation that
                    // had not started yet counts as starting now, so it goes back at once.
                    if (animationDuration < 0)
                    {
                        animationDuration = -animationDuration;
                        if (animationEnds == 0) animationEnds = (int)gameTime.TotalGameTime.TotalMilliseconds + animationDuration;
                        animationEnds = (int)gameTime.TotalGameTime.TotalMilliseconds + (int)gameTime.TotalGameTime.TotalMilliseconds - (animationEnds - animationDuration);
                    }
                    // On the first frame, each block's TargetWorld is worked out so that later
                    // frames can step towards it.
                    if (animationEnds == 0)
                    {
                        Matrix m = new Matrix();
                        Vector3 rotCorrected = new Vector3();
                        animationEnds = (int)gameTime.TotalGameTime.TotalMilliseconds + animationDuration;
                        if (rotDirection == RotationDirection.none)
                        {
                            foreach (Block block in Blocks)
                            {
                                // A plain move shifts the world translation by the same grid
                                // offset that MoveDown applied to Position.
                                block.TargetWorld.Translation = block.World.Translation + block.Position - block.OldPosition;
                            }
                        }
                        else
                        {
                            switch (rotDirection)
                            {
                                case RotationDirection.xPos:
                                    // The pivot is a line along the rotation axis, so only the two
                                    // other coordinates matter and the axis component is left at
                                    // 0. Positive and negative turns use opposite edges of the
                                    // centre cell.
                                    rotCorrected = new Vector3(rotCenter.X + 1, rotCenter.Y + 1, 0);
                                    m = Matrix.CreateRotationZ(MathHelper.PiOver2);
                                    break;
                                case RotationDirection.xNeg:
                                    rotCorrected = new Vector3(rotCenter.X, rotCenter.Y + 1, 0);
                                    m = Matrix.CreateRotationZ(-MathHelper.PiOver2);
                                    break;
                                case RotationDirection.zPos:
                                    rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z + 1);
                                    m = Matrix.CreateRotationX(-MathHelper.PiOver2);
                                    break;
                                case RotationDirection.zNeg:
                                    rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z);
                                    m = Matrix.CreateRotationX(MathHelper.PiOver2);
                                    break;
                            }
                            foreach (Block block in Blocks)
                            {
                                // Shifts the pivot to the origin, rotates by 90 degrees, and
                                // shifts back. With XNA's row-vector matrices, World * m applies m
                                // after World.
                                block.TargetWorld = block.World;
                                block.TargetWorld.Translation -= rotCorrected;
                                block.TargetWorld *= m;
                                block.TargetWorld.Translation += rotCorrected;
                            }
                        }
                    }
                    else if (gameTime.TotalGameTime.TotalMilliseconds > animationEnds)
                    {
                        foreach (Block block in Blocks)
                        {
                            // Snapping to the stored target removes the drift left by many small
                            // per-frame steps.
                            block.World = block.TargetWorld;
                        }
                        IsAnimating = false;
                        Reversed = false;
                    }
                    else
                    {
                        Vector3 rotCorrected;
                        Matrix m;
                        // The per-frame step is sized from the time left. For example, with 100 ms
                        // left and a 16 ms frame, factor is 0.16, so the blocks cover 16 % of the
                        // remaining distance.
                        int leftover_time = animationEnds - (int)gameTime.TotalGameTime.TotalMilliseconds;
                        float factor = (float)gameTime.ElapsedGameTime.TotalMilliseconds / leftover_time;
                        // The leftover terms cancel, giving elapsed / duration * PiOver2. A 16 ms
                        // frame of a 200 ms turn rotates 0.08 * PiOver2, about 0.126 rad.
                        float total_rot = factor * MathHelper.PiOver2 * ((float)leftover_time / animationDuration);
                        rotCorrected = new Vector3();
                        m = new Matrix();
                        if (rotDirection == RotationDirection.none)
                        {
                            foreach (Block block in Blocks)
                            {
                                block.World.Translation = Vector3.Lerp(block.World.Translation, block.TargetWorld.Translation, factor);
                            }
                        }
                        else
                        {
                            switch (rotDirection)
                            {
                                case RotationDirection.xPos:
                                    // After Reverse the direction is flipped, but the blocks must
                                    // turn back about the same edge. Each reversed case therefore
                                    // takes the pivot of its opposite direction; for example,
                                    // reversed xNeg uses X + 1 like forward xPos.
                                    if (Reversed) rotCorrected = new Vector3(rotCenter.X, rotCenter.Y + 1, 0);
                                    else rotCorrected = new Vector3(rotCenter.X + 1, rotCenter.Y + 1, 0);
                                    m = Matrix.CreateRotationZ(total_rot);
                                    break;
                                case RotationDirection.xNeg:
                                    if (Reversed) rotCorrected = new Vector3(rotCenter.X + 1, rotCenter.Y + 1, 0);
                                    else rotCorrected = new Vector3(rotCenter.X, rotCenter.Y + 1, 0);
                                    m = Matrix.CreateRotationZ(-total_rot);
                                    break;
                                case RotationDirection.zPos:
                                    if (Reversed) rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z);
                                    else rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z + 1);
                                    m = Matrix.CreateRotationX(-total_rot);
                                    break;
                                case RotationDirection.zNeg:
                                    if (Reversed) rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z + 1);
                                    else rotCorrected = new Vector3(0, rotCenter.Y + 1, rotCenter.Z);
                                    m = Matrix.CreateRotationX(total_rot);
                                    break;
                            }
                            foreach (Block block in Blocks)
                            {
                                // Each frame's small rotation is applied to the current World, so
                                // the steps add up to the full quarter turn.
                                block.World.Translation -= rotCorrected;
                                block.World *= m;
                                block.World.Translation += rotCorrected;
                            }
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Returns false at once if the other group is still animating. Otherwise it returns true
        /// if any pair of blocks is exactly 1 apart and CanStickTo accepts the pair, with a flag
        /// saying whether any player block is snobby.
        /// </summary>
        public bool SticksTo(BlockGroup thatGroup, List<Block> playerBlocks)
        {
            if (thatGroup.IsAnimating) return false;
            foreach (Block thisBlock in Blocks)
            {
                foreach (Block thatBlock in thatGroup.Blocks)
                {
                    if ((thatBlock.Position - thisBlock.Position).Length() == 1 && thisBlock.CanStickTo(thatBlock, playerBlocks.Any(n => Block.IsSnobby(n)))) //Snobbies testen
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does the same test against a single block, without checking whether anything is
        /// animating.
        /// </summary>
        public bool SticksTo(Block thatBlock, List<Block> playerBlocks)
        {
            foreach (Block thisBlock in Blocks)
            {
                if ((thatBlock.Position - thisBlock.Position).Length() == 1 && thisBlock.CanStickTo(thatBlock, playerBlocks.Any(n => Block.IsSnobby(n))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the new grid positions at once and leaves the visual turn to Update. For example,
        /// with a positive turn about a centre at Y 5, Z 0, a block at Y 5, Z -1 moves to Z 1, Y 4.
        /// </summary>
        public void RotateZ(Vector3 rotCenter, bool positive, bool slowMo)
        {
            this.rotCenter = rotCenter;
            rotDirection = positive ? RotationDirection.zPos : RotationDirection.zNeg;
            IsAnimating = true;
            animationDuration = ANIM_TIME_MS;
            if (slowMo) animationDuration = (int)(animationDuration * 2.5f);
            // Resetting the end time makes the next Update compute fresh target matrices.
            animationEnds = 0;


            // OldPosition and OldWorld are kept so that Reverse can restore them.
            foreach (Block block in Blocks)
            {
                block.OldPosition = block.Position;
                block.OldWorld = block.World;
                if (positive)
                {
                    block.Position.Z = (int)rotCenter.Z + 1 + ((int)rotCenter.Y - (int)block.OldPosition.Y);
                    block.Position.Y = (int)rotCenter.Y - ((int)rotCenter.Z - (int)block.OldPosition.Z);
                }
                else
                {
                    block.Position.Z = (int)rotCenter.Z - 1 - ((int)rotCenter.Y - (int)block.OldPosition.Y);
                    block.Position.Y = (int)rotCenter.Y - ((int)block.OldPosition.Z - (int)rotCenter.Z);
                }
            }
        }
        
        /// <summary>
        /// Mirrors RotateZ in the X/Y plane. The int casts truncate any fractional centre or
        /// position.
        /// </summary>
        public void RotateX(Vector3 rotCenter, bool positive, bool slowMo)
        {
            this.rotCenter = rotCenter;
            rotDirection = positive ? RotationDirection.xPos : RotationDirection.xNeg;
            IsAnimating = true;
            animationDuration = ANIM_TIME_MS;
            if (slowMo) animationDuration = (int)(animationDuration * 2.5f);
            animationEnds = 0;


            foreach (Block block in Blocks)
            {
                block.OldPosition = block.Position;
                block.OldWorld = block.World;
                if (positive)
                {
                    block.Position.X = (int)rotCenter.X + 1 + ((int)rotCenter.Y - (int)block.OldPosition.Y);
                    block.Position.Y = (int)rotCenter.Y - ((int)rotCenter.X - (int)block.OldPosition.X);
                }
                else
                {
                    block.Position.X = (int)rotCenter.X - 1 - ((int)rotCenter.Y - (int)block.OldPosition.Y);
                    block.Position.Y = (int)rotCenter.Y - ((int)block.OldPosition.X - (int)rotCenter.X);
                }
            }
        }

        /// <summary>
        /// Adds distance to each block's Y. The duration grows with the drop, and OldPosition keeps
        /// the offset that Update turns into a world translation.
        /// </summary>
        public void MoveDown(int distance)
        {
            IsAnimating = true;
            animationDuration = ANIM_TIME_MS * distance / 3;
            animationEnds = 0;
            rotDirection = RotationDirection.none;
            foreach (Block block in Blocks)
            {
                block.OldPosition = block.Position;
                block.Position.Y = block.Position.Y + distance;
            }
        }
        
        /// <summary>
        /// Written by RotateX and RotateZ, and read by Update to place the pivot.
        /// </summary>
        Vector3 rotCenter;

        /// <summary>
        /// Starts with a small positive velocity so that Update picks the falling branch; grid
        /// positions stay untouched.
        /// </summary>
        public void Fall()
        {
            IsAnimating = true;
            FallVelocity = 0.01f;
            animationDuration = 1200;
            animationEnds = 0;
        }

        /// <summary>
        /// Returns false when nothing is animating, when the group was already reversed, or when
        /// the current move is not a rotation. Otherwise it flips the direction and restores the
        /// saved positions and target world, so the blocks rotate back to where they started.
        /// </summary>
        public bool Reverse()
        {
            if (!IsAnimating || Reversed || rotDirection == RotationDirection.none) return false;
            MovingGroups.Remove(this);
            Reversed = true;
            // The negative duration is a signal for Update, which rebuilds the end time on its
            // next call.
            animationDuration = -animationDuration;
            switch (rotDirection)
            {
                case RotationDirection.zPos:
                    rotDirection = RotationDirection.zNeg;
                    break;
                case RotationDirection.zNeg:
                    rotDirection = RotationDirection.zPos;
                    break;
                case RotationDirection.xPos:
                    rotDirection = RotationDirection.xNeg;
                    break;
                case RotationDirection.xNeg:
                    rotDirection = RotationDirection.xPos;
                    break;
            }
            foreach (Block block in Blocks)
            {
                block.Position = block.OldPosition;
                block.TargetWorld = block.OldWorld;
            }
            return true;
        }
    }
}
