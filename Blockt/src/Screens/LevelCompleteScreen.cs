/*
 * Pops up over a finished level with its number, move count, fall count and time, and lets the
 * controlling player go on or back out. PlayerIndexEventArgs carries the choosing player to
 * handlers of the screen's Accepted and Cancelled events. Those handlers are stored in two private
 * delegates and raised from HandleInput just before the screen exits. The first Update asks the
 * registered SaveManager to save once, and Draw lays everything out relative to a box centred in
 * the viewport.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared;

namespace Blockt.Screens
{
    /// <summary>
    /// Immutable: the player index is set once in the constructor and only read afterwards.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        private PlayerIndex playerIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the player that made this choice.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }

    /// <summary>
    /// Keeps the stats exactly as given at construction; the time arrives already formatted as a
    /// string and is drawn unchanged.
    /// </summary>
    class LevelCompleteScreen : GameScreen
    {
        int levelNum;
        int moveCount;
        int fallCount;
        string timeSpent;
        SpriteFont xboxButtons;
        Texture2D levelCompleteTexture;

        /// <summary>
        /// Guards Update so the save is requested on one frame only, however many frames the popup
        /// stays up.
        /// </summary>
        bool triedSave;

        #region Events

        /// <summary>
        /// Event raised when the next level is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted
        {
            // Custom accessors forward subscriptions to the private delegate below, which
            // HandleInput invokes directly.
            add { increment += value; }
            remove { increment -= value; }
        }
        EventHandler<PlayerIndexEventArgs> increment;

        /// <summary>
        /// Event raised when the menu is cancelled.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Cancelled
        {
            add { cancel += value; }
            remove { cancel -= value; }
        }
        EventHandler<PlayerIndexEventArgs> cancel;

        #endregion

        public LevelCompleteScreen(int levelNum, int moveCount, int fallCount, string timeSpent)
        {
            // Marked as a popup for the screen manager; Draw dims what lies behind rather than
            // replacing it.
            IsPopup = true;
            triedSave = false;

            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);

            this.levelNum = levelNum;
            this.moveCount = moveCount;
            this.fallCount = fallCount;
            this.timeSpent = timeSpent;

            // Fonts and texture are read from AssetManager here rather than in LoadContent, so
            // they must already be loaded when the screen is constructed.
            xboxButtons = AssetManager.XboxButtonsFont;
            levelCompleteTexture = AssetManager.LevelCompleteTexture;
        }

        /// <summary>
        /// Overridden empty so no base loading runs; the assets were taken in the constructor.
        /// </summary>
        public override void LoadContent()
        {
            // do nothing
        }

        /// <summary>
        /// Increment is tested before cancel, so a frame with both inputs raises only Accepted.
        /// Either branch exits the screen even when no handler is subscribed.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex n;

            // We cancel the entire level if it's complete and the player presses B or Escape.
            if (input.IsMenuIncrement(ControllingPlayer, out n))
            {
                // A null delegate means no subscribers, so the event is skipped rather than
                // invoked.
                if (increment != null) increment(this, new PlayerIndexEventArgs(n));
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out n))
            {
                if (cancel != null) cancel(this, new PlayerIndexEventArgs(n));
                ExitScreen();
            }

        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;
            // First we unfocus the background XD
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // With a 1280 by 720 viewport, the 752 by 302 box starts at (264, 209). All text
            // positions below are offsets from its shrunken corner.
            Viewport ViewPort = ScreenManager.GraphicsDevice.Viewport;
            Vector2 Size = new Vector2(ViewPort.Width, ViewPort.Height);
            
            // And build the selection rectangle
            Rectangle boundingRect = new Rectangle((int)Size.X / 2 - 752 / 2, (int)Size.Y / 2 - 302 / 2,
                752, 302);

            Color color = Color.White * TransitionAlpha;

            // Draw the messagebox
            batch.Begin();
            
            // Outliner
            batch.Draw(ScreenManager.BlankTexture, boundingRect, Color.Black * TransitionAlpha);
            
            // Shrinking by 2 on each side leaves a 748 by 298 area, so a 2-pixel band of the black
            // rectangle stays visible as the outline.
            boundingRect.Inflate(-2, -2);
                     
            // Background
            batch.Draw(levelCompleteTexture, boundingRect, color * TransitionAlpha);

            // Level completed notification
            batch.DrawString(ScreenManager.SelectedFont,
                "Level " + levelNum + " Complete",
                new Vector2(boundingRect.Left + 300, boundingRect.Top + 20),
                Color.White * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);

            #region Level stats (moves, falls, time)

            // Number of moves
            batch.DrawString(ScreenManager.BaseFont,
                moveCount.ToString(),
                new Vector2(boundingRect.Left + 400, boundingRect.Top + 106),
                color * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            // Number of falls
            batch.DrawString(ScreenManager.BaseFont,
                fallCount.ToString(),
                new Vector2(boundingRect.Left + 400, boundingRect.Top + 148),
                color * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            // Time!
            batch.DrawString(ScreenManager.BaseFont,
                timeSpent,
                new Vector2((boundingRect.Left + 400), boundingRect.Top + 190),
                color * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            #endregion

            #region Controls for Next Level/Restart

            // A glyph from the button font at scale 0.35, placed 35 pixels left of and 23 pixels
            // above its label at row 265.
            batch.DrawString(xboxButtons,
                "'",
                new Vector2(boundingRect.Left + 575, boundingRect.Top + 242),
                color * TransitionAlpha,
                0,
                 Vector2.Zero,
                 0.35f,
                 SpriteEffects.None,
                 0);
            batch.DrawString(ScreenManager.BaseFont,
                "Next Level",
                new Vector2(boundingRect.Left + 610, boundingRect.Top + 265),
                Color.White * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            // Same glyph-to-label spacing as the Next Level pair, shifted 130 pixels further left.
            batch.DrawString(xboxButtons,
                ")",
                new Vector2(boundingRect.Left + 445, boundingRect.Top + 242),
                color * TransitionAlpha,
                0,
                 Vector2.Zero,
                 0.35f,
                 SpriteEffects.None,
                 0);
            batch.DrawString(ScreenManager.BaseFont,
                "Restart",
                new Vector2(boundingRect.Left + 480, boundingRect.Top + 265),
                Color.White * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            #endregion
            
            batch.End();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // triedSave is set whatever TrySave does, so this screen requests exactly one save.
            if (!triedSave)
            {
                // The cast needs a SaveManager registered in the game's services; otherwise
                // GetService returns null and calling TrySave throws.
                var manager = (SaveManager)(this.ScreenManager.Game.Services.GetService(typeof(SaveManager)));
                manager.TrySave();
                triedSave = true;
            }
        }
    }
}
