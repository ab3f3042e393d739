using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Blockt.Screens
{
    /// <summary>
    /// Title screen whose single entry opens the main menu for the pad that pressed it.
    /// </summary>
    class ControllerDetectScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public ControllerDetectScreen()
            : base("Main Menu")
        {
            // Create our menu entries.
            MenuEntry startGameMenuEntry = new MenuEntry("press start to begin");

            // Hook up menu event handlers.
            startGameMenuEntry.Increment += StartPressed;

            // Add entries to the menu.
            MenuEntries.Add(startGameMenuEntry);
        }

        #endregion

        #region Handle Input

        void StartPressed(object sender, PlayerIndexEventArgs e)
        {
            // Passing e.PlayerIndex makes that pad the controlling player for the main menu.
            ScreenManager.AddScreen(new MainMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Cancelling does nothing on this screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {

        }

        #endregion
    }
}
