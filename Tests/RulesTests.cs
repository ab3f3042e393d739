/*
 * Checks the game rules directly, mostly without the game loop: BlockGroup rolls, reversal and
 * falling, which block types stick together, how CompletedLevel results compare, time formatting,
 * InputState press detection, saving and loading levels and options, block creation and the
 * camera. Groups are built from PlainBlock instances that have no model; only the block-creation
 * test runs a game. Positions use a y axis that grows downward: MoveDown(2) ends at y 2, and a
 * block standing on one at y 0 sits at y -1.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Blockt;
using BlocktShared.Components;
using BlocktShared.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Ralredex.Collections;
using Xunit;
using T = BlocktShared.Components.Block.BlockType;

namespace BlocktTests
{
    [Collection("game")]
    public class RulesTests
    {
        /// <summary>
        /// A block without a model, for the rules that only need positions and types.
        /// </summary>
        class PlainBlock : Block
        {
            public PlainBlock(Vector3 position, BlockType type) : base(null, position, type) { }
            public override void SetMaterials(bool isPlayerBlock) { }
        }

        static BlockGroup Group(params Vector3[] positions)
        {
            BlockGroup group = new BlockGroup(null);
            foreach (Vector3 p in positions)
                group.Blocks.Add(new PlainBlock(p, T.Normal));
            group.MovingGroups = new System.Collections.Generic.List<BlockGroup> { group };
            return group;
        }

        [Fact]
        public void AStandingPairTipsOverFlatAndReverseRestoresIt()
        {
            // A standing pair tipped +x about its base at (2, 0, 0) lies flat at x 3 and 4.
            // Reverse undoes the roll and flips the direction once, and a second call returns
            // false. An Update at 1000.5 ms total and 16 ms elapsed is expected to end the
            // animation with OldWorld equal to World.
            BlockGroup group = Group(new Vector3(2, 0, 0), new Vector3(2, -1, 0));
            group.RotateX(new Vector3(2, 0, 0), true, false);
            Assert.Equal(new Vector3(3, 0, 0), group.Blocks[0].Position);
            Assert.Equal(new Vector3(4, 0, 0), group.Blocks[1].Position);
            Assert.Equal(BlockGroup.RotationDirection.xPos, group.rotDirection);

            Assert.True(group.Reverse());
            Assert.Equal(BlockGroup.RotationDirection.xNeg, group.rotDirection);
            Assert.Equal(new Vector3(2, 0, 0), group.Blocks[0].Position);
            Assert.Equal(new Vector3(2, -1, 0), group.Blocks[1].Position);
            Assert.False(group.Reverse());
            group.Update(new GameTime(TimeSpan.FromMilliseconds(1000.5), TimeSpan.FromMilliseconds(16)));
            Assert.False(group.IsAnimating);
            Assert.Equal(group.Blocks[1].OldWorld, group.Blocks[1].World);
        }

        [Fact]
        public void ZRollsMirrorXRollsAndSlidesCannotBeReversed()
        {
            // Rotating about the block's own position with these flags moves it from z 5 to z 4 in
            // direction zNeg. A MoveDown of 2 ends at y 2 and cannot be reversed, and Fall gives a
            // positive fall velocity.
            BlockGroup group = Group(new Vector3(0, 0, 5));
            group.RotateZ(new Vector3(0, 0, 5), false, true);
            Assert.Equal(new Vector3(0, 0, 4), group.Blocks[0].Position);
            Assert.Equal(BlockGroup.RotationDirection.zNeg, group.rotDirection);

            BlockGroup falling = Group(new Vector3(0, 0, 0));
            falling.MoveDown(2);
            Assert.Equal(new Vector3(0, 2, 0), falling.Blocks[0].Position);
            Assert.False(falling.Reverse());
            falling.Fall();
            Assert.True(falling.FallVelocity > 0);
        }

        [Fact]
        public void BlocksStickByTypeAndSnobbiesOnlyToAGroupWithoutSnobbies()
        {
            Block normal = new PlainBlock(Vector3.Zero, T.Normal), optional = new PlainBlock(Vector3.Zero, T.Optional);
            Block snobby = new PlainBlock(Vector3.Zero, T.Snobby), ground = new PlainBlock(Vector3.Zero, T.Ground), target = new PlainBlock(Vector3.Zero, T.Target);
            // The second argument is true when a Snobby is already in the group. Normal sticks to
            // Optional, and to Snobby only when that argument is false. Snobby sticks to Snobby
            // but not to Normal. Normal does not stick to Target, and Ground does not stick to
            // Normal.
            Assert.True(normal.CanStickTo(optional, false));
            Assert.True(optional.CanStickTo(normal, true));
            Assert.True(normal.CanStickTo(snobby, false));
            Assert.False(normal.CanStickTo(snobby, true));
            Assert.True(snobby.CanStickTo(snobby, true));
            Assert.False(snobby.CanStickTo(normal, false));
            Assert.False(normal.CanStickTo(target, false));
            Assert.False(ground.CanStickTo(normal, false));

            BlockGroup group = Group(new Vector3(0, 0, 0));
            BlockGroup snobbies = new BlockGroup(null, new PlainBlock(new Vector3(1, 0, 0), T.Snobby));
            // The block list passed decides the result: checked against the group's own Normal
            // blocks it sticks to the Snobby group, and checked against the Snobby group's blocks
            // it does not.
            Assert.True(group.SticksTo(snobbies, group.Blocks));
            Assert.False(group.SticksTo(snobbies, snobbies.Blocks));
        }

        [Fact]
        public void FewerMovesThenFewerFallsThenLessTimeIsTheBetterResult()
        {
            // Moves decide first, then falls, then time. Two moves beat three whatever the falls
            // and time, and four moves lose even with zero time. An equal result is neither better
            // nor worse.
            CompletedLevel best = new CompletedLevel(3, 1, TimeSpan.FromSeconds(50));
            Assert.True(new CompletedLevel(2, 5, TimeSpan.FromHours(1)) < best);
            Assert.True(new CompletedLevel(3, 0, TimeSpan.FromHours(1)) < best);
            Assert.True(new CompletedLevel(3, 1, TimeSpan.FromSeconds(49)) < best);
            Assert.True(new CompletedLevel(4, 0, TimeSpan.Zero) > best);
            Assert.False(new CompletedLevel(3, 1, TimeSpan.FromSeconds(50)) < best);
            Assert.False(new CompletedLevel(3, 1, TimeSpan.FromSeconds(50)) > best);
        }

        [Fact]
        public void TimesReadAsSecondsMinutesOrHours()
        {
            // Under a minute, the time reads as whole seconds, truncated (59.9 reads 59) and
            // singular for 1. Longer times read m:ss, then h:mm:ss, so 3725 seconds is 1:02:05.
            Assert.Equal("1 second", BlocktHelper.FormatTime(TimeSpan.FromSeconds(1)));
            Assert.Equal("59 seconds", BlocktHelper.FormatTime(TimeSpan.FromSeconds(59.9)));
            Assert.Equal("2:05", BlocktHelper.FormatTime(TimeSpan.FromSeconds(125)));
            Assert.Equal("1:02:05", BlocktHelper.FormatTime(TimeSpan.FromSeconds(3725)));
        }

        [Fact]
        public void APressCountsOnlyOnItsFirstFrameAndHeldDirectionsEveryFrame()
        {
            InputState input = new InputState();
            PlayerIndex player;
            // Index 1 is player two's keyboard. Asking for any player reports PlayerIndex.Two as
            // the one who pressed Enter, and asking only for player one finds nothing. IsMenuDown
            // is expected true for player two and false for null.
            input.CurrentKeyboardStates[1] = new KeyboardState(Keys.Enter, Keys.Down);
            Assert.True(input.IsMenuSelect(null, out player));
            Assert.Equal(PlayerIndex.Two, player);
            Assert.False(input.IsMenuSelect(PlayerIndex.One, out player));
            Assert.True(input.IsMenuDown(PlayerIndex.Two));
            Assert.False(input.IsMenuDown(null));

            // Copying the state into the last-frame slot makes Enter a held key. Select no longer
            // fires, while the held Down still counts.
            input.LastKeyboardStates[1] = input.CurrentKeyboardStates[1];
            Assert.False(input.IsMenuSelect(null, out player));
            Assert.True(input.IsMenuDown(PlayerIndex.Two));
        }

        [Fact]
        public void ALevelSavedToMapsLoadsBackWithTheSameBlocks()
        {
            // Level 9 is written to and read back from the maps folder with equal block
            // collections. Level 99 has no file and loads as null, and a level saved with no
            // player blocks reads back with none.
            Level level = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (0, 1, 1, T.Target, false), (2, 0, 0, T.Snobby, false), (0, 0, 0, T.Optional, true));
            new Level(9, level.WorldBlocks, level.PlayerBlocks).Save();
            Level loaded = Level.Load(9).Value;
            Assert.Equal(level.WorldBlocks, loaded.WorldBlocks);
            Assert.Equal(level.PlayerBlocks, loaded.PlayerBlocks);
            Assert.Null(Level.Load(99));

            loaded.PlayerBlocks.Clear();
            loaded.Save();
            Assert.Empty(Level.Load(9).Value.PlayerBlocks);
        }

        [Fact]
        public void SavedOptionsWrittenAndReadAsTheSaveManagerDoesKeepTheCompletedLevels()
        {
            // new SavedOptions() takes its values from the static GameOptions, so the completed
            // level set here is what gets serialized. Reading it back must keep the moves, the
            // falls and the 75.5 second time.
            GameOptions.completedLevels = new SerializableDictionary<int, CompletedLevel>();
            GameOptions.completedLevels[4] = new CompletedLevel(12, 2, TimeSpan.FromSeconds(75.5));
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(typeof(SavedOptions)).Serialize(stream, new SavedOptions());
            stream.Position = 0;
            SavedOptions read = (SavedOptions)new XmlSerializer(typeof(SavedOptions)).Deserialize(stream);
            CompletedLevel level = read.completedLevels[4];
            Assert.Equal(12, level.Moves);
            Assert.Equal(2, level.Falls);
            Assert.Equal(TimeSpan.FromSeconds(75.5), level.Elapsed);
        }

        [Fact]
        public void GroundAndTargetsAreSingleBlocksAndTheOthersCarryALightSphere()
        {
            ScriptedGame.Play(game => game.Do(() =>
            {
                // Ground comes out as a SingleBlock whose only material is chamfer. Snobby comes
                // out as a MultiBlock with a HolyBox mesh, and as a player block its Sphere
                // material takes the light colour (.4, 0, .6).
                Block ground = Block.CreateBlock(game, Vector3.Zero, T.Ground);
                Block snobby = Block.CreateBlock(game, Vector3.One, T.Snobby);
                Assert.IsType<SingleBlock>(ground);
                Assert.IsType<MultiBlock>(snobby);
                ground.SetMaterials(false);
                snobby.SetMaterials(true);
                Assert.Equal(new[] { "chamfer" }, ground.CurrentMaterials.Keys);
                Assert.Equal(new Color(.4f, 0, .6f), snobby.CurrentMaterials["Sphere"].LightColor);
                Assert.Contains(snobby.Model.Meshes, m => m.Name == "HolyBox");
            }));
        }

        [Fact]
        public void TheCameraTurnsInQuarterTurnsAndLooksUpAndBack()
        {
            // RotationCount wraps at 4: one turn back from 0 gives 3, and two turns forward from 3
            // give 1. The view matrix must be valid straight after construction. Sixty Updates
            // after LookUp put the camera past y 11, and sixty after LookNormal put it below y
            // -11.
            Camera camera = new Camera(null, Vector3.Zero, 16f / 9);
            Assert.False(float.IsNaN(camera.view.M11));
            camera.Rotate(false);
            Assert.Equal(3, camera.RotationCount);
            camera.Rotate(true);
            camera.Rotate(true);
            Assert.Equal(1, camera.RotationCount);
            camera.RotateDefault();
            camera.LookUp(1);
            for (int i = 0; i < 60; i++)
                camera.Update(new GameTime());
            Assert.True(camera.Position.Y > 11);
            camera.LookNormal();
            for (int i = 0; i < 60; i++)
                camera.Update(new GameTime());
            Assert.True(camera.Position.Y < -11);
        }
    }
}
