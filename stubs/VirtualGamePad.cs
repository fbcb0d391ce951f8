// Stand-in for a gamepad, a device this machine lacks: an SDL virtual game controller attached
// inside the game's process, which MonoGame reads as the first free pad. The keyboard drives its
// buttons (Enter Start, Escape Back, the arrow keys the D-pad, X, A, B and Y the face buttons of
// those letters), and a test presses them through Set. It has no rumble.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ButtonMemory
{
    public class VirtualGamePad : GameComponent
    {
        // SDL's button numbers, and the pad button and key that each stands for.
        static readonly int[] sdlButtons = { 0, 1, 2, 3, 4, 6, 11, 12, 13, 14 };
        static readonly Buttons[] buttons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.Start, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        static readonly Keys[] keys = { Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Escape, Keys.Enter, Keys.Up, Keys.Down, Keys.Left, Keys.Right };

        IntPtr joystick;
        KeyboardState lastKeyboard;

        public VirtualGamePad(Game game)
            : base(game)
        {
            // A game controller with 6 axes, 15 buttons and no hats; SDL must be up, as it is once the Game is made.
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        /// <summary>Holds the button down or lets it go; the game reads it from the next frame.</summary>
        public void Set(Buttons button, bool pressed)
        {
            SDL_JoystickSetVirtualButton(joystick, sdlButtons[Array.IndexOf(buttons, button)], (byte)(pressed ? 1 : 0));
        }

        public override void Update(GameTime gameTime)
        {
            // Only a key that changed moves its button, so a button that a test holds stays held.
            KeyboardState keyboard = Keyboard.GetState();
            for (int i = 0; i < keys.Length; i++)
            {
                if (keyboard.IsKeyDown(keys[i]) != lastKeyboard.IsKeyDown(keys[i])) { Set(buttons[i], keyboard.IsKeyDown(keys[i])); }
            }
            lastKeyboard = keyboard;
            base.Update(gameTime);
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport("libSDL2-2.0.so.0")]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    }
}
