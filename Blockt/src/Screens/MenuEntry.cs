using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockt.Screens
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides events that will be raised
    /// when the menu entry is incremented or decremented.
    /// </summary>
    class MenuEntry
    {
        #region Fields

        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        /// <summary>
        /// The position at which the entry is drawn. This is set by the MenuScreen
        /// each frame in Update.
        /// </summary>
        Vector2 position;

        int entryValue;

        public bool IsDisabled;

        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Gets or sets the position at which to draw this menu entry.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public int EntryValue
        {
            get { return entryValue; }
            set { entryValue = value; }
        }
        #endregion

        #region Events


        /// <summary>
        /// Event raised when the menu entry is incremented.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Increment;

        /// <summary>
        /// Method for raising the Increment event.
        /// </summary>
        protected internal virtual void OnIncrementEntry(PlayerIndex playerIndex)
        {
            // An event with no handlers is null, so it must be checked before raising. The back
            // entry, for example, has no Decrement handlers.
            if (Increment != null)
                Increment(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// Event raised when the menu entry is decremented.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Decrement;

        /// <summary>
        /// Method for raising the Decrement event.
        /// </summary>
        protected internal virtual void OnDecrementEntry(PlayerIndex playerIndex)
        {
            if (Decrement != null)
                Decrement(this, new PlayerIndexEventArgs(playerIndex));
        }

        

        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            IsDisabled = false;
            this.text = text;
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            // The fade moves at 4 units per second, so a full fade takes 0.25 s. At 60 fps each
            // frame moves it by about 0.067.
            float transitionOffsetFade = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;
           
            // The fade is clamped to the range 0 to 1 in both directions.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + transitionOffsetFade, 1);
            else
                selectionFade = Math.Max(selectionFade - transitionOffsetFade, 0);
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            // Draw disabled entries in gray, the selected entry in blue, otherwise white.
            Color color = IsDisabled ? Color.Gray : (isSelected ? new Color(0, 114, 188) : Color.White);

            // Modify the alpha to fade text out during transitions.
            color *= screen.TransitionAlpha;

            // Menu entries are fully visible between Y 350 and 545. Outside that band they fade
            // linearly to nothing over 50 pixels. At Y = 325 the factor is 1 - 25/50 = 0.5, and at
            // Y 300 or less it is 0.
            if (screen is MenuScreen)
            {
                float transitionFade = 1;
                if (position.Y < 350f)
                {
                    transitionFade -= MathHelper.Min(350f - position.Y, 50f) / 50f;
                }
                if (position.Y > 545f)
                {
                    transitionFade -= MathHelper.Min(position.Y - 545f, 50f) / 50f;
                }

                color *= transitionFade;
            }
            ScreenManager screenManager = screen.ScreenManager;



            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // The selected entry uses a different font and a larger scale, 0.5 against 0.4 for the
            // others.
            SpriteFont font = isSelected ? screenManager.SelectedFont : screenManager.BaseFont;
            float textSize = isSelected ? screenManager.SelectedScale : screenManager.BaseScale;
            // The origin sits at half the line height, so Position marks the vertical centre of
            // the text.
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            spriteBatch.DrawString(font, text, position, color,
                0, origin, textSize, 0, 0);
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // Height always uses the base font and scale, so the layout does not shift when the
            // selection moves.
            return (int)(screen.ScreenManager.BaseFont.LineSpacing * screen.ScreenManager.BaseScale);
        }

        /// <summary>
        /// Queries how wide the entry is, used for centering on the screen.
        /// </summary>
        public virtual int GetWidth(MenuScreen screen)
        {
            return (int)screen.ScreenManager.BaseFont.MeasureString(Text).X;
        }

        #endregion
    }
}
