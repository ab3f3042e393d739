/*
 * Shows a help panel with a list of nine topics on the left and, beside it, the help image for the
 * highlighted topic, plus a Close prompt in the corner. The constructor builds the entries and
 * takes an optional starting topic. LoadContent places the panel and the list according to the
 * display width. HandleInput moves the selection with wrap-around and closes the screen on select
 * or cancel. The shared selectedEntry index ties together the highlighted entry and the image Draw
 * takes from AssetManager.HelpText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using BlocktShared.Data;

namespace Blockt.Screens
{
    public class HelpScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// The position of each entry in this list is the index Draw uses into
        /// AssetManager.HelpText for its image.
        /// </summary>
        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected int selectedEntry = 0;
        /// <summary>
        /// Navigation sound taken from AssetManager when the screen is constructed.
        /// </summary>
        private SoundEffect menuNav;

        IList<MenuEntry> MenuEntries { get { return menuEntries; } }

        Rectangle helpRectangle;

        #endregion

        #region Initialization

        /// <summary>
        /// A null argument starts on the first topic; any other value is used as given.
        /// </summary>
        public HelpScreen(Nullable<int> selectedOption)
        {
            if (selectedOption.HasValue)
            {
                this.selectedEntry = selectedOption.Value;
            }
            else
                this.selectedEntry = 0;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.25);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.25);
            this.menuNav = AssetManager.MenuNav;
            menuEntries.Add(new MenuEntry("Controls"));
            menuEntries.Add(new MenuEntry("Objective"));
            menuEntries.Add(new MenuEntry("Rotation"));
            menuEntries.Add(new MenuEntry("Falling"));
            menuEntries.Add(new MenuEntry("Collisions"));
            menuEntries.Add(new MenuEntry("Multiple Pieces"));
            menuEntries.Add(new MenuEntry("Yellow Blocks"));
            menuEntries.Add(new MenuEntry("Purple Blocks"));
            menuEntries.Add(new MenuEntry("Double Moves"));      
        }
        #endregion

        public override void LoadContent()
        {
            base.LoadContent();

            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            

            int width, height;
            // Displays narrower than 1280 pixels get the larger 1084 by 544 panel at (98, 88) with
            // the list at fixed coordinates. Wider displays get the 804 by 404 panel at (238, 158)
            // with the list placed relative to the viewport centre.
            if (this.ScreenManager.GraphicsDevice.DisplayMode.Width < 1280)
            {
                helpRectangle = new Rectangle(98, 88, 1084, 544);
                width = 138;
                height = 128;
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    menuEntries[i].Position = new Vector2(width, height);
                    // Entries are stacked 35 pixels apart, so the ninth entry sits 280 pixels
                    // below the first.
                    height += 35;
                }
            }
            else
            {
                helpRectangle = new Rectangle(238, 158, 804, 404);

                // For a 1280 by 720 viewport this gives x = 640 - 360 = 280 and a first entry at y
                // = 360 - 160 = 200.
                width = (int)viewportSize.X / 2 - 360;
                height = (int)viewportSize.Y / 2 - 160;
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    menuEntries[i].Position = new Vector2(width, height);
                    height += 35;
                }
            }
        }

        #region Base Memebers

        /// <summary>
        /// Responds to user input, changing the selected entry and closing
        /// the screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // With the short-circuiting ||, this holds the player index from the first check that
            // reports a press.
            PlayerIndex playerIndex;

            // Move to the previous menu entry, looping if necessary
            if (input.IsNewButtonPress(Buttons.DPadUp, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickUp, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Up, ControllingPlayer, out playerIndex))
            {
                selectedEntry--;
                // The sound plays only when the asset is loaded, at half the game's sound volume.
                if (AssetManager.MenuNav != null)
                    this.menuNav.Play(BlocktShared.Data.GameOptions.soundVolume * .5f, 0f, 0f);
                // Wrap-around: pressing up on the first topic gives -1, which becomes 8, the last
                // of the nine entries.
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            // Move to the next menu entry, looping if necessary
            if (input.IsNewButtonPress(Buttons.DPadDown, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickDown, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Down, ControllingPlayer, out playerIndex))
            {
                selectedEntry++;
                if (AssetManager.MenuNav != null)
                    AssetManager.MenuNav.Play(BlocktShared.Data.GameOptions.soundVolume * .5f, 0f, 0f);

                // Pressing down on the last topic, index 8, gives 9, which wraps back to 0.
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            // both the A and B buttons close the screen.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex) ||
                input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Goes through the virtual OnCancel, so a derived screen can change what closing
                // does.
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Raised when the user cancels the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            this.ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easier to use OnCancel as a MenuEntry event handler.
        /// </summary>
        private void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            // Adapts the MenuEntry event signature to the virtual OnCancel.
            OnCancel(e.PlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            bool hasFocus;
            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only the selected entry gets focus, and only while this screen is active, so no
                // entry is highlighted while the screen is covered or transitioning.
                hasFocus = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, hasFocus, gameTime);
            }
        }

        /// <summary>
        /// Draws the game state.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphicsDevice = this.ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            // Dims the screens underneath to two thirds of the current transition alpha; for
            // example, alpha 0.9 gives 0.6.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2/3);
            
            Rectangle backSize = helpRectangle;
            spriteBatch.Begin();

            // The full panel is filled in black and then shrunk by 2 pixels on each side, so the
            // background image leaves a 2-pixel black border. For example, 804 by 404 at (238,
            // 158) becomes 800 by 400 at (240, 160).
            spriteBatch.Draw(ScreenManager.BlankTexture, backSize, Color.Black * TransitionAlpha);
            backSize.Inflate(-2, -2);
            if (AssetManager.HelpBackground != null)
                spriteBatch.Draw(AssetManager.HelpBackground, backSize, Color.White * TransitionAlpha);

            MenuEntry entry;
            bool hasFocus;
            for (int i = 0; i < menuEntries.Count; i++)
            {
                entry = menuEntries[i];
                hasFocus = (IsActive && (i == selectedEntry));
                entry.Draw(this, hasFocus, gameTime);
            }


            Rectangle helpImage;
            // Uses the same display-width test as LoadContent, so the image area matches the panel
            // chosen there.
            if (graphicsDevice.DisplayMode.Width < 1280)
            {
                helpImage = new Rectangle(465, 190, 717, 340); 
            }
            else
            {
                helpImage = new Rectangle(508, 234, 531, 252);
            }

            // The prompt is anchored 130 pixels in from the panel's right edge and 50 up from its
            // bottom. With the wide panel (right 1042, bottom 562) this is (912, 512).
            Vector2 cancelPosition = new Vector2(helpRectangle.Right - 130, helpRectangle.Bottom - 50);
            // If this topic's image is missing, the panel shows without it.
            if (AssetManager.HelpText[selectedEntry] != null)
            {
                spriteBatch.Draw(AssetManager.HelpText[selectedEntry], helpImage, Color.White * TransitionAlpha);
            }
               

                // Two button glyph strings are drawn at 0.35 scale, 23 pixels above the prompt's
                // baseline and 20 pixels apart.
                spriteBatch.DrawString(AssetManager.XboxButtonsFont, ")", cancelPosition + new Vector2(0, -23),
                    Color.White * TransitionAlpha, 0f, Vector2.Zero, .35f, SpriteEffects.None, 0);
                spriteBatch.DrawString(AssetManager.XboxButtonsFont, "'", cancelPosition + new Vector2(20, -23),
                    Color.White * TransitionAlpha, 0f, Vector2.Zero, .35f, SpriteEffects.None, 0);
                // The Close label is shifted right by 0.65 of the scaled-font width of the first
                // glyph string.
                spriteBatch.DrawString(this.ScreenManager.BaseFont, "Close", cancelPosition + new Vector2(AssetManager.XboxButtonsFont.MeasureString(")").X * .65f, 0),
                    Color.White * TransitionAlpha, 0f, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        #endregion
    }
}
