/*
 * Runs a Simon-style memory game for one controller: the computer lights and beeps a growing
 * random sequence of four coloured buttons, and the player repeats it with X, A, B and Y. Update
 * drives a screen state machine from the title through mode select, instructions, play and a score
 * screen. Each menu screen leaves by counting its own alpha byte down to zero, while Draw keeps
 * layering every overlay at its current alpha. During play, handleGame drives a second state
 * machine: it adds a colour, plays the sequence back frame by frame, then reads presses, which
 * compareLists checks after each release. All timings are counted in Update calls, and the light
 * flags, lists and fade bytes are shared state that Draw reads on the next frame.
 */
using System; using System.Collections.Generic; using System.Linq; using Microsoft.Xna.Framework; using Microsoft.Xna.Framework.Audio; using Microsoft.Xna.Framework.Content; using Microsoft.Xna.Framework.GamerServices; using Microsoft.Xna.Framework.Graphics; using Microsoft.Xna.Framework.Input; using System.IO;

namespace ButtonMemory
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Frames a colour stays lit during playback; on Easy 15 more are added, giving 60.
        /// </summary>
        const int baseDisplaytime = 45;
        /// <summary>
        /// Frames of darkness before the first colour and between colours during playback.
        /// </summary>
        const int baseDowntime = 15;
        /// <summary>
        /// Start value of the rumble countdown in vibrateControler.
        /// </summary>
        const int vTime = 45;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Button sprite sheets indexed by buttonMode: Easy uses sheet 2, Normal sheet 1, Hard and
        /// Extreme sheet 0.
        /// </summary>
        Texture2D[] buttons = new Texture2D[3]; 
        /// <summary>
        /// Board backgrounds indexed by interfaceMode: 1 for Easy and Normal, 0 for Hard and
        /// Extreme.
        /// </summary>
        Texture2D[] gameFace = new Texture2D[2];


        SoundEffect backgroundMusic;
        SpriteFont spFont;
        AudioEngine audioEngine;
        WaveBank waveBank;     
        SoundBank soundBank;

        /// <summary>
        /// Source cells in the current sheet; Draw uses the odd cells for unlit buttons and the
        /// even cell below each for the lit one (blue 7/6, green 5/4, red 3/2, yellow 1/0).
        /// </summary>
        Rectangle[] dotArray = new Rectangle[8]; 
        /// <summary>
        /// Screen positions of the four buttons, indexed by colour value minus one: blue, green,
        /// red, yellow.
        /// </summary>
        Vector2[] dotPos = new Vector2[4];

        /// <summary>
        /// displayLight tells animateColorSequence whether the current countdown is a lit period or
        /// a dark gap.
        /// </summary>
        bool blueLight = false, greenLight = false, redLight = false, yellowLight = false, displayLight = true; 
        /// <summary>
        /// Frames left in the current lit or dark period of playback.
        /// </summary>
        int currentDisplayTime = baseDisplaytime; 
        
        /// <summary>
        /// The sequence to repeat, holding colour values 1 to 4; its Count is the number shown on
        /// the board.
        /// </summary>
        List<int> colorList = new System.Collections.Generic.List<int>(); 
        Random randomNumber = new System.Random();

        enum LightGameStates { BeginGame, PlayerTurn, AddColor, CycleColors };
        LightGameStates gameState = LightGameStates.BeginGame; 
        /// <summary>
        /// Index into colorList of the colour being played back; set back to 0 when playback ends.
        /// </summary>
        int currentColorDisplay = 0; 
        /// <summary>
        /// Colours entered by the player this round, checked as a prefix of colorList.
        /// </summary>
        List<int> playerColorList = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Edge latches: each is set when its input is acted on and cleared only after release, so
        /// a held button acts once.
        /// </summary>
        bool p1Pressed = false;
        bool p1PressedStart = false;
        bool p1PressedMenu = false;
        bool p1PressedBack = false;
 
        /// <summary>
        /// One lazily created instance per beep, indexed by colour value minus one and reused for
        /// every later beep of that colour.
        /// </summary>
        SoundEffectInstance[] sfxPlaying = new SoundEffectInstance[4];
        SoundEffect[] beeps = new SoundEffect[4];
        /// <summary>
        /// Lets only the first changeLights call of a lit period beep; turning all lights off
        /// re-arms it.
        /// </summary>
        bool canBeep = true;

        Texture2D titleScreen;
        /// <summary>
        /// Alpha of the title overlay: 255 is opaque, and it falls by 3 per frame once titleFade is
        /// set.
        /// </summary>
        byte fade = 255;
        bool titleFade = false;

        /// <summary>
        /// Set when a colour is queued so the first lit period of playback shows index 0 instead of
        /// advancing past it.
        /// </summary>
        bool firstStart = false;
        Texture2D[] instructs = new Texture2D[4];
        /// <summary>
        /// Alpha of the instructions overlay, counted down by fadeToGame once instructsFadeTime is
        /// set.
        /// </summary>
        byte instructsFade = 255;
        bool instructsFadeTime = false;

        Texture2D[] gameModesTex = new Texture2D[4];
        /// <summary>
        /// Alpha of the mode menu overlays, counted down by fadeToInstructions once
        /// gameModesFadeTime is set.
        /// </summary>
        byte gameModesFade = 255;
        bool gameModesFadeTime = false;
        Texture2D modesOfPlayTex;
        Vector2 modesOfPlayPos;

        enum FullGameState { Splash, TitleScreen, ModeSelect, Instructions, Game, End };
        FullGameState fullGameState = FullGameState.TitleScreen;

        /// <summary>
        /// Selected difficulty 0 to 3, wrapped in HandleMenuInput; it indexes the mode and
        /// instruction textures and picks the layout in Update.
        /// </summary>
        int playMode = 0;
        int buttonMode = 0;
        int interfaceMode = 0;
        /// <summary>
        /// Layout factor applied to texture positions and sizes; set to 0.8 in Initialize.
        /// </summary>
        float scale;

        /// <summary>
        /// Rectangle that full-screen layers are drawn into; button and text positions are offset
        /// from its X and Y.
        /// </summary>
        Rectangle safe;
        Texture2D endGame;

        /// <summary>
        /// Rounds completed in the current game, shown on the end screen.
        /// </summary>
        int colorCount = 0;
        int vCount = vTime;

        /// <summary>
        /// Pad that pressed Start on the title; later input, sign-in checks and rumble all use it.
        /// </summary>
        PlayerIndex controllingPlayer;

        bool vibrate = false;

        /// <summary>
        /// Gamertag of the signed-in player; the screens after the title do nothing until it is
        /// non-null.
        /// </summary>
        string playerName;

        bool trial;

        int pStateSet = 1;
        /// <summary>
        /// Controlling pad state, read once per frame after the title.
        /// </summary>
        GamePadState pState;
        

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // The Guide and SignedInGamers calls made in Update need this component.
            Components.Add(new GamerServicesComponent(this));
            Content.RootDirectory = "Content";
        }
        
 
        protected override void Initialize()
        {
            // Layout numbers assume a 1024 by 768 screen; for example, the mode image is centred
            // on 512, 384.
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            graphics.IsFullScreen = false;
            scale = 0.8f;
            graphics.ApplyChanges();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            safe = SafeZone.GetTitleSafeArea(GraphicsDevice, scale);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            audioEngine = new AudioEngine(@"Content\Audio\buttonsound.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");
            soundBank.PlayCue("background");
            
            buttons[0] = Content.Load<Texture2D>("Buttons");
            buttons[1] = Content.Load<Texture2D>("Buttons2");
            buttons[2] = Content.Load<Texture2D>("buttons3");

            gameFace[0] = Content.Load<Texture2D>("Interface");
            gameFace[1] = Content.Load<Texture2D>("Interface2");

            spFont = Content.Load<SpriteFont>("gameFont");
            // Sets up the Hard row layout. Sheet cells are 256 px wide with a one-pixel gap, so
            // cell i starts at 257 * i. Buttons sit 250 scaled pixels down. For i = 2 at scale
            // 0.8, x is 514 * 0.8 = 411.2 plus safe.X.
            for (int i = 0; i < 8; i++)
            {
                if (i == 0)
                {
                    dotArray[i] = new Rectangle(0, 0, 256, 256);
                    dotPos[i] = new Vector2(safe.X, safe.Y + 250 * scale);
                }
                else
                {
                    // Only the first four cells get a position, as dotPos holds four entries.
                    if (i < 4) { dotPos[i] = new Vector2((256 * i + i), safe.Y + 250 * scale); dotPos[i].X = dotPos[i].X * scale; dotPos[i].X = dotPos[i].X + safe.X; }
                    dotArray[i] = new Rectangle(256 * i + i, 0, 256, 256);
                }

            }
            beeps[0] = Content.Load<SoundEffect>("beep1");
            beeps[1] = Content.Load<SoundEffect>("beep2");
            beeps[2] = Content.Load<SoundEffect>("beep3");
            beeps[3] = Content.Load<SoundEffect>("beep4");

            titleScreen = Content.Load<Texture2D>("TitleScreen");

            instructs[0] = Content.Load<Texture2D>("EasyInstruct");
            instructs[1] = Content.Load<Texture2D>("NormalInstruct");
            instructs[2] = Content.Load<Texture2D>("InstructionsHard");
            instructs[3] = Content.Load<Texture2D>("InstructionsExtreem");
            
            gameModesTex[0] = Content.Load<Texture2D>("EasyMode");
            gameModesTex[1] = Content.Load<Texture2D>("NormalMode");
            gameModesTex[2] = Content.Load<Texture2D>("HardMode");
            gameModesTex[3] = Content.Load<Texture2D>("ExtreemMode");
            modesOfPlayTex = Content.Load<Texture2D>("ModesOfPlay");
            // Centres the mode image on the unscaled screen, then scales; Draw adds safe's offset.
            modesOfPlayPos = new Vector2(scale*(512 - gameModesTex[0].Width / 2), scale*(384 - gameModesTex[0].Height / 2));
  
            endGame = Content.Load<Texture2D>("EndScreen");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            trial = Guide.IsTrialMode;
            // Runs before this frame's pad read, so on the later screens it acts on the previous
            // frame's pState.
            HandleBackButton();
            if (fullGameState == FullGameState.TitleScreen)
            {
                // The first of the four pads found pressing Start becomes the controlling player.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    GamePadState testState = GamePad.GetState(i);
                    if (testState.Buttons.Start == ButtonState.Pressed)
                    {
                        controllingPlayer = i;
                        titleFade = true;
                        p1PressedStart = true;
                        break;
                    }
                }
                // Once started, the fade continues even if Start is let go.
                fadeToModes();
            }
           
            if(fullGameState != FullGameState.TitleScreen)
            {
                checkProfile();
                updatePState();
            }
            if (fullGameState == FullGameState.ModeSelect && playerName != null)
            {

                // In trial mode, A only confirms playMode 0; other selections ignore it.
                if (pState.Buttons.A == ButtonState.Pressed && !p1PressedStart)
                {
                    if (!trial)
                    {
                        gameModesFadeTime = true;
                        p1PressedStart = true;
                    }
                    else if (playMode == 0)
                    {
                        gameModesFadeTime = true;
                        p1PressedStart = true;
                    }
                   
                }
                // Because the latch clears only on release, the A that confirmed the mode must be
                // let go before it can confirm the instructions screen.
                if (pState.Buttons.A == ButtonState.Released && p1PressedStart)
                {
                    p1PressedStart = false;
                }
                HandleMenuInput();
                fadeToInstructions();
            }
            // These checks are not chained, so when a fade switches the state, the next screen's
            // block runs in the same frame.
            if (fullGameState == FullGameState.Instructions && playerName != null)
            {
                // No latch is set here, so while A is held this block repeats each frame, writing
                // the same modes and layout each time.
                if (pState.Buttons.A == ButtonState.Pressed && !p1PressedStart)
                {
                    instructsFadeTime = true;
                    // Easy gets sheet 2 and Normal sheet 1, both with interface 1 and the diamond
                    // from setEasy; Hard and Extreme get sheet 0, interface 0 and the row from
                    // setHard.
                    if (playMode <= 1)
                    {
                        if (playMode == 0) { buttonMode = 2; } //Easy
                        if (playMode == 1) { buttonMode = 1; } //Normal
                    }
                    else { buttonMode = 0; }
                    if (playMode > 1) { interfaceMode = 0; setHard(); }
                    else { interfaceMode = 1; setEasy(); }
                }
                if (pState.Buttons.A == ButtonState.Released && p1PressedStart)
                {
                    p1PressedStart = false;
                }
                fadeToGame();
            }
            if (fullGameState == FullGameState.Game && playerName != null)
            {
                handleGame();
                // Also called on the end screen, so a failure rumble runs to its end after play
                // stops.
                vibrateControler();
            }
            else if (fullGameState == FullGameState.End && playerName != null)
            {
                if (pState.Buttons.Start == ButtonState.Pressed && !p1PressedStart)
                {
                    // Restarting from the score screen resets the counter and begins a new game,
                    // whose first colour is not counted, as in a first game.
                    colorCount = 0;
                    gameState = LightGameStates.BeginGame;
                    fullGameState = FullGameState.Game;
                }
                if (pState.Buttons.Start == ButtonState.Released && p1PressedStart)
                {
                    p1PressedStart = false;
                }
                vibrateControler();
            }

            base.Update(gameTime);
        }
        private void updatePState()
        {
            pState = GamePad.GetState(controllingPlayer);
        }
        /// <summary>
        /// Motors stay on while vibrate is set. Counting vCount from 45 down to 0 spans 46 calls;
        /// the call after that switches them off.
        /// </summary>
        private void vibrateControler()
        {
            if (vibrate)
            {
                GamePad.SetVibration(controllingPlayer, 1.0f, 1.0f);
                if (vCount == 0)
                {
                    vibrate = false;
                    vCount = vTime;
                }
                else { vCount--; }
            }
            else { GamePad.SetVibration(controllingPlayer, 0.0f, 0.0f); }
        }
        /// <summary>
        /// With no gamer signed in on the controlling pad, opens a one-pane sign-in unless the
        /// guide is already showing; playerName then keeps its old value.
        /// </summary>
        private void checkProfile()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[controllingPlayer];
            if (gamer != null)
            {
                playerName = gamer.Gamertag;
            }
            else
            {
                if (!Guide.IsVisible)
                    Guide.ShowSignIn(1, false);

            }
        }
        private void checkMarketplace()
        {
     
        }

        /// <summary>
        /// Each fade lowers a byte by 3 per frame. 255 is a multiple of 3, so the byte lands
        /// exactly on 0 after 85 frames, which is when the test passes.
        /// </summary>
        private void fadeToModes()
        {
            if (titleFade) { fade -= 3; }
            if (fade <= 0) { fullGameState = FullGameState.ModeSelect; }
        }
        private void fadeToInstructions()
        {
            if (gameModesFadeTime) { gameModesFade -= 3; }
            if (gameModesFade <= 0) { fullGameState = FullGameState.Instructions; }
        }
        private void fadeToGame()
        {
            if (instructsFadeTime) { instructsFade -= 3; }
            if (instructsFade <= 0) { fullGameState = FullGameState.Game; }
        }
        /// <summary>
        /// Deferred mode draws in call order, so the board goes first and the instructions, mode
        /// menu and title are layered on top. Each overlay uses its fade byte as alpha, so a faded
        /// layer is still drawn but cannot be seen.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkBlue);

            // NonPremultiplied makes the alpha in each Color act as plain transparency for the
            // fades.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            if (fullGameState == FullGameState.End)
            {
                spriteBatch.Draw(endGame, safe, null, Color.White); 
                // Two-digit counts are moved 10 scaled pixels left.
                if (colorCount <= 9) { spriteBatch.DrawString(spFont, colorCount.ToString(), new Vector2(safe.X + 518 * scale, safe.Y + 414 * scale), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.DrawString(spFont, colorCount.ToString(), new Vector2(safe.X + 508 * scale, safe.Y + 414 * scale), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
            }
            else
            {
                spriteBatch.Draw(gameFace[interfaceMode], safe, null, Color.White);
                // Each button takes its lit or unlit cell from its light flag and its place from
                // dotPos, so shuffling dotPos moves buttons without changing their colours.
                if (!blueLight) { spriteBatch.Draw(buttons[buttonMode], dotPos[0], dotArray[7], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.Draw(buttons[buttonMode], dotPos[0], dotArray[6], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                if (!greenLight) { spriteBatch.Draw(buttons[buttonMode], dotPos[1], dotArray[5], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.Draw(buttons[buttonMode], dotPos[1], dotArray[4], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                if (!redLight) { spriteBatch.Draw(buttons[buttonMode], dotPos[2], dotArray[3], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.Draw(buttons[buttonMode], dotPos[2], dotArray[2], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                if (!yellowLight) { spriteBatch.Draw(buttons[buttonMode], dotPos[3], dotArray[1], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.Draw(buttons[buttonMode], dotPos[3], dotArray[0], Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }

                // Every state other than PlayerTurn shows the computer's label.
                if (gameState == LightGameStates.PlayerTurn) { spriteBatch.DrawString(spFont, "Players Turn!", new Vector2(safe.X + 645 * scale, safe.Y + 183 * scale), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }
                else { spriteBatch.DrawString(spFont, "Computers Turn!", new Vector2(safe.X + 585 * scale, safe.Y + 183 * scale), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0); }

                spriteBatch.DrawString(spFont, colorList.Count.ToString(), new Vector2(safe.X + 345 * scale, safe.Y + 183 * scale), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                spriteBatch.Draw(instructs[playMode], safe, null, new Color(Color.White, instructsFade));
             
                spriteBatch.Draw(modesOfPlayTex, safe, null, new Color(Color.White, gameModesFade));
                // All four mode images are drawn at the size of the first one.
                spriteBatch.Draw(gameModesTex[playMode], new Rectangle((int)modesOfPlayPos.X + safe.X, (int)modesOfPlayPos.Y + safe.Y, (int)(gameModesTex[0].Width * scale), (int)(gameModesTex[0].Height * scale)), null, new Color(Color.White, gameModesFade));
           
                spriteBatch.Draw(titleScreen, safe, null, new Color(Color.White, fade));
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
        /// <summary>
        /// BeginGame and AddColor each queue a colour and start a dark gap. Because the checks run
        /// in sequence, playback starts in the same frame. PlayerTurn reads input until
        /// compareLists changes the state.
        /// </summary>
        private void handleGame()
        {
            if (gameState == LightGameStates.BeginGame)
            {
                colorList = new System.Collections.Generic.List<int>();
                colorList.Add(getRandomColor());
                displayLight = false;
                firstStart = true;
                currentDisplayTime = baseDowntime;
                gameState = LightGameStates.CycleColors;
            }
            if (gameState == LightGameStates.CycleColors) { animateColorSequence(); }
            if (gameState == LightGameStates.AddColor) 
            {
                // Reaching AddColor means the whole sequence was matched, so one round is counted.
                colorCount++;
                colorList.Add(getRandomColor()); displayLight = false; firstStart = true; 
                currentDisplayTime = baseDowntime; 
                // Extreme reshuffles the button positions before each playback.
                if (playMode == 3) { setExtreme(); }
                gameState = LightGameStates.CycleColors; 
            }
            if (gameState == LightGameStates.PlayerTurn) { HandleInput(); }
        }
        private int getRandomColor()
        {
            // The upper bound is exclusive, so this returns 1 to 4, the values changeLights
            // lights.
            return randomNumber.Next(1, 5);
        }
        /// <summary>
        /// Alternates dark gaps and lit periods. For a one-colour list, it waits 15 dark frames,
        /// lights the colour for 45 (60 on Easy), waits 15 dark frames, then advances the index to
        /// 1. That equals Count, so the player's turn starts.
        /// </summary>
        private void animateColorSequence()
		{
			if (currentDisplayTime == 0) {
				if (displayLight) {
					currentDisplayTime = baseDowntime;
					changeLights (0); 
					displayLight = false;
				} else {
                    if (playMode != 0) { currentDisplayTime = baseDisplaytime; }
                    else { currentDisplayTime = baseDisplaytime + 15; }
					// Without firstStart, the first lit period would step past index 0.
					if (!firstStart) {
						currentColorDisplay++;
					}
					firstStart = false;
					displayLight = true;
				}
				// Tested at each period boundary, so the last colour's trailing dark gap runs
				// before the player's turn begins.
				if (currentColorDisplay == colorList.Count()) {
					currentColorDisplay = 0; 
					changeLights (0);
					playerColorList = new List<int>(); 
					gameState = LightGameStates.PlayerTurn;
				}
			} else {
				if (displayLight) {
					// Called on every lit frame, but canBeep lets only the first one beep.
					changeLights(colorList[currentColorDisplay]);
				}
				currentDisplayTime--;
			}
		}

        /// <summary>
        /// 0 turns all lights off and re-arms the beep. Values 1 to 4 light exactly one button
        /// (blue, green, red, yellow) and try to beep. Any other value changes nothing.
        /// </summary>
        private void changeLights(int colorLight)
        {
            if (colorLight == 0) { canBeep = true; blueLight =false;  greenLight =false;  redLight =false;  yellowLight = false; }
            if (colorLight == 1) { makeBeep(colorLight); blueLight = true; greenLight = false; redLight = false; yellowLight = false; }
            if (colorLight == 2) { makeBeep(colorLight); blueLight = false; greenLight = true; redLight = false; yellowLight = false; }
            if (colorLight == 3) { makeBeep(colorLight); blueLight = false; greenLight = false; redLight = true; yellowLight = false; }
            if (colorLight == 4) { makeBeep(colorLight); blueLight = false; greenLight = false; redLight = false; yellowLight = true; }

        }

        /// <summary>
        /// Down (stick below -0.2 or D-pad) raises playMode and up lowers it, wrapping between 3
        /// and 0. The latch clears only with the stick back between the thresholds and both D-pad
        /// directions up.
        /// </summary>
        private void HandleMenuInput()
        {
            if (pState.ThumbSticks.Left.Y < -0.2f || pState.DPad.Down == ButtonState.Pressed)
            {
                if (!p1PressedMenu)
                {
                    playMode++;
                    if (playMode > 3) { playMode = 0; }
                    p1PressedMenu = true;
                }
            }
            if (pState.ThumbSticks.Left.Y > 0.2f || pState.DPad.Up == ButtonState.Pressed)
            {
                if (!p1PressedMenu)
                {
                    playMode--;
                    if (playMode < 0) { playMode = 3; }
                    p1PressedMenu = true;
                }
            }
            if ((pState.ThumbSticks.Left.Y > -0.2f) && (pState.ThumbSticks.Left.Y < 0.2f) && (pState.DPad.Up == ButtonState.Released) && (pState.DPad.Down == ButtonState.Released) && p1PressedMenu)
            {
                p1PressedMenu = false;
            }
        }

        /// <summary>
        /// X, A, B and Y map to blue, green, red and yellow. When several go down in one frame,
        /// only the first in that order is recorded. The entry is checked, and its light turned
        /// off, only once all four are released.
        /// </summary>
        private void HandleInput()
        {
            if (pState.Buttons.X == ButtonState.Pressed && !p1Pressed)
            {
                playerColorList.Add(1);
                changeLights(1);
                p1Pressed = true;
            }
            if (pState.Buttons.A == ButtonState.Pressed && !p1Pressed)
            {
                playerColorList.Add(2);
                changeLights(2);
                p1Pressed = true;
            }
            if (pState.Buttons.B == ButtonState.Pressed && !p1Pressed)
            {
                playerColorList.Add(3);
                changeLights(3);
                p1Pressed = true;
            }
            if (pState.Buttons.Y == ButtonState.Pressed && !p1Pressed)
            {
                playerColorList.Add(4);
                changeLights(4);
                p1Pressed = true;
            }
            if (pState.Buttons.X == ButtonState.Released && pState.Buttons.A == ButtonState.Released && pState.Buttons.B == ButtonState.Released && pState.Buttons.Y == ButtonState.Released && p1Pressed)
            {
                p1Pressed = false;
                changeLights(0);
                compareLists();
            }
        }

        /// <summary>
        /// A mismatch rumbles, empties both lists and ends the game. The emptied lists are equal in
        /// length, so AddColor is still set, until a restart or ResetGame sets BeginGame. A
        /// full-length match queues the next colour; a shorter correct prefix waits for more
        /// presses.
        /// </summary>
        private void compareLists()
        {
            for (int i = 0; i < playerColorList.Count; i++)
            {
                if (playerColorList[i] != colorList[i])
                {
                    vibrate = true;
                    // Clearing drops playerColorList to zero, so the loop stops after the first
                    // mismatch.
                    colorList.Clear();
                    playerColorList.Clear();
                    colorList = new List<int>(); playerColorList = new List<int>();
                    fullGameState = FullGameState.End;
                }
            }
            if (playerColorList.Count() == colorList.Count()) { gameState = LightGameStates.AddColor; }
        }
        /// <summary>
        /// The first beep of a colour creates and plays an instance; later beeps call Resume on
        /// that same instance.
        /// </summary>
        private void makeBeep(int beep)
        {
            if (canBeep)
            {
                if (sfxPlaying[beep - 1] == null) { sfxPlaying[beep - 1] = beeps[beep - 1].CreateInstance(); sfxPlaying[beep - 1].Play(); }
                else { sfxPlaying[beep - 1].Resume(); }
                canBeep = false;
            }

        }

        /// <summary>
        /// Used for Easy and Normal: 128 px cells packed without a gap, and buttons in a diamond
        /// like the pad face, with yellow (Y) top, blue (X) left, red (B) right and green (A)
        /// bottom.
        /// </summary>
        private void setEasy()
        {
            for (int i = 0; i < 8; i++)
            {
                if (i == 0)
                {
                    dotArray[i] = new Rectangle(0, 0, 128, 128);
                    
                }
                else
                {
                    // The Easy sheet uses 128 px cells at 128 * i.
                    dotArray[i] = new Rectangle(128 * i, 0, 128, 128);
                }
            }

            int easyOffSet = 256;
            // Horizontal offsets and the 256 base are scaled, but the 128 and 256 vertical steps
            // are not. At scale 0.8 the top is at safe.Y + 204.8, the sides at safe.Y + 332.8 and
            // the bottom at safe.Y + 460.8.
            dotPos[3] = new Vector2(safe.X + (safe.Width/2)*scale, safe.Y + easyOffSet*scale);
            dotPos[0] = new Vector2(safe.X + ((safe.Width/2)-128)*scale, safe.Y + 128 + easyOffSet * scale);
            dotPos[2] = new Vector2(safe.X + ((safe.Width / 2) + 128) * scale, safe.Y + 128 + easyOffSet * scale);
            dotPos[1] = new Vector2(safe.X + (safe.Width / 2) * scale, safe.Y + 256 + easyOffSet * scale);
        }

        /// <summary>
        /// Restores the 256 px cells and the row layout. Here positions step by 256 * i rather than
        /// 257 * i, so the third button sits at 409.6 plus safe.X at scale 0.8.
        /// </summary>
        private void setHard()
        {
            for (int i = 0; i < 8; i++)
            {
                if (i == 0)
                {
                    dotArray[i] = new Rectangle(0, 0, 256, 256);
                    dotPos[i] = new Vector2(safe.X, safe.Y + 250 * scale);
                }
                else
                {
                    if (i < 4) { dotPos[i] = new Vector2(256 * i, safe.Y + 250 * scale); dotPos[i].X = dotPos[i].X * scale; dotPos[i].X = dotPos[i].X + safe.X; }
                    dotArray[i] = new Rectangle(256 * i + i, 0, 256, 256);
                }

            }
        }

        /// <summary>
        /// Shuffles the four positions, filling pOrder from the last slot down with randomly drawn
        /// positions not yet taken. A taken position is marked with Vector2.Zero, so this relies on
        /// no button position being zero.
        /// </summary>
        private void setExtreme()
        {
            int randomLimit = 4;
            int loop = 3;
            int randomIndex = 0;
            Vector2[] newPos = new Vector2[4]; Vector2[] pOrder= new Vector2[4]; 
            newPos[0] = dotPos[0]; newPos[1] = dotPos[1]; newPos[2] = dotPos[2]; newPos[3] = dotPos[3];
            pOrder[0] = Vector2.Zero; pOrder[1] = Vector2.Zero; pOrder[2] = Vector2.Zero;   pOrder[3] = Vector2.Zero;
            while (loop != -1)
            {
                // Draws repeat until a free position comes up, so the last slots may take several
                // tries.
                randomIndex = randomNumber.Next(0, randomLimit);
                if (pOrder[loop] == Vector2.Zero && newPos[randomIndex] != Vector2.Zero)
                {
                    pOrder[loop] = newPos[randomIndex];
                    newPos[randomIndex] = Vector2.Zero;
                    loop--;
                }
            }
            dotPos[0] = pOrder[0]; dotPos[1] = pOrder[1]; dotPos[2] = pOrder[2]; dotPos[3] = pOrder[3];
        }
        /// <summary>
        /// On the title, Back on any of the four pads exits. Later, the controlling pad's Back
        /// exits from mode select and otherwise calls ResetGame. The latch stops the press that
        /// reset to mode select from also exiting there.
        /// </summary>
        private void HandleBackButton()
        {
            if (fullGameState == FullGameState.TitleScreen)
            {
                GamePadState gpState1 = GamePad.GetState(PlayerIndex.One);
                if (gpState1.Buttons.Back == ButtonState.Pressed) { Exit(); }
                GamePadState gpState2 = GamePad.GetState(PlayerIndex.Two);
                if (gpState2.Buttons.Back == ButtonState.Pressed) { Exit(); }
                GamePadState gpState3 = GamePad.GetState(PlayerIndex.Three);
                if (gpState3.Buttons.Back == ButtonState.Pressed) { Exit(); }
                GamePadState gpState4 = GamePad.GetState(PlayerIndex.Four);
                if (gpState4.Buttons.Back == ButtonState.Pressed) { Exit(); }
            }
            if (fullGameState == FullGameState.ModeSelect)
            {
                if (pState.Buttons.Back == ButtonState.Pressed && !p1PressedBack) { Exit(); p1PressedBack = true; }
            }
            else
            {
                if (pState.Buttons.Back == ButtonState.Pressed && !p1PressedBack) { ResetGame(); p1PressedBack = true; }
            }
            if (pState.Buttons.Back == ButtonState.Released && p1PressedBack) { p1PressedBack = false; }
        }

        /// <summary>
        /// Returns to mode select with the fades and play state restored, so the mode and
        /// instructions screens appear again. The title fade is left at 0, so the title overlay
        /// stays hidden.
        /// </summary>
        private void ResetGame()
        {
            gameModesFadeTime = false;
            gameModesFade = 255;
            instructsFadeTime = false; 
            instructsFade = 255;
            firstStart = false;
            colorList = new System.Collections.Generic.List<int>();
            playerColorList = new System.Collections.Generic.List<int>();
            currentColorDisplay = 0;
            blueLight = false; yellowLight = false; redLight = false; greenLight = false;
            canBeep = true;
            // A failure rumble still running is stopped here, as no menu turns the motors off.
            vibrate = false; vCount = vTime; GamePad.SetVibration(controllingPlayer, 0.0f, 0.0f);
            colorCount = 0;
            gameState = LightGameStates.BeginGame; fullGameState = FullGameState.ModeSelect;
        }
    }
}
