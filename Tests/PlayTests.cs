/*
 * Plays levels through the running game. Arrow keys roll the player blocks, and the tests check
 * positions, pickups, roll-backs, the victory rule, the results kept in
 * GameOptions.completedLevels, the pause menu, the editor and the drawn frame. Several tests first
 * replace an AssetManager.Levels entry, where index 0 is level 1, with a layout built by
 * ScriptedGame.LevelOf from (x, y, z, type, player) tuples. In these layouts y grows downward, so
 * ground at y 1 lies under a block at y 0, and Up rolls toward +x.
 */
using System.IO;
using System.Linq;
using Blockt;
using Blockt.Screens;
using BlocktShared.Components;
using BlocktShared.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using T = BlocktShared.Components.Block.BlockType;

namespace BlocktTests
{
    [Collection("game")]
    public class PlayTests
    {
        [Fact]
        public void NewGameOpensLevelOneWithItsHelpAndTheRollOntoTheTargetCompletesIt()
        {
            // Level 1 is cleared by a single Up roll and recorded as 1 move and 0 falls. Enter on
            // the complete screen goes to level 2, which also opens on its help page.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Enter)
                .Until("loading screen", () => game.Top is LoadingScreen)
                .UntilTop<HelpScreen>()
                .Do(() => Assert.Equal(1, game.Gameplay.LevelNum))
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>()
                .Do(() =>
                {
                    Assert.Equal(1, GameOptions.completedLevels[1].Moves);
                    Assert.Equal(0, GameOptions.completedLevels[1].Falls);
                })
                .Press(Keys.Enter)
                .Until("level 2 with its help page", () => game.Gameplay.LevelNum == 2 && game.Top is HelpScreen));
        }

        [Fact]
        public void RollOffTheEdgeFallsAndRestartsThenReplayFromZeroKeepsTheBest()
        {
            // Left rolls off the edge, and the level restarts with the block back at (1, 0, 0)
            // while the counts go on, so the first clear records 2 moves and 1 fall. Escape
            // replays from zero, and the one-move run replaces the record as the better result.
            ScriptedGame.Play(game => game.ToLevelOne()
                .Roll(Keys.Left)
                .Do(() => Assert.Equal(new Vector3(1, 0, 0), game.Gameplay.PlayerBlocks.Single().Position))
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>()
                .Do(() =>
                {
                    Assert.Equal(2, GameOptions.completedLevels[1].Moves);
                    Assert.Equal(1, GameOptions.completedLevels[1].Falls);
                })
                .Press(Keys.Escape)
                .UntilTop<GameplayScreen>()
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>()
                .Do(() =>
                {
                    Assert.Equal(1, GameOptions.completedLevels[1].Moves);
                    Assert.Equal(0, GameOptions.completedLevels[1].Falls);
                }));
        }

        [Fact]
        public void ACameraQuarterTurnRemapsTheArrows()
        {
            // After one quarter turn of the camera, Right is expected to roll the block the way Up
            // did before the turn, onto the target.
            ScriptedGame.Play(game => game.ToLevelOne()
                .Press(Keys.OemPlus)
                .Press(Keys.Right)
                .UntilTop<LevelCompleteScreen>());
        }

        [Fact]
        public void LandingPicksUpTouchingBlocksAndBackspaceRestarts()
        {
            // The player block at the origin rolls to x 1 and picks up the Optional block beside
            // it at x 2. Backspace restarts from the stored layout. The second time, that is the
            // swapped layout: the rolled block finds no ground at x 1, falls, and stops at y 9 on
            // the other player block, which rests at y 10 on ground at y 11.
            ScriptedGame.Play(game => game
                .Do(() => AssetManager.Levels[0] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (1, 1, 0, T.Ground, false), (2, 1, 0, T.Ground, false),
                    (3, 1, 0, T.Target, false), (2, 0, 0, T.Optional, false), (0, 0, 0, T.Normal, true)))
                .ToLevelOne()
                .Roll(Keys.Up)
                .Do(() => Assert.Equal(2, game.Gameplay.PlayerBlocks.Count))
                .Press(Keys.Back)
                .Do(() => Assert.Equal("{X:0 Y:0 Z:0}", string.Join(" ", game.Gameplay.PlayerBlocks.Select(b => b.Position))))
                .Do(() => AssetManager.Levels[0] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (5, 1, 0, T.Target, false), (1, 11, 0, T.Ground, false), (2, 10, 0, T.Ground, false),
                    (0, 0, 0, T.Normal, true), (1, 10, 0, T.Normal, true)))
                .Press(Keys.Back)
                .Roll(Keys.Up)
                .Do(() => Assert.Equal("{X:1 Y:9 Z:0} {X:1 Y:10 Z:0}", string.Join(" ", game.Gameplay.PlayerBlocks.Select(b => b.Position)))));
        }

        [Fact]
        public void ARollThatHitsAWorldBlockOnTheWayGoesBack()
        {
            // Rolling from x 1 toward the target sweeps through the Ground block at (2, -1, 0)
            // above it. The group reverses and ends back at (1, 0, 0), and ten frames later there
            // is still no victory.
            ScriptedGame.Play(game => game
                .Do(() => AssetManager.Levels[0] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (1, 1, 0, T.Ground, false), (2, 1, 0, T.Target, false),
                    (2, -1, 0, T.Ground, false), (1, 0, 0, T.Normal, true)))
                .ToLevelOne()
                .Press(Keys.Up)
                .Until("rolled back", () => game.Gameplay.playerGroups.Single().Reversed)
                .UntilIdle()
                .Wait(10)
                .Do(() =>
                {
                    Assert.IsType<GameplayScreen>(game.Top);
                    Assert.Equal(new Vector3(1, 0, 0), game.Gameplay.PlayerBlocks.Single().Position);
                }));
        }

        [Fact]
        public void SnobbyBlocksOnlyJoinAGroupWithoutSnobbies()
        {
            // The roll to x 1 touches the Snobby at (2, 0, 0) and the one at (1, 0, 1). Only one
            // joins, because a normal block cannot stick to a Snobby once its group holds one, so
            // two player blocks remain.
            ScriptedGame.Play(game => game
                .Do(() => AssetManager.Levels[0] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (1, 1, 0, T.Ground, false), (2, 1, 0, T.Ground, false),
                    (2, 0, 0, T.Snobby, false), (1, 0, 1, T.Snobby, false), (1, 1, 1, T.Ground, false), (0, 0, 0, T.Normal, true)))
                .ToLevelOne()
                .Roll(Keys.Up)
                .Do(() => Assert.Equal(2, game.Gameplay.PlayerBlocks.Count)));
        }

        [Fact]
        public void NoVictoryWhileANormalBlockIsLeftOrAPlayerBlockRestsOffTheTargets()
        {
            // One roll leaves the block from the origin at x 1, off the targets, so play goes on.
            // The second roll puts it over the target at x 2 and clears the level in 2 moves. The
            // swapped level 2 has no target, and it is cleared only when the second roll reaches
            // the Normal world block at x 3.
            ScriptedGame.Play(game => game
                .Do(() => AssetManager.Levels[0] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (1, 1, 0, T.Ground, false), (2, 1, 0, T.Target, false),
                    (5, 1, 0, T.Ground, false), (6, 1, 0, T.Target, false), (7, 0, 0, T.Ground, false), (0, 0, 0, T.Normal, true), (5, 0, 0, T.Normal, true)))
                .ToLevelOne()
                .Roll(Keys.Up)
                .Wait(10)
                .Do(() => Assert.IsType<GameplayScreen>(game.Top))
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>()
                .Do(() => Assert.Equal(2, GameOptions.completedLevels[1].Moves))
                .Do(() => AssetManager.Levels[1] = ScriptedGame.LevelOf((0, 1, 0, T.Ground, false), (1, 1, 0, T.Ground, false), (2, 1, 0, T.Ground, false),
                    (3, 1, 0, T.Ground, false), (3, 0, 0, T.Normal, false), (0, 0, 0, T.Normal, true)))
                .Press(Keys.Enter)
                .UntilTop<HelpScreen>()
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Roll(Keys.Up)
                .Wait(10)
                .Do(() => Assert.IsType<GameplayScreen>(game.Top))
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>());
        }

        [Fact]
        public void PauseResumesAndGoesBackToTheMainMenuAfterConfirming()
        {
            // Enter on the pause menu resumes play. The fifth entry asks for confirmation, and
            // confirming returns to the main menu with the gameplay screen gone.
            ScriptedGame.Play(game => game.ToLevelOne()
                .Press(Keys.Escape)
                .UntilTop<PauseMenuScreen>()
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Press(Keys.Escape)
                .UntilTop<PauseMenuScreen>()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<MessageBoxScreen>()
                .Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Do(() => Assert.Null(game.Gameplay)));
        }

        [Fact]
        public void TheEditorSavesTheLevelToMapsAndPlaysIt()
        {
            // OemTilde toggles the editor, which shows the mouse, and OemCloseBrackets moves to
            // level 2. Deleting the map file first means Level.Load reads the file written on
            // leaving the editor, and it must match the blocks in play. Three Up rolls then clear
            // the level.
            ScriptedGame.Play(game => game.ToLevelOne()
                .Press(Keys.OemTilde)
                .Do(() => Assert.True(game.IsMouseVisible))
                .Press(Keys.OemCloseBrackets)
                .Do(() => Assert.Equal(2, game.Gameplay.LevelNum))
                .Do(() => File.Delete(ScriptedGame.MapsFolder + "2.xml"))
                .Press(Keys.OemTilde)
                .Do(() =>
                {
                    Assert.False(game.IsMouseVisible);
                    Level saved = Level.Load(2).Value;
                    Assert.Equal(game.Gameplay.WorldBlocks.Count, saved.WorldBlocks.Count);
                    Assert.Equal(game.Gameplay.PlayerBlocks.Single().Position, saved.PlayerBlocks.Keys.Single());
                })
                .Roll(Keys.Up, Keys.Up, Keys.Up)
                .UntilTop<LevelCompleteScreen>());
        }

        [Fact]
        public void TheLevelIsDrawnAsLitBlocksInsideTheSky()
        {
            // The AfterDraw hook fills this buffer once, 120 frames in. The hook is cleared before
            // Play returns, and the pixels are checked after the script.
            Color[] pixels = new Color[1280 * 720];
            bool read = false;
            ScriptedGame.Play(game => game.ToLevelOne()
                .Wait(120)
                .Do(() => game.AfterDraw = () => { game.GraphicsDevice.GetBackBufferData(pixels); read = true; })
                .Until("back buffer read", () => read)
                .Do(() => game.AfterDraw = null));
            // The top-left pixel is taken as sky and must not be near black.
            Color sky = pixels[0];
            Assert.True(sky.R + sky.G + sky.B > 60, "sky " + sky);
            // This is a 200 by 200 window centred on the 1280 by 720 frame. Block pixels differ
            // from the sky by more than 30 summed over the channels and are not near black. More
            // than 2000 of them, in more than 10 distinct colours, are required.
            var centre = Enumerable.Range(260, 200).SelectMany(y => Enumerable.Range(540, 200).Select(x => pixels[y * 1280 + x])).ToList();
            var blocks = centre.Where(c => System.Math.Abs(c.R - sky.R) + System.Math.Abs(c.G - sky.G) + System.Math.Abs(c.B - sky.B) > 30 && c.R + c.G + c.B > 30).ToList();
            Assert.True(blocks.Count > 2000, "block pixels: " + blocks.Count + ", sky " + sky);
            Assert.True(blocks.Select(c => c.PackedValue).Distinct().Count() > 10);
        }
    }
}
