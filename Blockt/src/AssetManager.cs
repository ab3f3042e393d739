/*
 * Loads the game's textures, fonts, sounds, songs, levels, skyboxes, effects and sphere model on a
 * background thread into public static fields that the rest of the game reads directly. Load
 * stores the ContentManager in a shared static field, clears the completion flag and starts a
 * thread that runs DoLoad. DoLoad assigns each field in turn and sets the flag only after its last
 * load. Any field may still be null until then, so callers should wait for LoadComplete before
 * reading them. A ScreenState enum for screen transitions is declared alongside.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Blockt
{
    public class AssetManager
    {
        /// <summary>
        /// Load assigns this before the thread starts, and only DoLoad reads it, so it must be set
        /// before DoLoad runs.
        /// </summary>
        private static ContentManager content;

        public static Texture2D LevelCompleteTexture;
        public static SpriteFont XboxButtonsFont;
        public static Texture2D TitleBackground;
        /// <summary>
        /// DoLoad sizes this at 10 but fills only indices 0 to 8, so the last slot stays null.
        /// </summary>
        public static Texture2D[] HelpText;
        public static Texture2D HelpBackground;
        public static Microsoft.Xna.Framework.Audio.SoundEffect BlockMove, BlockCollide, BlockFall, BlockAttach, CantMove, Victory;
        public static Microsoft.Xna.Framework.Audio.SoundEffect MenuNav;
        public static Microsoft.Xna.Framework.Audio.SoundEffect MenuSelect;
        public static Texture2D PopupTexture;

        /// <summary>
        /// Parallel to Levels: index i holds the screenshot of the level whose asset name is i + 1.
        /// </summary>
        public static Texture2D[] LevelScreenshots;
        public static Graphics.Skybox[] Skyboxes;
        public static BlocktShared.Components.Level[] Levels;
        public static Microsoft.Xna.Framework.Media.Song[] Songs;

        public static Effect ClearBufferEffect;
        public static Effect DirectionalLightEffect;
        public static Effect PointLightEffect;
        public static Effect FinalCombineEffect;
        public static Model SphereModel;

        /// <summary>
        /// DoLoad sets this only as its final step. If any content load throws, DoLoad stops early
        /// and the flag stays false.
        /// </summary>
        static bool loadComplete = false;
        public static bool LoadComplete
        {
            get { return loadComplete; }
            // The setter is protected, so only AssetManager and types derived from it can change
            // the flag.
            protected set { loadComplete = value; }
        }

        /// <summary>
        /// Returns at once while loading continues on the new thread. The flag is cleared first so
        /// that a poll right after this call does not see true from an earlier run.
        /// </summary>
        public static void Load(ContentManager content)
        {
            LoadComplete = false;
            AssetManager.content = content;
            System.Threading.Thread t = new System.Threading.Thread(DoLoad);
            t.Start();
        }

        private static void DoLoad()
        {
            HelpText = new Texture2D[10];
            Skyboxes = new Graphics.Skybox[5];
            // 15 * 5 gives 75 slots, matching the 75 passes of the level loop below.
            LevelScreenshots = new Texture2D[15 * 5];

            TitleBackground = content.Load<Texture2D>("Backgrounds/background");
            HelpBackground = content.Load<Texture2D>("Textures/Help");

            //Fonts
            XboxButtonsFont = content.Load<SpriteFont>("Fonts/xboxControllerSpriteFont");

            
            MenuNav = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX17");
            MenuSelect = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX111");

            // Only Songs[0] is loaded here. Slots 1 to 3 stay null until the loads further down.
            Songs = new Microsoft.Xna.Framework.Media.Song[4];
            Songs[0] = content.Load<Microsoft.Xna.Framework.Media.Song>("Songs/Blockt_Chill_Mastered");

            //Help text
            HelpText[0] = content.Load<Texture2D>("Textures/Helptext/0_controls");
            HelpText[1] = content.Load<Texture2D>("Textures/Helptext/1_objective");
            HelpText[2] = content.Load<Texture2D>("Textures/Helptext/2_rotation");
            HelpText[3] = content.Load<Texture2D>("Textures/Helptext/3_falling");
            HelpText[4] = content.Load<Texture2D>("Textures/Helptext/4_collisions");
            HelpText[5] = content.Load<Texture2D>("Textures/Helptext/6_multiple");
            HelpText[6] = content.Load<Texture2D>("Textures/Helptext/7_yellow");
            HelpText[7] = content.Load<Texture2D>("Textures/Helptext/8_snobby");
            HelpText[8] = content.Load<Texture2D>("Textures/Helptext/9_double");

            Songs[1] = content.Load<Microsoft.Xna.Framework.Media.Song>("Songs/Blockt_Scratch_Mastered");
            Songs[2] = content.Load<Microsoft.Xna.Framework.Media.Song>("Songs/Blockt_Airy_Mastered");
            Songs[3] = content.Load<Microsoft.Xna.Framework.Media.Song>("Songs/Blockt_Bouncy_Mastered");

            //Levels
            Levels = new BlocktShared.Components.Level[75];
            // Asset names are one-based: i = 0 loads "Textures/Levels/1" and "Levels/1", and i =
            // 74 loads the files numbered 75.
            for (int i = 0; i < 75; i++)
            {
                LevelScreenshots[i] = content.Load<Texture2D>("Textures/Levels/" + (i + 1));
                Levels[i] = content.Load<BlocktShared.Components.Level>("Levels/" + (i + 1));
            }

            BlockMove = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX9");
            BlockAttach = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX3");
            BlockCollide = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX4");
            BlockFall = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX10");
            CantMove = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX12");
            Victory = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/SFX_Victory");

            // Each Skybox receives the shared ContentManager along with a name to load its own
            // content by.
            Skyboxes[0] = new Graphics.Skybox("BlueGreen", content);
            Skyboxes[1] = new Graphics.Skybox("GreenPurple", content);
            Skyboxes[2] = new Graphics.Skybox("OrangeRed", content);
            Skyboxes[3] = new Graphics.Skybox("PurpleYellow", content);
            Skyboxes[4] = new Graphics.Skybox("PurpleComplex", content);

            LevelCompleteTexture = content.Load<Texture2D>("Textures/LevelComplete");

            ClearBufferEffect = content.Load<Effect>("Effects/ClearGBuffer");
            DirectionalLightEffect = content.Load<Effect>("Effects/DirectionalLight");
            PointLightEffect = content.Load<Effect>("Effects/PointLight");
            FinalCombineEffect = content.Load<Effect>("Effects/CombineFinal");

            SphereModel = content.Load<Model>("Models/sphere");

            // Kept last so the flag turns true only after every field above has been assigned.
            LoadComplete = true;
        }
    }

    //Global enumerator for screen state
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
