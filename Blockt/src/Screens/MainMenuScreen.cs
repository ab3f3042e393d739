using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BlocktShared;
using BlocktShared.Data;

namespace Blockt.Screens
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    internal class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("Main Menu")
        {
            // Create our menu entries.
            MenuEntry startGameMenuEntry = new MenuEntry("new game");
            MenuEntry levelSelectMenuEntry = new MenuEntry("level select");
            MenuEntry optionsMenuEntry = new MenuEntry("options");
            MenuEntry helpMenuEntry = new MenuEntry("how to play");
            MenuEntry creditsMenuEntry = new MenuEntry("credits");
            MenuEntry exitMenuEntry = new MenuEntry("exit");

            // Hook up menu event handlers.
            startGameMenuEntry.Increment += PlayGameMenuEntrySelected;
            levelSelectMenuEntry.Increment += LevelSelectMenuEntrySelected;
            optionsMenuEntry.Increment += OptionsMenuEntrySelected;
            helpMenuEntry.Increment += HelpMenuEntrySelected;
            creditsMenuEntry.Increment += CreditsMenuEntrySelected;
            exitMenuEntry.Increment += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(startGameMenuEntry);
            MenuEntries.Add(levelSelectMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(creditsMenuEntry);

            #if !CLICKTOPLAY
            if (Guide.IsTrialMode)
            {
                MenuEntry getFullGameMenuEntry = new MenuEntry("unlock full game");
                getFullGameMenuEntry.Increment += RequestPurchase;
                MenuEntries.Add(getFullGameMenuEntry);
            }
            #endif

            MenuEntries.Add(exitMenuEntry);
        }

        public override void LoadContent()
        {
            SaveManager manager = (SaveManager)(this.ScreenManager.Game.Services.GetService(typeof(SaveManager)));
            manager.TryLoad();
            base.LoadContent();
        }

        void LevelSelectMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelSelectScreen(), e.PlayerIndex);
        }
        
        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, !AssetManager.LoadComplete, e.PlayerIndex
                , new GameplayScreen(ScreenManager, 1));
        }


        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HelpScreen(0), e.PlayerIndex);
            if (GameOptions.tutorials) ScreenManager.AddScreen(new MessageBoxScreen("You don't need to read all of this right now!  Since help\npopups are enabled, each help screen will automatically\nappear on" +
                " the level where it becomes relevant.\n\nOnce you are familiar with the controls, just play!",
                "Ok!", null), ControllingPlayer);
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the sample.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            const string message = "Are you sure you want to exit?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message, "yes", "cancel");
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }

        void RequestPurchase(object sender, PlayerIndexEventArgs e)
        {
            ((BlocktGame)this.ScreenManager.Game).RequestPurchase(sender, e);
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            #if !CLICKTOPLAY
            if (!Guide.IsTrialMode && (this.MenuEntries.ElementAt(5).Text == "unlock full game")) this.MenuEntries.RemoveAt(5);
            #endif
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }

    class BackgroundScreen : GameScreen
    {
        ContentManager content;

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // We're always the new top screen until some menu pops up XD
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            // Title background stretched across the whole screen.
            SpriteBatch batch = ScreenManager.SpriteBatch;
            Viewport ViewPort = ScreenManager.GraphicsDevice.Viewport;
            Rectangle rect = new Rectangle(0, 0, ViewPort.Width, ViewPort.Height);

            if (AssetManager.TitleBackground != null)
            {
                batch.Begin();
                batch.Draw(AssetManager.TitleBackground, rect, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
                batch.End();
            }

        }
    }
}
