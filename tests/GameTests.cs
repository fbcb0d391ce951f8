/*
 * Drives the real game through the Harness, one frame at a time, and checks its behaviour by
 * reading Game1's private fields by name, such as fullGameState, gameState, colorList and
 * playMode. The helpers at the top walk the game from the title, through sign-in and the mode
 * screen, to the instructions and the player's turn, so each test starts where it needs to be.
 * Buttons are pressed through the harness's virtual pad, and colours map to face buttons through
 * colourButtons. Each test builds its own Harness in a using block, so every game is shut down
 * before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ButtonMemory.Tests
{
    public class GameTests
    {
        // The face button for each colour code: 1 blue X, 2 green A, 3 red B, 4 yellow Y.
        static readonly Buttons[] colourButtons = { Buttons.X, Buttons.A, Buttons.B, Buttons.Y };

        /// <summary>
        /// Returns the game's own list, not a copy, so it can change as the game runs more frames.
        /// </summary>
        static List<int> Sequence(Harness h) { return (List<int>)h["colorList"]; }

        static bool Lit(Harness h)
        {
            return (bool)h["blueLight"] || (bool)h["greenLight"] || (bool)h["redLight"] || (bool)h["yellowLight"];
        }

        /// <summary>From the title, through sign-in, to the mode screen.</summary>
        static void ToModeSelect(Harness h)
        {
            // Start alone isn't enough: the stub guide signs a profile in on a later frame, so
            // this waits until a player name appears, for at most a thousand frames.
            h.Tap(Buttons.Start);
            h.Until(() => h["playerName"] != null);
        }

        /// <summary>On through the mode screen to the given mode's instructions.</summary>
        static void ToInstructions(Harness h, int mode)
        {
            ToModeSelect(h);
            // Each tap moves the selection one step from mode 0, so mode 2 takes two taps.
            for (int i = 0; i < mode; i++) h.Tap(Buttons.DPadDown);
            h.Tap(Buttons.A);
            // The mode screen fades into the instructions over many frames, so this waits instead
            // of checking straight after the tap.
            h.Until(() => h.State == "Instructions");
        }

        static void ToPlayerTurn(Harness h, int mode)
        {
            ToInstructions(h, mode);
            h.Tap(Buttons.A);
            h.Until(() => h.Turn == "PlayerTurn");
        }

        /// <summary>The fade begun by the last two frames ends on its 85th frame, and not before.</summary>
        static void FadesInto(Harness h, string from, string to)
        {
            // The Tap that started the fade used two frames; 2 + 82 = 84 frames, so the old state
            // must still hold, and the 85th frame must switch it.
            h.Frames(82);
            Assert.Equal(from, h.State);
            h.Frames(1);
            Assert.Equal(to, h.State);
        }

        static void Repeat(Harness h)
        {
            // ToList takes a snapshot first, because a right repeat can make the game append a
            // colour during the last taps, and changing a List while a foreach walks it throws.
            foreach (int colour in Sequence(h).ToList()) h.Tap(colourButtons[colour - 1]);
        }

        static void PressWrong(Harness h)
        {
            // Colour c is normally pressed with index c - 1, so index c % 4 is always another
            // colour's button: code 1 presses A (green), and code 4 wraps to X (blue).
            h.Tap(colourButtons[Sequence(h)[0] % 4]);
        }

        [Fact]
        public void StartOpensTheWindowOnTheTitleWithContentLoaded()
        {
            using (Harness h = new Harness())
            {
                Assert.Equal(new Point(1024, 768), h.Game.Window.ClientBounds.Size);
                // These numbers equal GetTitleSafeArea with percent 0.8: a 0.1 border gives 102.4
                // and 76.8, truncated to 102 and 76, and 0.8 of 1024 and 768 gives 819 and 614.
                Assert.Equal(new Rectangle(102, 76, 819, 614), (Rectangle)h["safe"]);
                Assert.Equal("TitleScreen", h.State);
                Assert.True(((SoundBank)h["soundBank"]).IsInUse);
                Assert.All((SoundEffect[])h["beeps"], Assert.NotNull);
                Assert.NotNull(h["endGame"]);
            }
        }

        [Fact]
        public void StartOnTheTitleFadesIntoModeSelectOver85Frames()
        {
            using (Harness h = new Harness())
            {
                h.Tap(Buttons.Start);
                FadesInto(h, "TitleScreen", "ModeSelect");
            }
        }

        [Fact]
        public void TheTitlePicksThePadThatPressedStartAndReadsNoOther()
        {
            using (Harness h = new Harness())
            {
                // This pad is never added to the components, so the keyboard can't drive it; only
                // Set can. It attaches as the second pad, after the harness's own pad.
                VirtualGamePad second = new VirtualGamePad(h.Game);
                // This gives the game one frame with the new pad attached before Start is pressed
                // on it.
                h.Frames(1);
                second.Set(Buttons.Start, true);
                h.Frames(1);
                second.Set(Buttons.Start, false);
                h.Until(() => h["playerName"] != null);
                Assert.Equal(PlayerIndex.Two, h["controllingPlayer"]);
                // Once pad two has the controls, these taps on pad one must change nothing: the
                // mode stays 0, and Back does not end the game.
                h.Tap(Buttons.DPadDown);
                h.Tap(Buttons.Back);
                Assert.Equal(0, h["playMode"]);
                second.Set(Buttons.DPadDown, true);
                h.Frames(1);
                Assert.Equal(1, h["playMode"]);
                Assert.False(h.Ended);
            }
        }

        [Fact]
        public void NothingAdvancesUntilTheGuideSignsAProfileIn()
        {
            using (Harness h = new Harness())
            {
                h.Tap(Buttons.Start);
                // Down is held through the fade, so it can only be taken once a profile is signed
                // in.
                h.Pad.Set(Buttons.DPadDown, true);
                h.Until(() => h.State == "ModeSelect");
                Assert.Null(h["playerName"]);
                Assert.Equal(0, h["playMode"]);
                // The stub guide signs the OS user in on this frame, and the held Down is then
                // read at once, moving the mode from 0 to 1.
                h.Frames(1);
                Assert.Equal(Environment.UserName, h["playerName"]);
                Assert.Equal(1, h["playMode"]);
            }
        }

        [Fact]
        public void ModeSelectStepsOnceAPushWrapsAndStartsTheModeWithAFade()
        {
            using (Harness h = new Harness())
            {
                ToModeSelect(h);
                // Up from mode 0 wraps to mode 3.
                h.Tap(Buttons.DPadUp);
                Assert.Equal(3, h["playMode"]);
                // Holding Down for five frames must count as one step, from 3 back to 0, not five.
                h.Pad.Set(Buttons.DPadDown, true);
                h.Frames(5);
                h.Pad.Set(Buttons.DPadDown, false);
                h.Frames(1);
                Assert.Equal(0, h["playMode"]);
                h.Tap(Buttons.A);
                FadesInto(h, "ModeSelect", "Instructions");
            }
        }

        [Fact]
        public void AHeldOverFromTheTitleIsNotTaken()
        {
            using (Harness h = new Harness())
            {
                // A is held from before the title, so the mode screen must wait for a release and
                // a new press before it takes A.
                h.Pad.Set(Buttons.A, true);
                ToModeSelect(h);
                h.Frames(100);
                Assert.Equal("ModeSelect", h.State);
                h.Pad.Set(Buttons.A, false);
                h.Frames(1);
                h.Tap(Buttons.A);
                h.Until(() => h.State == "Instructions");
            }
        }

        [Fact]
        public void TrialStartsEasyOnlyAndAPaidGameStartsTheOthers()
        {
            using (Harness h = new Harness())
            {
                ToModeSelect(h);
                // Mode 1 can't start in trial mode, so A leaves the game on the mode screen even
                // after 100 frames.
                h.Tap(Buttons.DPadDown);
                h.Tap(Buttons.A);
                h.Frames(100);
                Assert.Equal("ModeSelect", h.State);
                // This is static and stays set after the test ends.
                Guide.IsTrialMode = false;
                h.Tap(Buttons.A);
                h.Until(() => h.State == "Instructions");
                Assert.Equal(1, h["playMode"]);
            }
        }

        [Fact]
        public void InstructionsPickTheSheetAndLayoutOfTheMode()
        {
            using (Harness h = new Harness())
            {
                ToInstructions(h, 0);
                h.Tap(Buttons.A);
                Assert.Equal(2, h["buttonMode"]);
                Assert.Equal(1, h["interfaceMode"]);
                // In easy mode the dots form a diamond: dot 3 at the top, dots 0 and 2 on one row
                // with dot 0 on the left and dot 2 on the right, and dot 1 at the bottom.
                Vector2[] easy = (Vector2[])h["dotPos"];
                Assert.True(easy[3].Y < easy[0].Y && easy[0].Y == easy[2].Y && easy[2].Y < easy[1].Y && easy[0].X < easy[3].X && easy[3].X < easy[2].X);
                FadesInto(h, "Instructions", "Game");
                // Back in the game returns to the mode screen at once, with mode 0 still selected,
                // so two Downs pick mode 2.
                h.Tap(Buttons.Back);
                Guide.IsTrialMode = false;
                h.Tap(Buttons.DPadDown);
                h.Tap(Buttons.DPadDown);
                h.Tap(Buttons.A);
                h.Until(() => h.State == "Instructions");
                h.Tap(Buttons.A);
                Assert.Equal(0, h["buttonMode"]);
                Assert.Equal(0, h["interfaceMode"]);
                Vector2[] hard = (Vector2[])h["dotPos"];
                // In mode 2 all four dots sit on one row, in index order from left to right.
                Assert.True(hard.All(p => p.Y == hard[0].Y) && hard[0].X < hard[1].X && hard[1].X < hard[2].X && hard[2].X < hard[3].X);
            }
        }

        /// <summary>The frames that each light of the sequence stays lit, and the dark frames before it.</summary>
        static List<int[]> WatchSequence(Harness h)
        {
            List<int[]> lights = new List<int[]>();
            // For each light, dark counts the dark frames before it and lit counts its lit frames.
            // A falling edge of canBeep counts as one beep.
            int dark = 0, lit = 0, beeps = 0;
            bool canBeep = true;
            do
            {
                h.Frames(1);
                if (canBeep && !(bool)h["canBeep"]) beeps++;
                canBeep = (bool)h["canBeep"];
                // When a light goes out, that frame is already dark, so the next light's dark
                // count starts at 1. A light still lit when the turn ends isn't recorded.
                if (Lit(h)) lit++;
                else if (lit > 0) { lights.Add(new[] { dark, lit }); dark = 1; lit = 0; }
                else dark++;
            }
            while (h.Turn == "CycleColors");
            // Every light shown must have come with exactly one beep.
            Assert.Equal(lights.Count, beeps);
            return lights;
        }

        [Fact]
        public void TheComputerShowsTheSequenceLitSixtyFramesInEasyWithABeep()
        {
            using (Harness h = new Harness())
            {
                ToInstructions(h, 0);
                h.Tap(Buttons.A);
                h.Until(() => h.Turn == "CycleColors");
                List<int[]> lights = WatchSequence(h);
                Assert.Single(Sequence(h));
                Assert.Equal(60, Assert.Single(lights)[1]);
                // The beep for colour c is kept at index c - 1.
                Assert.NotNull(((SoundEffectInstance[])h["sfxPlaying"])[Sequence(h)[0] - 1]);
            }
        }

        [Fact]
        public void OutsideEasyEachLightIs45FramesLitAfter15Dark()
        {
            using (Harness h = new Harness())
            {
                Guide.IsTrialMode = false;
                ToPlayerTurn(h, 2);
                Repeat(h);
                List<int[]> lights = WatchSequence(h);
                Assert.Equal(2, lights.Count);
                // Each dark phase is 15 frames counted down, between the frames that switch phase.
                Assert.All(lights, light => Assert.Equal(new[] { 17, 45 }, light));
            }
        }

        [Fact]
        public void ARightRepeatAddsAColour()
        {
            using (Harness h = new Harness())
            {
                ToPlayerTurn(h, 0);
                Repeat(h);
                h.Frames(1);
                // After one more frame the game has judged the repeat, added a second colour,
                // scored one round and started showing the sequence again.
                Assert.Equal(2, Sequence(h).Count);
                Assert.Equal(1, h["colorCount"]);
                Assert.Equal("CycleColors", h.Turn);
            }
        }

        [Fact]
        public void PressesAreJudgedOnReleaseAgainstTheSequenceSoFar()
        {
            using (Harness h = new Harness())
            {
                ToPlayerTurn(h, 0);
                Repeat(h);
                h.Until(() => h.Turn == "PlayerTurn");
                int first = Sequence(h)[0];
                // The press is recorded while the button is still held, but it is only judged once
                // the button is let go.
                h.Pad.Set(colourButtons[first - 1], true);
                h.Frames(10);
                Assert.Equal(new[] { first }, (List<int>)h["playerColorList"]);
                h.Pad.Set(colourButtons[first - 1], false);
                h.Frames(1);
                Assert.Equal("PlayerTurn", h.Turn);
                Assert.Equal(2, Sequence(h).Count);
                // The wrong second press ends the game within the tap's two frames.
                h.Tap(colourButtons[Sequence(h)[1] % 4]);
                Assert.Equal("End", h.State);
            }
        }

        [Fact]
        public void AWrongPressRumblesFor46FramesAndShowsTheScore()
        {
            using (Harness h = new Harness())
            {
                ToPlayerTurn(h, 0);
                Repeat(h);
                h.Until(() => h.Turn == "PlayerTurn");
                PressWrong(h);
                Assert.Equal("End", h.State);
                Assert.Equal(1, h["colorCount"]);
                int frames = 0;
                // This counts the frames after the tap on which the pad still rumbles; the
                // assertion adds one frame to that count.
                for (; (bool)h["vibrate"]; frames++) h.Frames(1);
                Assert.Equal(46, 1 + frames);
            }
        }

        [Fact]
        public void StartOnTheScoreScreenPlaysAgainFromNought()
        {
            using (Harness h = new Harness())
            {
                ToPlayerTurn(h, 0);
                PressWrong(h);
                h.Tap(Buttons.Start);
                // Start on the score screen goes straight to the game, with no fade, and the
                // sequence starts over with one colour.
                Assert.Equal("Game", h.State);
                h.Until(() => h.Turn == "PlayerTurn");
                Assert.Single(Sequence(h));
                PressWrong(h);
                Assert.Equal("End", h.State);
                // A miss on the first colour scores no rounds.
                Assert.Equal(0, h["colorCount"]);
            }
        }

        [Fact]
        public void ExtremeShufflesTheFourButtonPlaces()
        {
            using (Harness h = new Harness())
            {
                Guide.IsTrialMode = false;
                ToPlayerTurn(h, 3);
                Vector2[] before = ((Vector2[])h["dotPos"]).ToArray();
                for (int round = 0; round < 2; round++)
                {
                    Repeat(h);
                    // Sorting by X ignores the order, so shuffled dots pass as long as the same
                    // four places are still used.
                    Assert.Equal(before.OrderBy(p => p.X), ((Vector2[])h["dotPos"]).OrderBy(p => p.X));
                    h.Until(() => h.Turn == "PlayerTurn");
                }
            }
        }

        [Fact]
        public void BackExitsOnTheTitleAndOnModeSelect()
        {
            using (Harness h = new Harness())
            {
                // On the title, Back ends the game within the tap itself.
                h.Tap(Buttons.Back);
                Assert.True(h.Ended);
            }
            using (Harness h = new Harness())
            {
                ToModeSelect(h);
                h.Tap(Buttons.Back);
                // On the mode screen, the exit only happens one frame after the tap.
                h.Frames(1);
                Assert.True(h.Ended);
            }
        }

        [Fact]
        public void BackInInstructionsGameOrScoreReturnsToModeSelectWithAFreshGame()
        {
            using (Harness h = new Harness())
            {
                ToInstructions(h, 0);
                // Back from the instructions returns at once, with no fade.
                h.Tap(Buttons.Back);
                Assert.Equal("ModeSelect", h.State);
                h.Tap(Buttons.A);
                h.Until(() => h.State == "Instructions");
                h.Tap(Buttons.A);
                h.Until(() => h.Turn == "PlayerTurn");
                Repeat(h);
                h.Tap(Buttons.Back);
                Assert.Equal("ModeSelect", h.State);
                // Leaving a game resets it: back to its first turn, with no sequence, no score and
                // the mode screen fully faded in.
                Assert.Equal("BeginGame", h.Turn);
                Assert.Empty(Sequence(h));
                Assert.Equal(0, h["colorCount"]);
                Assert.Equal((byte)255, h["gameModesFade"]);
                h.Tap(Buttons.A);
                h.Until(() => h.State == "Instructions");
                h.Tap(Buttons.A);
                h.Until(() => h.Turn == "PlayerTurn");
                PressWrong(h);
                h.Tap(Buttons.Back);
                Assert.Equal("ModeSelect", h.State);
                // Leaving the score screen also stops the rumble that the wrong press started.
                Assert.False((bool)h["vibrate"]);
                Assert.False(h.Ended);
            }
        }
    }
}
