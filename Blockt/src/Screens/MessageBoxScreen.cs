using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Blockt.Screens
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        string a_buttonText;
        string b_buttonText;
        

        Texture2D gradientTexture;

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the user selects ok on the message box.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        /// <summary>
        /// Event raised when the user selects cancel on the message box.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, "ok", "cancel")
        { }


        /// <summary>
        /// Constructor lets the caller specify the text shown next to
        /// the accept and cancel buttons.
        /// </summary>
        public MessageBoxScreen(string message, string a_buttonText, string b_buttonText)
        {
            this.message = message;
            this.a_buttonText = a_buttonText;
            this.b_buttonText = b_buttonText;

            

            // As a popup it does not mark the screens beneath as covered, so they remain visible
            // behind it.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        /// <summary>
        /// Loads graphics content for this screen. The popup texture is
        /// shared through the AssetManager.
        /// </summary>
        public override void LoadContent()
        {
            gradientTexture = AssetManager.PopupTexture;
        }


        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Accepting uses the same input that increments a menu entry. Accept is checked first,
            // so it wins if both register in one frame.
            if (input.IsMenuIncrement(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                // The handlers run before the exit starts, so they can add screens or act on the
                // result first.
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }

        #endregion

        #region Draw


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.BaseFont;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // Measured at BaseScale so the size matches the text as drawn.
            Vector2 textSize = font.MeasureString(message) * ScreenManager.BaseScale;

            // Centred using the message alone. The button row is added afterwards, so the message
            // stays centred and the box grows downward.
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            if (b_buttonText != null || a_buttonText != null)
            {
                // Reserves 50 pixels below the message for the button row. It is skipped when both
                // button texts are null.
                textSize.Y += 50;
            }

            // Padding of 32 px on each side and 16 px above and below. For 400x40 text at (440,
            // 340) with buttons, this gives the rectangle (408, 324, 464, 122).
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - 32,
                                                          (int)textPosition.Y - 16,
                                                          (int)textSize.X + 64,
                                                          (int)textSize.Y + 32);


            
            Color color = Color.White * TransitionAlpha;
            Color secondaryColor = Color.Black * TransitionAlpha;

            // Draw the popup box background.

            spriteBatch.Begin();

            // A half-transparent white fill is covered by a black fill inset by one pixel, which
            // leaves a one-pixel light border.
            spriteBatch.Draw(ScreenManager.BlankTexture, backgroundRectangle, color * .5f);
            backgroundRectangle.Inflate(-1, -1);
            spriteBatch.Draw(ScreenManager.BlankTexture, backgroundRectangle, secondaryColor);
            
            
            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition, color,
                0,
                Vector2.Zero, ScreenManager.BaseScale, 0, 0);

            // Buttons are laid out right to left from the right edge of the text area: accept
            // label, its glyph, then the cancel label and its glyph.
            float width = (textPosition.X + textSize.X);

            if (a_buttonText != null)
            {   
                width -= font.MeasureString(a_buttonText).X * ScreenManager.BaseScale;
                // Labels sit 28 px and glyphs 55 px above the bottom of the enlarged text area,
                // inside the reserved 50 px row.
                spriteBatch.DrawString(font, a_buttonText, new Vector2(width, textPosition.Y + textSize.Y - 28), color,
                    0,
                    Vector2.Zero, ScreenManager.BaseScale, 0, 0);

                width -= AssetManager.XboxButtonsFont.MeasureString("'").X * .45f;
                spriteBatch.DrawString(AssetManager.XboxButtonsFont, "'", new Vector2(width, textPosition.Y + textSize.Y - 55), Color.White,
                    0,
                    Vector2.Zero, .4f, 0, 0);

                // The 10 px gap is added only when a cancel button follows.
                if (b_buttonText != null)
                    width -= 10;
                
            }

            // A null button text leaves that button out entirely.
            if (b_buttonText != null)
            {
                width -= font.MeasureString(b_buttonText).X * ScreenManager.BaseScale;
                spriteBatch.DrawString(font, b_buttonText, new Vector2(width, textPosition.Y + textSize.Y - 28), color,
                    0,
                    Vector2.Zero, ScreenManager.BaseScale, 0, 0);

                width -= AssetManager.XboxButtonsFont.MeasureString(")").X * .45f;
                spriteBatch.DrawString(AssetManager.XboxButtonsFont, ")", new Vector2(width, textPosition.Y + textSize.Y - 55), Color.White,
                    0,
                    Vector2.Zero, .4f, 0, 0);
            }
            spriteBatch.End();
        }


        #endregion
    }
}
