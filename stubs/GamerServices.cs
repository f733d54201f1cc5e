// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (MonoGame has none): a billing and
// sign-in service. It answers unpaid: IsTrialMode is true unless a test sets SimulateTrialMode.
// There is no marketplace or sign-in here.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>Only tests set this; nothing in the program does.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>Nobody is signed in here, so the marketplace cannot open.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new InvalidOperationException("No profile is signed in.");
        }

        /// <summary>Sign-in is not available here: nothing is shown.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }
}
