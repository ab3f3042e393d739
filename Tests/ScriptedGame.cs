using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Blockt.Graphics;
using BlocktShared.Components;
using Microsoft.Xna.Framework.GamerServices;
using Ralredex.Collections;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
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
    /// A real BlocktGame run inside Run(), which works through a script one step a frame after the
    /// game's own update. Keys reach the top screen as an InputState that holds them down.
    /// </summary>
    class ScriptedGame : BlocktGame
    {
        readonly Queue<KeyValuePair<string, Func<bool>>> steps = new Queue<KeyValuePair<string, Func<bool>>>();
        int frames;
        string failure;

        static ScriptedGame()
        {
            // Level's ../../../Maps/ and the saves land in a folder of the test run's own.
            Directory.CreateDirectory(Path.Combine(Root, "Maps"));
            Directory.CreateDirectory(Path.Combine(Root, "a", "b", "c"));
            Directory.SetCurrentDirectory(Path.Combine(Root, "a", "b", "c"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "blockt-tests-" + Environment.ProcessId);

        /// <summary>
        /// A level of the given blocks; those marked as the player's are world blocks too.
        /// </summary>
        public static Level LevelOf(params (int x, int y, int z, Block.BlockType type, bool player)[] blocks)
        {
            Level level = new Level(1);
            foreach (var b in blocks)
            {
                level.WorldBlocks.Add(new Vector3(b.x, b.y, b.z), b.type);
                if (b.player)
                    level.PlayerBlocks.Add(new Vector3(b.x, b.y, b.z), b.type);
            }
            return level;
        }

        /// <summary>
        /// Marks levels 1 to last as completed, as a save file would.
        /// </summary>
        public ScriptedGame Completed(int last)
        {
            return Do(() =>
            {
                for (int i = 1; i <= last; i++)
                    GameOptions.completedLevels[i] = new CompletedLevel(i, 0, TimeSpan.FromSeconds(i));
            });
        }

        /// <summary>
        /// Rolls with one arrow and waits until every group is at rest again.
        /// </summary>
        public ScriptedGame Roll(params Keys[] keys)
        {
            ScriptedGame game = this;
            foreach (Keys key in keys)
                game = game.Press(key).UntilIdle();
            return game;
        }

        /// <summary>
        /// True when the logo splash was the game's first screen.
        /// </summary>
        public bool LogoFirst { get; private set; }

        /// <summary>
        /// Brings the running game back to the title screen as on a new machine: default options,
        /// no save file, a trial, and fresh save and music managers.
        /// </summary>
        void Reset()
        {
            GameOptions.currentView = GameOptions.ViewType.isometric;
            GameOptions.currentDirection = GameOptions.MovementType.CardinalA;
            GameOptions.soundVolume = GameOptions.musicVolume = .7f;
            GameOptions.tutorials = true;
            GameOptions.completedLevels = new SerializableDictionary<int, CompletedLevel>();
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
            Guide.IsTrialMode = true;
            CancelPurchase(null, null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            for (int i = 0; i < AssetManager.Levels.Length; i++)
                AssetManager.Levels[i] = Content.Load<Level>("Levels/" + (i + 1));
            foreach (GameScreen screen in Screens.GetScreens())
                Screens.RemoveScreen(screen);
            foreach (IGameComponent component in Components.Where(c => c is Block || c is BlockGroup || c is DeferredRenderer || c is QuadRenderComponent || c is SaveManager || c is MusicManager).ToList())
                Components.Remove(component);
            Services.RemoveService(typeof(SaveManager));
            SaveManager saveManager = new SaveManager(this, Screens);
            Services.AddService(typeof(SaveManager), saveManager);
            Components.Add(saveManager);
            Services.RemoveService(typeof(MusicManager));
            MusicManager musicManager = new MusicManager(this);
            Services.AddService(typeof(MusicManager), musicManager);
            Components.Add(musicManager);
            Camera camera = (Camera)Services.GetService(typeof(Camera));
            camera.RotateDefault();
            camera.Free = false;
            IsMouseVisible = false;
        }

        public static string MapsFolder { get { return Path.GetFullPath("../../../Maps/"); } }

        public static string SaveFile { get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Blockt", "savedata.sav"); } }

        public ScreenManager Screens { get { return Components.OfType<ScreenManager>().First(); } }

        public GameScreen Top { get { return Screens.GetScreens().LastOrDefault(); } }

        public GameplayScreen Gameplay { get { return Screens.GetScreens().OfType<GameplayScreen>().FirstOrDefault(); } }

        public Action AfterDraw;

        /// <summary>
        /// The entries of a menu screen, as it draws them.
        /// </summary>
        public static List<MenuEntry> Entries(GameScreen menu)
        {
            return (List<MenuEntry>)typeof(MenuScreen).GetField("menuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        public ScriptedGame Until(string what, Func<bool> done)
        {
            steps.Enqueue(new KeyValuePair<string, Func<bool>>(what, done));
            return this;
        }

        public ScriptedGame Do(Action action)
        {
            return Until(action.Method.Name, () => { action(); return true; });
        }

        public ScriptedGame UntilTop<T>() where T : GameScreen
        {
            return Until("top screen " + typeof(T).Name, () => Top is T && Top.ScreenState == ScreenState.Active);
        }

        public ScriptedGame Wait(int updates)
        {
            int left = updates;
            return Until("wait", () => --left <= 0);
        }

        /// <summary>
        /// Holds the keys down for one update of the screen that has the input.
        /// </summary>
        public ScriptedGame Press(params Keys[] keys)
        {
            return PressAs(PlayerIndex.One, keys);
        }

        public ScriptedGame PressAs(PlayerIndex player, params Keys[] keys)
        {
            return Until("press " + string.Join("+", keys), () =>
            {
                InputState input = new InputState();
                input.CurrentKeyboardStates[(int)player] = new KeyboardState(keys);
                Screens.ActiveScreen.HandleInput(input);
                return true;
            });
        }

        /// <summary>
        /// Starts the game and waits for the title screen, then opens the main menu.
        /// </summary>
        public ScriptedGame ToMainMenu()
        {
            return ToMainMenuOrBox().UntilTop<MainMenuScreen>();
        }

        protected override void Update(GameTime gameTime)
        {
            if (frames == 0)
                LogoFirst = Top is Blockt.Screens.LogoSplashScreen;
            base.Update(gameTime);
            frames++;
            if (steps.Count == 0 && pending != null && AssetManager.LoadComplete)
            {
                failure = null;
                error = null;
                scriptFrames = 0;
                Do(Reset);
                pending(this);
                pending = null;
            }
            if (steps.Count == 0)
                return;
            if (++scriptFrames > 60 * 90)
            {
                failure = "timed out waiting for: " + steps.Peek().Key;
                steps.Clear();
            }
            else
            {
                try
                {
                    if (steps.Peek().Value())
                        steps.Dequeue();
                }
                catch (Exception e)
                {
                    error = e;
                    steps.Clear();
                }
            }
            if (steps.Count == 0)
                scriptDone.Set();
        }

        /// <summary>
        /// Opens the main menu from the title screen; a message box may come over it.
        /// </summary>
        public ScriptedGame ToMainMenuOrBox()
        {
            return UntilTop<Blockt.Screens.ControllerDetectScreen>().Press(Keys.Enter);
        }

        /// <summary>
        /// Plays new game up to level 1 in play, its help page closed.
        /// </summary>
        public ScriptedGame ToLevelOne()
        {
            return ToMainMenu().Press(Keys.Enter).UntilTop<HelpScreen>().Press(Keys.Enter).UntilTop<GameplayScreen>();
        }

        /// <summary>
        /// Waits until every player group has come to rest.
        /// </summary>
        public ScriptedGame UntilIdle()
        {
            return Wait(2).Until("groups at rest", () => Gameplay.playerGroups.All(g => !g.IsAnimating));
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (AfterDraw != null)
                AfterDraw();
        }

        int scriptFrames;
        Exception error;
        volatile Action<ScriptedGame> pending;
        readonly ManualResetEventSlim scriptDone = new ManualResetEventSlim();
        static ScriptedGame running;

        /// <summary>
        /// One game serves the whole test run: MonoGame takes the first thread that touches it as
        /// its UI thread, and a second GL window in one process crashes Mesa's GLX here. It runs
        /// on a thread of its own; each test hands it a script, which starts from Reset once the
        /// shared assets have loaded.
        /// </summary>
        public static void Play(Action<ScriptedGame> script)
        {
            lock (typeof(ScriptedGame))
            {
                if (running == null)
                {
                    ManualResetEventSlim started = new ManualResetEventSlim();
                    Thread thread = new Thread(() =>
                    {
                        running = new ScriptedGame();
                        started.Set();
                        running.Run();
                    });
                    thread.IsBackground = true;
                    thread.Start();
                    started.Wait();
                }
                running.scriptDone.Reset();
                running.pending = script;
                running.scriptDone.Wait();
                if (running.error != null)
                    ExceptionDispatchInfo.Capture(running.error).Throw();
                Assert.True(running.failure == null, running.failure);
            }
        }
    }

    [CollectionDefinition("game", DisableParallelization = true)]
    public class GameCollection { }
}
