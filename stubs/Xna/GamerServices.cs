// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in, trial and marketplace), which
// MonoGame does not have. Nothing here talks to a service: the game is always a trial, the
// marketplace takes no payment, and the sign-in guide signs in a local profile at once.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// The game is a trial: no purchase can be made here. Only a test may set it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// The guide closes as soon as it is shown, so it is never visible.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs a local profile in on the first paneCount player slots.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < paneCount && i < 4; i++)
            {
                if (Gamer.SignedInGamers[(PlayerIndex)i] == null)
                    Gamer.SignedInGamers.SignIn(new SignedInGamer((PlayerIndex)i));
            }
        }

        /// <summary>
        /// The marketplace takes no payment: showing it changes nothing.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// A local profile may make purchases.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>
        /// The gamer signed in on that slot, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        internal void SignIn(SignedInGamer gamer)
        {
            gamers[(int)gamer.PlayerIndex] = gamer;
        }
    }

    /// <summary>
    /// Stands in for the component that pumps the gamer services; there is nothing to pump.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
