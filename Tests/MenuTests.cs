/*
 * Drives the running game through its menus with scripted input and checks the screen stack,
 * screen transitions, menu entries, option values and the background asset load. Each test hands
 * ScriptedGame.Play a chain: Press feeds a key, Do runs setup or assertions at that point, and
 * UntilTop and Until wait until a screen is on top or a condition holds. Menu entries are reached
 * by counting Down presses from the top, so the tests depend on the entry order asserted in
 * MainMenuListsUnlockInTrialAndEscapeAsksBeforeExiting.
 */
using System.IO;
using System.Linq;
using Blockt;
using Blockt.Screens;
using BlocktShared.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace BlocktTests
{
    /// <summary>
    /// The shared collection keeps xUnit from running these tests in parallel with the other
    /// classes in it, which read and change the same static state such as GameOptions and
    /// AssetManager.
    /// </summary>
    [Collection("game")]
    public class MenuTests
    {
        /// <summary>
        /// The Enter comes from player one's keyboard, so the main menu is expected to take
        /// PlayerIndex.One as its controlling player.
        /// </summary>
        [Fact]
        public void LogoThenTitleThenMainMenuForThePlayerWhoPressed()
        {
            ScriptedGame.Play(game => game.Do(() => Assert.True(game.LogoFirst))
                .UntilTop<ControllerDetectScreen>()
                .Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Do(() => Assert.Equal(PlayerIndex.One, game.Top.ControllingPlayer))
                );
        }

        /// <summary>
        /// A popup MessageBoxScreen leaves the menu Active, while the options screen covers it
        /// until the menu reaches Hidden. On leaving, options is in TransitionOff, and once it is
        /// removed its TransitionPosition has been clamped at 1, fully off.
        /// </summary>
        [Fact]
        public void ScreensTransitionOnPopupsLeaveTheScreenBelowActiveAndCoveringScreensHideIt()
        {
            // The lambdas capture these locals, so a screen grabbed in one step can be checked in
            // later ones.
            GameScreen menu = null, options = null;
            ScriptedGame.Play(game => game.ToMainMenu()
                .Do(() => menu = game.Top)
                .Press(Keys.Escape)
                .UntilTop<MessageBoxScreen>()
                .Do(() => Assert.Equal(ScreenState.Active, menu.ScreenState))
                .Press(Keys.Escape)
                .UntilTop<MainMenuScreen>()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .Do(() => options = game.Top)
                .Do(() => Assert.Equal(ScreenState.TransitionOn, options.ScreenState))
                .UntilTop<OptionsMenuScreen>()
                .Until("menu hidden", () => menu.ScreenState == ScreenState.Hidden)
                .Press(Keys.Escape)
                .Do(() => Assert.Equal(ScreenState.TransitionOff, options.ScreenState))
                .Until("options removed", () => !game.Screens.GetScreens().Contains(options))
                .Do(() => Assert.True(options.TransitionPosition >= 1)));
        }

        [Fact]
        public void TheBackgroundLoadFillsEveryAsset()
        {
            ScriptedGame.Play(game => game.Do(() =>
            {
                // The load must have finished before the walk. Every public field must be
                // non-null, and so must every element of an array field, except that HelpText is
                // checked only for its first nine items.
                Assert.True(AssetManager.LoadComplete);
                // PopupTexture is never loaded: the message box draws its box with the blank texture.
                foreach (System.Reflection.FieldInfo field in typeof(AssetManager).GetFields().Where(f => f.Name != "PopupTexture"))
                {
                    object value = field.GetValue(null);
                    Assert.NotNull(value);
                    if (value is object[] items)
                        Assert.All(field.Name == "HelpText" ? items.Take(9) : items, Assert.NotNull);
                }
                // The level count matches the 75 entries LevelSelectScreen lists in ProgressTests.
                Assert.Equal(75, AssetManager.Levels.Length);
                Assert.Equal(5, AssetManager.Skyboxes.Length);
            }));
        }

        [Fact]
        public void MainMenuListsUnlockInTrialAndEscapeAsksBeforeExiting()
        {
            // The unlock entry is listed because the game starts as a trial. The first Escape
            // opens a box and the second cancels it; the third opens it again, and its private
            // message field, read by reflection, must mention exit.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Do(() => Assert.Equal(new[] { "new game", "level select", "options", "how to play", "credits", "unlock full game", "exit" },
                    ScriptedGame.Entries(game.Top).Select(e => e.Text)))
                .Press(Keys.Escape)
                .UntilTop<MessageBoxScreen>()
                .Press(Keys.Escape)
                .UntilTop<MainMenuScreen>()
                .Press(Keys.Escape)
                .UntilTop<MessageBoxScreen>()
                .Do(() => Assert.Contains("exit", (string)typeof(MessageBoxScreen).GetField("message", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.Top)))
                );
        }

        [Fact]
        public void OptionsStepVolumesToggleViewGreyMovementAndBackSaves()
        {
            // Two Downs and Enter pick the third entry, options. Sound steps by 0.05, from 0.7 to
            // 0.75. MediaPlayer.Volume is the music volume times 0.7, so after one Left it is 0.7
            // × 0.65, and a second Left shows 60%. Enter on the view entry switches to aligned and
            // greys the movement entry. Leaving for the main menu saves, so the test polls the
            // file for the new view.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<OptionsMenuScreen>()
                .Press(Keys.Right)
                .Do(() => Assert.Equal(0.75f, GameOptions.soundVolume))
                .Press(Keys.Down).Press(Keys.Left)
                .Do(() => Assert.Equal(0.7f * 0.65f, MediaPlayer.Volume, 3))
                .Press(Keys.Left)
                .Do(() => Assert.Equal("music volume: 60%", ScriptedGame.Entries(game.Top)[1].Text))
                .Press(Keys.Down).Press(Keys.Enter)
                .Do(() =>
                {
                    Assert.Equal(GameOptions.ViewType.aligned, GameOptions.currentView);
                    Assert.True(ScriptedGame.Entries(game.Top)[3].IsDisabled);
                })
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<MainMenuScreen>()
                .Until("options saved", () => File.Exists(ScriptedGame.SaveFile) && File.ReadAllText(ScriptedGame.SaveFile).Contains("<currentView>aligned</currentView>"))
                );
        }

        [Fact]
        public void OptionsClampVolumesAndWrapMovementType()
        {
            // Seven Rights would reach 1.05, but the volume stops at 1. From 0.05, two Lefts stop
            // at 0 rather than going negative. Three Downs reach the movement entry, where Left
            // gives Ordinal and Right returns to CardinalA.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<OptionsMenuScreen>()
                .Press(Keys.Right).Press(Keys.Right).Press(Keys.Right).Press(Keys.Right).Press(Keys.Right).Press(Keys.Right).Press(Keys.Right)
                .Do(() => Assert.Equal(1f, GameOptions.soundVolume))
                .Do(() => GameOptions.soundVolume = 0.05f)
                .Press(Keys.Left).Press(Keys.Left)
                .Do(() => Assert.Equal(0f, GameOptions.soundVolume))
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down)
                .Press(Keys.Left)
                .Do(() => Assert.Equal(GameOptions.MovementType.Ordinal, GameOptions.currentDirection))
                .Do(() => Assert.EndsWith("view-aligned", ScriptedGame.Entries(game.Top)[3].Text))
                .Press(Keys.Right)
                .Do(() => Assert.Equal(GameOptions.MovementType.CardinalA, GameOptions.currentDirection))
                );
        }

        [Fact]
        public void HowToPlayShowsTheNoteFirstThenBrowsesAndCloses()
        {
            // The fourth entry shows a note box before the help pages. Up on the first page is
            // expected to set the private selectedEntry to 8.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .UntilTop<MessageBoxScreen>()
                .Press(Keys.Enter)
                .UntilTop<HelpScreen>()
                .Press(Keys.Up)
                .Do(() => Assert.Equal(8, (int)typeof(HelpScreen).GetField("selectedEntry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.Top)))
                .Press(Keys.Escape)
                .UntilTop<MainMenuScreen>()
                );
        }

        [Fact]
        public void CreditsSlideInAndCancelCloses()
        {
            // A TransitionPosition above 0 while CreditsScreen is on top catches the screen still
            // sliding in.
            ScriptedGame.Play(game => game.ToMainMenu()
                .Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Down).Press(Keys.Enter)
                .Until("credits sliding in", () => game.Top is CreditsScreen && game.Top.TransitionPosition > 0)
                .UntilTop<CreditsScreen>()
                .Press(Keys.Escape)
                .UntilTop<MainMenuScreen>()
                );
        }
    }
}
