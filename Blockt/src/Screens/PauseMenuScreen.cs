using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Blockt.Graphics;

namespace Blockt.Screens
{
    /// <summary>
    /// Pause overlay over a running level; resume just closes this menu, leaving the gameplay
    /// screen underneath.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        private GameplayScreen gameplayScreen;
        /// <summary>
        /// Keeps the gameplay screen so restart can reset it in place instead of reloading it.
        /// </summary>
        public PauseMenuScreen(GameplayScreen gps)
            : base("paused")
        {
            // Create our menu entries.
            gameplayScreen = gps;
            MenuEntry resumeGame = new MenuEntry("resume game");
            MenuEntry restartLevel = new MenuEntry("restart level");
            MenuEntry optionsGameMenuEntry = new MenuEntry("options");
            MenuEntry helpMenuEntry = new MenuEntry("help");
            MenuEntry quitGameMenuEntry = new MenuEntry("back to main menu");

            // Hook up menu event handlers.
            resumeGame.Increment += OnCancel;
            restartLevel.Increment += RestartLevelMenuEntrySelected;
            optionsGameMenuEntry.Increment += OptionsMenuEntrySelected;
            helpMenuEntry.Increment += HelpMenuEntrySelected;
            quitGameMenuEntry.Increment += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGame);
            MenuEntries.Add(restartLevel);
            MenuEntries.Add(optionsGameMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }

        // Event handler for when the Restart Level menu entry is selected.
        void RestartLevelMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The level is reset before the menu exits, so play resumes on the fresh level.
            gameplayScreen.ResetLevel();
            ExitScreen();
        }

        // Event handler for when the Options menu entry is selected.
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        // Event handler for when the Help menu entry is selected.
        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Help opens on the first topic, "Controls".
            ScreenManager.AddScreen(new HelpScreen(0), e.PlayerIndex); 
        }

        // Event handler for when the Quit Game menu entry is selected.
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Are you sure you want to stop playing?\n" +
                                    "Your progress on this level will be lost.";

            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message, "yes, exit", "cancel");

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, e.PlayerIndex);
        }

        // Event handler for when the user selects ok on the "are you sure
        // you want to quit" message box. This uses the loading screen to
        // transition from the game back to the main menu screen.
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Loading through LoadingScreen replaces every current screen, including the gameplay
            // one, with the background and main menu.
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                               new BackgroundScreen(),
                               new MainMenuScreen());
        }
    }
}
