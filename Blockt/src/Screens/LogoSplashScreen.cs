/*
 * Shows a logo centred on a white background for about two seconds, then leaves through the normal
 * transition-off. A Stopwatch started in the constructor measures the display time independently
 * of GameTime, and Update checks it every frame and calls ExitScreen once it passes 2000 ms. The
 * screen owns its own ContentManager, and UnloadContent releases what that manager loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;
using System.Xml.Serialization;
using BlocktShared.Data;


namespace Blockt.Screens
{
    class LogoSplashScreen : GameScreen
    {
        ContentManager content;

        Texture2D logoTexture;

        Stopwatch timeShown;
        Color backgroundColor;

        public LogoSplashScreen()
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(.5);

            // Timing starts at construction rather than at first draw, so content loading counts
            // toward the two seconds.
            this.timeShown = new Stopwatch();
            this.timeShown.Start();
        }

        public override void LoadContent()
        {
            // Reuses an existing manager if LoadContent runs again.
            if (this.content == null)
                this.content = new ContentManager(ScreenManager.Game.Services, "Content");

            this.logoTexture = this.content.Load<Texture2D>("Backgrounds/logo");
            this.backgroundColor = Color.White;
        }

        public override void UnloadContent()
        {
            this.content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (this.timeShown.ElapsedMilliseconds > 2000)
            {
                // Resetting brings the elapsed time back to zero, so the later Update calls during
                // transition-off do not call ExitScreen again.
                this.timeShown.Stop();
                this.timeShown.Reset();
                this.ExitScreen();
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.Game.GraphicsDevice;

            // Multiplying white by the transition alpha fades the clear colour between black and
            // white during transitions.
            graphics.Clear(this.backgroundColor * this.TransitionAlpha);

            SpriteBatch sb = this.ScreenManager.SpriteBatch;

            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;

            // Centres the logo at its native size. For example, a 400 by 200 logo in a 1280 by 720
            // viewport is drawn at (440, 260).
            Rectangle r = new Rectangle(
                (viewport.Width - this.logoTexture.Width) / 2,
                (viewport.Height - this.logoTexture.Height) / 2,
                this.logoTexture.Width,
                this.logoTexture.Height);


            sb.Begin();
            // A grey tint equal to the transition alpha fades the logo in from black and back out.
            sb.Draw(this.logoTexture, r, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            sb.End();
        }
    }
}
