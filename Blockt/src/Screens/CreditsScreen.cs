/*
 * Shows a fixed credits list on a half-transparent panel at the right of the screen, and leaves
 * when the controlling player cancels. Draw recomputes everything each frame from
 * TransitionPosition: it squares it and turns that into a horizontal offset added to every X
 * coordinate. The panel, headings and names therefore slide in and out together over the
 * half-second transitions. Headings use the selected font at x 720 plus the offset, names use the
 * base font at x 950, and a section's first name sits on its heading's row.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared;

namespace Blockt.Screens
{
    /// <summary>
    /// Holds no state of its own, and every position is a literal in Draw, so adding a credit means
    /// picking a free Y by hand.
    /// </summary>
    class CreditsScreen : GameScreen
    {
        public CreditsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads nothing beyond what the base screen does; the fonts and the blank texture come
        /// from the screen manager.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// ControllingPlayer.Value throws if the screen was added without a controlling player, so
        /// it must be pushed for a specific player.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex player;

            // Leave the credits when the player presses B or Escape.
            if (input.IsMenuCancel(ControllingPlayer.Value, out player))
            {
                ExitScreen();
            }    

            base.HandleInput(input);
        }
        

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Nothing here is cached: the batch and both fonts are fetched from the screen manager
            // every frame.
            SpriteBatch b = ScreenManager.SpriteBatch;
            SpriteFont basic = ScreenManager.BaseFont;
            SpriteFont selected = ScreenManager.SelectedFont;
            // With TransitionPosition 0.5 the square is 0.25 and the offset is 160, so the panel
            // starts at x 840 instead of 680. At 1 the offset is 640 and the panel starts at x
            // 1320. Near 0 the square changes slowly, which eases the last stretch of the slide.
            b.Begin();

            // How far along are we on the callin?
            float sPos = (float)Math.Pow(TransitionPosition, 2.0);

            // Scoot it over relative to its timing
            int s = (int)(640 * sPos);

            // Shade the section where the entries will lie
            b.Draw(ScreenManager.BlankTexture, new Rectangle(
                680 + s,
                0,
                640,
                720),
                Color.Black * 0.5f);
            
            // Only the title is multiplied by TransitionAlpha, so it fades as well as slides. The
            // shading and all entries below keep fixed colours and only move.
            b.DrawString(selected,
                "Credits",
                new Vector2(700 + s, 90),
                new Color(0f, 0.447059f, 0.737255f) * TransitionAlpha,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);
            // Each section starts 50 pixels below the previous section's last line, and each extra
            // name in a section goes 25 pixels below the one before.
            b.DrawString(selected,
                "Game Design",
                new Vector2(720 + s, 160),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);
            b.DrawString(basic,
                "Robin Vale",
                new Vector2(950 + s, 160),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            b.DrawString(selected,
                "Programming",
                new Vector2(720 + s, 210),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);
            b.DrawString(basic,
                "Robin Vale",
                new Vector2(950 + s, 210),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);


            b.DrawString(selected,
                "Level Design",
                new Vector2(720 + s, 260),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);
            b.DrawString(basic,
                "Robin Vale",
                new Vector2(950 + s, 260),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            
            // The second and third names under Level Design, stacked 25 pixels apart in the name
            // column.
            b.DrawString(basic,
                "Casey Morrow",
                new Vector2(950 + s, 285),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            
            b.DrawString(basic,
                "Jordan Pike",
                new Vector2(950 + s, 310),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            b.DrawString(selected,
                "Graphic Art",
                new Vector2(720 + s, 360),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);
            b.DrawString(basic,
                "Jordan Pike",
                new Vector2(950 + s, 360),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);

            b.DrawString(basic,
                "Robin Vale",
                new Vector2(950 + s, 385),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            b.DrawString(basic,
                "Casey Morrow",
                new Vector2(950 + s, 410),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            
            b.DrawString(selected,
                "Sound and Music",
                new Vector2(720 + s, 460),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);

            b.DrawString(basic,
                "Taylor Quinn",
                new Vector2(950 + s, 460),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            
            b.DrawString(basic,
                "Morgan Ellis",
                new Vector2(950 + s, 485),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
                        
            // Its row at 535 follows the second Sound and Music name at 485 by the usual 50
            // pixels.
            b.DrawString(selected,
                "Special Thanks",
                new Vector2(720 + s, 535),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.SelectedScale,
                 SpriteEffects.None,
                 0);

            b.DrawString(basic,
                "Drew Hollis",
                new Vector2(950 + s, 535),
                Color.White,
                0,
                 Vector2.Zero,
                 ScreenManager.BaseScale,
                 SpriteEffects.None,
                 0);
            // End flushes every queued string before the base screen draws.
            b.End();

            base.Draw(gameTime);
        }

    }
}
