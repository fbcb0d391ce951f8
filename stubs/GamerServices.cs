// Stand-in for XNA's Xbox LIVE gamer services (sign-in and marketplace), which are not rebuilt here.
// Only the members that Game1 calls. Each pad that asks to sign in gets one local profile named
// after the OS user, and the marketplace always answers trial (unpaid).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            // The services start with nobody signed in, the guide closed and the game unpaid.
            Gamer.SignedInGamers = new SignedInGamerCollection();
            Guide.IsVisible = false;
            Guide.IsTrialMode = true;
        }

        public override void Update(GameTime gameTime)
        {
            // The sign-in prompt that ShowSignIn opened signs a profile in on every pad without one.
            if (Guide.IsVisible)
            {
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    if (Gamer.SignedInGamers[i] == null) { Gamer.SignedInGamers[i] = new SignedInGamer(Environment.UserName); }
                }
                Guide.IsVisible = false;
            }
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        /// <summary>Always true here: no purchase can be made. Only a test sets it false.</summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible { get; internal set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
        }
    }

    public class Gamer
    {
        public Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        public static SignedInGamerCollection SignedInGamers { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public class SignedInGamerCollection
    {
        SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }
}
