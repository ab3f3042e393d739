/*
 * Checks progress and persistence in the running game: which levels Level Select unlocks, the
 * trial limit, the sign-in and storage prompts, the save file round trip, recovery from a broken
 * save, and the music. game.Completed(n) marks levels as finished before the menus open. Level
 * Select then opens on the level after the last one finished, so Completed(4) leads to level 5.
 * Guide.IsTrialMode is set directly where a test needs the full game.
 */
using System;
using System.IO;
using System.Linq;
using Blockt;
using Blockt.Screens;
using BlocktShared.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace BlocktTests
{
    [Collection("game")]
    public class ProgressTests
    {
        /// <summary>
        /// Looks up the game's SaveManager service so a test can read SavingEnabled.
        /// </summary>
        static SaveManager Saves(ScriptedGame game)
        {
            return (SaveManager)game.Services.GetService(typeof(SaveManager));
        }

        [Fact]
        public void LevelSelectUnlocksTheLevelAfterACompletedOneAndPlaysIt()
        {
            // With level 1 done, levels 1 and 2 are open and level 3 is greyed. Enter starts level
            // 2, the entry first selected.
            ScriptedGame.Play(game => game.Completed(1).ToMainMenu()
                .Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<LevelSelectScreen>()
                .Do(() =>
                {
                    var entries = ScriptedGame.Entries(game.Top);
                    Assert.Equal(75, entries.Count);
                    Assert.False(entries[0].IsDisabled);
                    Assert.False(entries[1].IsDisabled);
                    Assert.True(entries[2].IsDisabled);
                })
                .Press(Keys.Enter)
                .Until("level 2 in play", () => game.Gameplay != null && game.Gameplay.LevelNum == 2));
        }

        [Fact]
        public void InTrialLevelsFromSixteenStayLocked()
        {
            // Even with 20 levels done, a trial keeps entry 15 (level 16) locked while entry 14
            // (level 15) is open. After trial mode is cleared, a new LevelSelectScreen opens it.
            ScriptedGame.Play(game => game.Completed(20).Do(() =>
            {
                var entries = ScriptedGame.Entries(new LevelSelectScreen());
                Assert.False(entries[14].IsDisabled);
                Assert.True(entries[15].IsDisabled);
                Guide.IsTrialMode = false;
                Assert.False(ScriptedGame.Entries(new LevelSelectScreen())[15].IsDisabled);
            }));
        }

        [Fact]
        public void AfterLevelFifteenInTrialUnlockingEndsStillATrialOnTheMainMenu()
        {
            // Level 15, the last one open in a trial, is cleared by three Lefts. Enter then shows
            // a box instead of level 16, and confirming it returns to the main menu, still a
            // trial, with gameplay gone.
            ScriptedGame.Play(game => game.Completed(14).ToMainMenu()
                .Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<LevelSelectScreen>()
                .Press(Keys.Enter)
                .UntilTop<HelpScreen>()
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Do(() => Assert.Equal(15, game.Gameplay.LevelNum))
                .Roll(Keys.Left, Keys.Left)
                .Press(Keys.Left)
                .UntilTop<LevelCompleteScreen>()
                .Press(Keys.Enter)
                .UntilTop<MessageBoxScreen>()
                .Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Do(() =>
                {
                    Assert.True(Guide.IsTrialMode);
                    Assert.Null(game.Gameplay);
                }));
        }

        [Fact]
        public void UnlockFromTheMainMenuSignsInOpensTheMarketplaceAndStaysATrial()
        {
            // Five Downs and Enter pick the sixth entry, unlock full game. Thirty frames later the
            // main menu is back on top, player one is signed in and the game is still a trial.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .Wait(30)
                .Do(() =>
                {
                    Assert.IsType<MainMenuScreen>(game.Top);
                    Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                    Assert.True(Guide.IsTrialMode);
                }));
        }

        [Fact]
        public void AfterTheLastLevelACongratulationsBoxOverTheMainMenu()
        {
            // In the full game, clearing level 75 puts up a box, and the second-to-last screen
            // GetScreens lists is expected to be the main menu.
            ScriptedGame.Play(game => game.Do(() => Guide.IsTrialMode = false).Completed(74).ToMainMenu()
                .Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<LevelSelectScreen>()
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Do(() => Assert.Equal(75, game.Gameplay.LevelNum))
                .Roll(Keys.Left, Keys.Left)
                .Press(Keys.Left)
                .UntilTop<LevelCompleteScreen>()
                .Press(Keys.Enter)
                .UntilTop<MessageBoxScreen>()
                .Do(() => Assert.IsType<MainMenuScreen>(game.Screens.GetScreens().Reverse().ElementAt(1))));
        }

        [Fact]
        public void OptionsAndACompletedLevelSavedComeBackOnTheNextLoad()
        {
            // A directory at the save file's path stops the options save from writing a file
            // there, and the directory is removed 30 frames later. Two Ups from the still-selected
            // options entry reach new game. The level 1 clear writes a save with the level and the
            // 0.75 volume, and after both are reset in memory, reloading through LoadingScreen
            // must restore them.
            ScriptedGame.Play(game => game
                .Do(() => Directory.CreateDirectory(ScriptedGame.SaveFile))
                .ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<OptionsMenuScreen>()
                .Press(Keys.Right)
                .Press(Keys.Up)
                .Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Wait(30)
                .Do(() => Directory.Delete(ScriptedGame.SaveFile))
                .Press(Keys.Up).Press(Keys.Up).Press(Keys.Enter)
                .UntilTop<HelpScreen>()
                .Press(Keys.Enter)
                .Press(Keys.Up)
                .UntilTop<LevelCompleteScreen>()
                .Until("saved", () => File.Exists(ScriptedGame.SaveFile) && File.ReadAllText(ScriptedGame.SaveFile).Contains("<Moves>1</Moves>"))
                .Do(() =>
                {
                    GameOptions.completedLevels = new Ralredex.Collections.SerializableDictionary<int, CompletedLevel>();
                    GameOptions.soundVolume = 0.2f;
                    LoadingScreen.Load(game.Screens, false, PlayerIndex.One, new BackgroundScreen(), new MainMenuScreen());
                })
                .UntilTop<MainMenuScreen>()
                .Until("loaded", () => GameOptions.completedLevels.ContainsKey(1))
                .Do(() =>
                {
                    Assert.Equal(1, GameOptions.completedLevels[1].Moves);
                    Assert.Equal(0.75f, GameOptions.soundVolume);
                }));
        }

        [Fact]
        public void APlayerNotSignedInCanContinueWithoutSavingOrSignInAgain()
        {
            GameScreen firstBox = null;
            // Player two is not signed in, so Enter on the controller screen brings up a box.
            // Escape brings a new box that must become Active, and Enter there goes on to the main
            // menu with saving off.
            ScriptedGame.Play(game => game.UntilTop<ControllerDetectScreen>()
                .PressAs(PlayerIndex.Two, Keys.Enter)
                .UntilTop<MessageBoxScreen>()
                .Do(() => firstBox = game.Top)
                .PressAs(PlayerIndex.Two, Keys.Escape)
                .Until("asked again", () => game.Top is MessageBoxScreen && game.Top != firstBox && game.Top.ScreenState == ScreenState.Active)
                .PressAs(PlayerIndex.Two, Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Wait(10)
                .Do(() =>
                {
                    Assert.IsType<MainMenuScreen>(game.Top);
                    Assert.False(Saves(game).SavingEnabled);
                }));
        }

        [Fact]
        public void WithNoStorageDeviceTheGameAsksAndCanGoOnWithoutSaving()
        {
            // XDG_DATA_HOME is pointed inside an ordinary file, so no folder can exist there and
            // the game asks about storage. Enter goes on with saving off.
            ScriptedGame.Play(game => game
                .Do(() =>
                {
                    string file = Path.Combine(ScriptedGame.Root, "not-a-folder");
                    File.WriteAllText(file, "");
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(file, "data"));
                })
                .ToMainMenuOrBox()
                .UntilTop<MessageBoxScreen>()
                .Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Do(() => Assert.False(Saves(game).SavingEnabled)));
        }

        [Fact]
        public void ABrokenSaveFileIsDeleted()
        {
            // The save holds unclosed XML and a volume that is not a number. Loading must delete
            // the file and leave the default sound volume of 0.7.
            ScriptedGame.Play(game => game
                .Do(() =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ScriptedGame.SaveFile));
                    File.WriteAllText(ScriptedGame.SaveFile, "<SavedOptions><soundVolume>loud</soundVolume>");
                })
                .ToMainMenu()
                .Until("deleted", () => !File.Exists(ScriptedGame.SaveFile))
                .Do(() => Assert.Equal(0.7f, GameOptions.soundVolume)));
        }

        [Fact]
        public void TheFirstSongPlaysAndEachFiveLevelsPickAnother()
        {
            // At the default music volume, the player volume is 0.7 × 0.7. Starting level 5
            // changes the active song from Songs[0] to Songs[1].
            ScriptedGame.Play(game => game
                .Until("first song", () => MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong == AssetManager.Songs[0])
                .Do(() => Assert.Equal(0.7f * 0.7f, MediaPlayer.Volume, 3))
                .Completed(4).ToMainMenu()
                .Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<LevelSelectScreen>()
                .Press(Keys.Enter)
                .UntilTop<GameplayScreen>()
                .Do(() => Assert.Equal(5, game.Gameplay.LevelNum))
                .Until("second song", () => MediaPlayer.Queue.ActiveSong == AssetManager.Songs[1]));
        }
    }
}
