/*
 * Sets up the 1280 by 720 window, shared services and components, then each frame keeps a screen
 * on the stack and drives a flow that unlocks the full version from trial mode. Initialize adds
 * the screen manager, save manager and camera, queues the logo splash screen, and lets
 * base.Initialize set up every component. RequestPurchase, CancelPurchase and ForceExitGame have
 * the event-handler signature and only set fields or load screens. Update reads those fields once
 * per frame, stepping through sign-in, the marketplace and the result over several frames as the
 * guide opens and closes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared.Components;
using BlocktShared.Data;
using Microsoft.Xna.Framework.GamerServices;
using Blockt.Screens;
using System.Linq;

namespace Blockt
{
    class BlocktGame : Game
    {
        GraphicsDeviceManager graphics;
        Camera camera;
        float aspectRatio;

        /// <summary>
        /// Set by RequestPurchase and cleared wherever the flow ends; while true, each Update call
        /// moves the purchase one step further.
        /// </summary>
        private bool purchaseRequested;
        /// <summary>
        /// Becomes true once the marketplace has been shown, so when the guide closes again Update
        /// treats the purchase step as tried instead of reopening it.
        /// </summary>
        private bool marketplaceShown;
        /// <summary>
        /// Becomes true once the sign-in guide has been shown, so a player still signed out after
        /// it closes gets a message box rather than the guide again.
        /// </summary>
        private bool signinAttempted;
        /// <summary>
        /// Copied from the requesting event; its profile is checked and the purchase message boxes
        /// are given to this player.
        /// </summary>
        private PlayerIndex purchasingPlayer;

        private ScreenManager screenManager;
        private SaveManager saveManager;

        public BlocktGame()
        {
            graphics = new GraphicsDeviceManager(this);
            // 1280 by 720 is a 16:9 back buffer; Initialize derives the camera's aspect ratio from
            // the resulting viewport.
            graphics.PreferredBackBufferHeight = 720;  //720p
            graphics.PreferredBackBufferWidth = 1280; //1280p = 720p in 16:9;

            Content.RootDirectory = "Content";

            // Create the music manager component and add it to
            // our services, to be picked up and used by ScreenManager.
            MusicManager musicManager = new MusicManager(this);
            // Registered by type so other code, such as SaveManager after a load, can fetch it;
            // adding it to Components makes the game update it.
            Services.AddService(typeof(MusicManager), musicManager);
            Components.Add(musicManager);

            // Create a gamer services component, so we can discover and signin to profiles.
            GamerServicesComponent gsc = new GamerServicesComponent(this);
            Components.Add(gsc);
        }

        protected override void Initialize()
        {
            // With the preferred 1280 by 720 buffer this is 1280 / 720, about 1.78; the float cast
            // keeps the fraction that integer division would drop.
            aspectRatio = (float)GraphicsDevice.Viewport.Width / GraphicsDevice.Viewport.Height;

            screenManager = new ScreenManager(this);

            // The save manager gets the screen manager to find the controlling player and to push
            // its own message boxes, so screenManager must be created first.
            saveManager = new SaveManager(this, screenManager);
            
            Components.Add(screenManager);
            Components.Add(saveManager);
            Services.AddService(typeof(SaveManager), saveManager);

            //Create a camera and add it.
            camera = new Camera(this, Vector3.Zero, aspectRatio);
            Services.AddService(typeof(Camera), camera);
            Components.Add(camera);

            // base.Initialize below initializes every component added so far, and LoadContent runs
            // as part of it.
            screenManager.AddScreen(new LogoSplashScreen(), null);

            base.Initialize();

            // Set after base.Initialize, so completed levels start empty until a load replaces
            // them.
            GameOptions.completedLevels = new Ralredex.Collections.SerializableDictionary<int, CompletedLevel>();

            purchaseRequested = signinAttempted = false;
        }

        protected override void LoadContent()
        {
            AssetManager.Load(Content);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Whenever every screen has exited, the background and controller-detection screens
            // are pushed so the stack never stays empty.
            if (screenManager.GetScreens().Count() == 0)
            {
                screenManager.AddScreen(new BackgroundScreen(), null);
                screenManager.AddScreen(new ControllerDetectScreen(), null);
            }

            if (purchaseRequested)
            {
                // Still in trial mode means the full version is not owned yet, so the flow works
                // toward sign-in and the marketplace.
                if (Guide.IsTrialMode)
                {
                    //a request to purchase the full version from a trial version.
                    SignedInGamer signedInGamer = Gamer.SignedInGamers[purchasingPlayer];

                    if (signedInGamer == null)
                    {
                        //The player is not signed in. Try to sign them in.
                        if (!Guide.IsVisible)
                        {
                            if (!signinAttempted)
                            {
                                try
                                {
                                    // One sign-in pane, not restricted to online profiles; if the
                                    // call throws, signinAttempted stays false and the next frame
                                    // tries again.
                                    Guide.ShowSignIn(1, false);
                                    signinAttempted = true;
                                }
                                catch { }
                            }
                            else
                            {
                                MessageBoxScreen mbsNotSignedIn;
                                // Accepted maps to the first label and Cancelled to the second, so
                                // cancel purchase ends the flow while sign in again calls
                                // RequestPurchase, which clears signinAttempted and starts over.
                                mbsNotSignedIn = new MessageBoxScreen("In order to unlock the full game, you must sign in\nto an account that is allowed to make purchases.", "cancel purchase", "sign in again");
                                // Cleared while the box is up so the flow pauses until the player
                                // picks a button.
                                purchaseRequested = false;
                                mbsNotSignedIn.Accepted += new EventHandler<PlayerIndexEventArgs>(CancelPurchase);
                                mbsNotSignedIn.Cancelled += new EventHandler<PlayerIndexEventArgs>(RequestPurchase);
                                screenManager.AddScreen(mbsNotSignedIn, purchasingPlayer);
                            }
                        }
                    }
                    else
                    {
                        if (signedInGamer.Privileges.AllowPurchaseContent)
                        {
                            if (!Guide.IsVisible)
                            {
                                // The marketplace opens once; if the guide has closed and the game
                                // is still in trial mode, no purchase was made.
                                if (!marketplaceShown)
                                {
                                    try
                                    {
                                        Guide.ShowMarketplace(purchasingPlayer);
                                        marketplaceShown = true;
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // If gameplay is running, the player returns to the main menu
                                    // through a loading screen, which exits every current screen
                                    // first.
                                    purchaseRequested = false;
                                    GameScreen[] screens = screenManager.GetScreens();
                                    foreach (GameScreen gameScreen in screens)
                                    {
                                        if (gameScreen is GameplayScreen)
                                        {
                                            LoadingScreen.Load(screenManager, false, purchasingPlayer, new BackgroundScreen(), new MainMenuScreen());
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBoxScreen mbsNotSignedIn;
                            // Accepting calls ForceExitGame, which returns to the main menu only
                            // when gameplay is the active screen.
                            mbsNotSignedIn = new MessageBoxScreen("Your account is not allowed to purchase content.\nPlease sign out and then try again.", "ok", null);
                            mbsNotSignedIn.Accepted += new EventHandler<PlayerIndexEventArgs>(ForceExitGame);
                            purchaseRequested = false;
                            screenManager.AddScreen(mbsNotSignedIn, purchasingPlayer);
                        }
                    }
                }
                else
                {
                    //the full version has been purchased.
                    purchaseRequested = false;
                    // After a purchase, a running gameplay screen moves on to its next level
                    // before the thank-you box appears.
                    GameScreen[] screens = screenManager.GetScreens();
                    foreach (GameScreen gameScreen in screens)
                    {
                        if (gameScreen is GameplayScreen)
                        {
                            ((GameplayScreen)gameScreen).NextLevel();
                            break;
                        }
                    }
                    screenManager.AddScreen(new MessageBoxScreen("Thank you for your purchase!\nwe hope you enjoy the game.", "ok", null), purchasingPlayer);
                }
            }
            
            // Update the game
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Draw components
            base.Draw(gameTime);
        }

        /// <summary>
        /// Starts a fresh attempt for the given player; both step flags are reset so Update begins
        /// again at sign-in and the marketplace.
        /// </summary>
        public void RequestPurchase(object sender, PlayerIndexEventArgs e)
        {
            purchaseRequested = true;
            signinAttempted = false;
            marketplaceShown = false;
            purchasingPlayer = e.PlayerIndex;
        }

        public void CancelPurchase(object sender, PlayerIndexEventArgs e)
        {
            purchaseRequested = false;
        }

        /// <summary>
        /// On any active screen other than gameplay this does nothing.
        /// </summary>
        public void ForceExitGame(object sender, PlayerIndexEventArgs e)
        {
            if (screenManager.ActiveScreen is GameplayScreen)
            {
                LoadingScreen.Load(screenManager, false, e.PlayerIndex, new BackgroundScreen(), new MainMenuScreen());
            }
        }
    }
}
