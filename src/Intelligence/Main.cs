/*
 * Runs the whole game as one state machine. Update and Draw both branch on the static
 * currentState, which moves between the start screen, title, name entry, exploring a level, the
 * menu, shops, fades, the logo movie, credits, story boards and the end screens. LoadContent
 * builds the shared objects and is also called again as a full reset after failures and endings.
 * Level changes go through LoadNextLevel, which disposes the old Level and reloads player sprites
 * from the new level's content. LoadTransition, LoadMovie, LoadCredits and LoadStoryBoard record
 * oldState before they switch, and the matching Update or Draw branch later returns to oldState or
 * to a fixed state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using AdventureRpg;
using BloomPostprocess;
using SpaceAdventure;
using StarCross;
using StarCrossII;
using TEA;
using Achievement = StarCrossII.Achievement;

namespace Intelligence
{
   /// <summary>
   /// Several fields below are public static, so there is one copy for the whole program rather
   /// than one per Main instance.
   /// </summary>
   public class Main : Game
   {
       #region Declarations

       //Constants
       private const int TargetFrameRate    = 60;
       /// <summary>
       /// These two sizes also set the main render target and the transition snapshot, so all three
       /// change together.
       /// </summary>
       private const int BackBufferWidth    = 800;
       private const int BackBufferHeight   = 600;
       /// <summary>
       /// This is read only by the Game Over screen; the other screens test Buttons.A directly.
       /// </summary>
       private const Buttons ContinueButton = Buttons.A;

       //Graphics
       private GraphicsDeviceManager graphics;
       private SpriteBatch           batch;
       private SpaceAdventure.Font   font;
       /// <summary>
       /// The Title is created here and replaced when the exit menu returns to the start screen.
       /// LoadContent resets its state and cursor but keeps the same object.
       /// </summary>
       private Title                 title     = new Title();
       private Cursor                cursor;
       private SpaceAdventure.System system;
       private Menu                  menu;
       private NameSelector          nameSelector;
       private Credits               credits;
       private Window                window    = new Window();
       private Shop                  shop;
       /// <summary>
       /// LoadTransition builds both fades. Update runs transition until it reports done and then
       /// runs afterTransition, and Draw switches back to oldState once afterTransition is done.
       /// </summary>
       private Transition            transition;
       private Transition            afterTransition;
       /// <summary>
       /// LoadMovie creates this player. It is disposed when the movie ends, or right after a reset
       /// whose logo movie is skipped.
       /// </summary>
       private VideoPlayer           vPlayer;
       private Video                 video;
       private StoryBoard            storyBoard;
       private Player                player;
       /// <summary>
       /// The constructor fills this list from the achievement data file, and LoadContent then
       /// attaches textures. LoadContent never rebuilds the list, so its entries survive resets.
       /// </summary>
       public List<Achievement>      achievements;
       public AchievementHandler     achievementHandler = new AchievementHandler();

       //Misc
       public LevelHandler    levelHandler = new LevelHandler();
       private Camera         camera       = new Camera();
       private Sound          sound        = new Sound();
       private int            levelIndex   = 3;
       private StorageDeviceManager deviceManager;
       private StorageContainer     container;
       /// <summary>
       /// This is kept apart from Content so that each LoadTransition can unload and replace the
       /// fade textures without touching shared assets.
       /// </summary>
       private ContentManager transitionContent;
       public Texture2D gameOver;
       public Texture2D gameWon;
       private Texture2D winOverlay;
       private Texture2D loseOverlay;
       private Texture2D diedOverlay;
       public Texture2D bitTex;
       public Texture2D billTex;
       /// <summary>
       /// Update and Draw test each state in a separate if, in a fixed order. A state set by an
       /// earlier branch can therefore run a later branch in the same frame: leaving Start enters
       /// Title, and title.Update runs at once.
       /// </summary>
       public enum CurrentState
       {
         Start,
         Title,
         Explore,
         Menu,
         Shop,
         Credits,
         Movie,
         Transition,
         GameOver,
         GameFinished,
         NameSelection,
         StoryBoard
       }
       /// <summary>
       /// Static fields are set up before any instance, so this starts as Start. It holds the state
       /// that transitions, credits and story boards return to.
       /// </summary>
       public CurrentState oldState     = currentState;
       /// <summary>
       /// This is static, so every object that reads Main.currentState sees the same value.
       /// </summary>
       public static CurrentState currentState = CurrentState.Start;
       private Level          level;
       private bool           wasContinuePressed;
       public static string   storagePath;
       /// <summary>
       /// Update counts this down by the frame time in milliseconds and clamps it at zero.
       /// </summary>
       public int pauseTimer;
       /// <summary>
       /// This is a lockout after each F1 toggle. It is set to 300 ms so that holding the key does
       /// not flip fullscreen on every frame.
       /// </summary>
       public int fullscreenTimer;
       /// <summary>
       /// Update clears this and sets it again from Guide.IsTrialMode each frame, so a purchase
       /// made during play takes effect on the next frame.
       /// </summary>
       public static bool trialMode;
       public bool movieStopped;
       /// <summary>
       /// The constructor's last assignment leaves a 24-pixel inset on the 800x600 buffer. The
       /// movie is drawn into it, and the menu receives it by reference.
       /// </summary>
       public static Rectangle screenSize;
    
       /// <summary>
       /// LoadContent recreates this on every call and disposes the previous one first.
       /// </summary>
       public RenderTarget2D  target;
       /// <summary>
       /// This is left at its default, PlayerIndex.One, until a Start press on the start screen
       /// picks a pad. After that, every gamepad read outside the Start state uses it.
       /// </summary>
       public PlayerIndex     pIndex;
       
       #endregion Declarations

       #region Constructor / Initialization

       /// <summary>
       /// This is a shared input delay in milliseconds. Story boards, the Game Over and victory
       /// screens, and opening the menu all wait for it to reach zero.
       /// </summary>
       public static int       menuDelay;
       static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30);

       /// <summary>
       /// Draw calls BeginDraw first, so each frame is drawn into the bloom component's scene
       /// target. LoadTransition reads that target to capture the screen.
       /// </summary>
       private BloomComponent bloom;

       // The current settings selection.
       private int bloomSettingsIndex;

       /// <summary>
       /// Components are added in this order: gamer services, the storage device manager, then
       /// bloom. Achievements are read from disk at the end, before LoadContent runs.
       /// </summary>
       public Main()
       {
           graphics = new GraphicsDeviceManager( this );
           graphics.PreferredBackBufferWidth  = BackBufferWidth;
           graphics.PreferredBackBufferHeight = BackBufferHeight;
           Content.RootDirectory = "Content";
           // 166666 ticks of 100 ns come to about 16.67 ms, which is one frame at 60 frames per
           // second.
           TargetElapsedTime     = TimeSpan.FromTicks(166666);
           
           storagePath = "AfterDusk";
           screenSize = new Rectangle(0, 0, BackBufferWidth, BackBufferHeight);
           
           Components.Add(new GamerServicesComponent(this));
           deviceManager = new StorageDeviceManager(this);
           Components.Add(deviceManager);
           deviceManager.DeviceSelectorCanceled += DeviceSelectorCanceled;
           deviceManager.DeviceDisconnected     += DeviceDisconnected;
           // This replaces the full-screen rectangle set above. It is a 24-pixel inset on every
           // side, 800 - 2 * 24 = 752 wide and 600 - 2 * 24 = 552 tall.
           screenSize = new Rectangle(24, 24, 752, 552);
           
           bloom = new BloomComponent(this);
           Components.Add(bloom);

           // This is an empty manager at first. LoadTransition unloads, disposes and recreates it
           // each time.
           transitionContent = new ContentManager(Services, Content.RootDirectory);
           
           achievements = new List<Achievement>();
           // The list must be filled here, because LoadContent calls LoadAchievementGraphics,
           // which loops over it.
           LoadAchievements();
       }
       
       /// <summary>
       /// When the storage device is lost, this backs out of the screens that use it. The title's
       /// load page returns to the main page, the save menu returns to exploring, and the ending
       /// save resets the game through LoadContent. On the start screen nothing changes. After the
       /// Save case sets the menu to Hub, the EndingSave test that follows cannot also match.
       /// </summary>
       private void DeviceDisconnected(object sender, StorageDeviceEventArgs e)
       {
         e.EventResponse = StorageDeviceSelectorEventResponse.Force;
         if (currentState != CurrentState.Start)
         {
           if (currentState == CurrentState.Title && title.titlestate == Title.TitleState.Load)
           {
             title.titlestate = Title.TitleState.Main;
           }
           if (currentState == CurrentState.Menu)
           {
             if (menu.current_state == Menu.MenuState.Save)
             {
               menu.current_state = Menu.MenuState.Hub;
               currentState = CurrentState.Explore;
             }
             if (menu.current_state == Menu.MenuState.EndingSave)
             {
               currentState = CurrentState.Start;
               title.titlestate = Title.TitleState.Main;
               menu.current_state = Menu.MenuState.Hub;
               LoadContent();
             }
           }
         }
       }
       
       /// <summary>
       /// A cancelled device choice gets exactly the same handling as a disconnect, so edits to one
       /// handler should be made to the other as well.
       /// </summary>
       private void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
       {
         e.EventResponse = StorageDeviceSelectorEventResponse.Force;
         if (currentState != CurrentState.Start)
         {
           if (currentState == CurrentState.Title && title.titlestate == Title.TitleState.Load)
           {
             title.titlestate = Title.TitleState.Main;
           }
           if (currentState == CurrentState.Menu)
           {
             if (menu.current_state == Menu.MenuState.Save)
             {
               menu.current_state = Menu.MenuState.Hub;
               currentState = CurrentState.Explore;
             }
             if (menu.current_state == Menu.MenuState.EndingSave)
             {
               currentState = CurrentState.Start;
               title.titlestate = Title.TitleState.Main;
               menu.current_state = Menu.MenuState.Hub;
               LoadContent();
             }
           }
         }
       }
       #endregion Constructor / Initialization

       #region Shared Content
       
       /// <summary>
       /// The framework calls this at startup, and the game also calls it as a full reset. It
       /// creates new System, Menu and Player objects, so money, bolts, variables and the weapon
       /// list all start over. On a reset, the existing level makes LoadNextLevel begin a fade, but
       /// LoadMovie then sets the state to Movie. Update turns Movie into Start when playback ends,
       /// unless the caller sets the state itself afterwards.
       /// </summary>
       protected override void LoadContent()
       {
         system      = new SpaceAdventure.System();
         menu        = new Menu("Sprites/Menu");
         // A reset replaces the render target and sprite batch, so the old ones are released.
         if (target != null)
         {
           target.Dispose();
           batch.Dispose();
         }
         // Like the transition snapshot, this is sized to the back buffer.
         target      = new RenderTarget2D(graphics.GraphicsDevice, BackBufferWidth, BackBufferHeight);
         gameOver    = Content.Load<Texture2D>("Backgrounds/GameOver");
         gameWon     = Content.Load<Texture2D>("Backgrounds/Victory");
         player      = new Player();
         // A new player owns a single Beam weapon. LoadPlayerContent, called from LoadNextLevel
         // below, loads its bullet, explosion and icon textures.
         player.weapons = new List<Weapon>(); 
         player.weapons.Add(new Weapon("Beam"));
    
         batch = new SpriteBatch(GraphicsDevice);
         font  = new SpaceAdventure.Font(new Color(200, 150, 35));
         font.small = Content.Load<SpriteFont>("Fonts/small");
         font.medium = Content.Load<SpriteFont>("Fonts/medium");
         font.large = Content.Load<SpriteFont>("Fonts/large");
         font.xLarge = Content.Load<SpriteFont>("Fonts/xLarge");
         winOverlay = Content.Load<Texture2D>("Overlays/you_win");
         loseOverlay = Content.Load<Texture2D>("Overlays/you_lose");
         diedOverlay = Content.Load<Texture2D>("Overlays/you_died");
         bitTex      = Content.Load<Texture2D>("Sprites/Gem");
         billTex     = Content.Load<Texture2D>("Sprites/CreditCard");
         menu.tex    = Content.Load<Texture2D>(menu.tex_path);

         system.titleTex = Content.Load<Texture2D>("Backgrounds/Title");
         // A new dictionary is made on each call, so none of these Add calls meets an existing key
         // during a reset. Draw looks up "Start", "A" and "B" by name.
         system.buttons = new Dictionary<string, Texture2D>();
         system.buttons.Add("A", Content.Load<Texture2D>("System/Buttons/A"));
         system.buttons.Add("B", Content.Load<Texture2D>("System/Buttons/B"));
         system.buttons.Add("X", Content.Load<Texture2D>("System/Buttons/X"));
         system.buttons.Add("Y", Content.Load<Texture2D>("System/Buttons/Y"));
         system.buttons.Add("Back", Content.Load<Texture2D>("System/Buttons/Back"));
         system.buttons.Add("Start", Content.Load<Texture2D>("System/Buttons/Start"));
         system.buttons.Add("LeftThumbstick", Content.Load<Texture2D>("System/Buttons/LeftThumbstick"));
         system.buttons.Add("LeftTrigger", Content.Load<Texture2D>("System/Buttons/LeftTrigger"));
         system.buttons.Add("LeftShoulder", Content.Load<Texture2D>("System/Buttons/LeftShoulder"));
         system.buttons.Add("RightThumbstick", Content.Load<Texture2D>("System/Buttons/RightThumbstick"));
         system.buttons.Add("RightTrigger", Content.Load<Texture2D>("System/Buttons/RightTrigger"));
         system.buttons.Add("RightShoulder", Content.Load<Texture2D>("System/Buttons/RightShoulder"));
         system.buttons.Add("DPad", Content.Load<Texture2D>("System/Buttons/DPad"));
         system.buttons.Add("Guide", Content.Load<Texture2D>("System/Buttons/Guide"));

         // All three cursor parts are given the same texture path.
         cursor = new Cursor("System/Bar", "System/Bar", "System/Bar");
         cursor.bar         = Content.Load<Texture2D>(cursor.barPath);
         cursor.crosshair   = Content.Load<Texture2D>(cursor.crosshairPath);
         cursor.tex         = Content.Load<Texture2D>(cursor.tex_path);
         
         window.messageTex   = Content.Load<Texture2D>("Sprites/Message");
         window.menuTex      = Content.Load<Texture2D>("Sprites/Menu");

         // The audio engine is advanced once before any music is started below.
         sound.audio_engine.Update();

         LoadAchievementGraphics();
         // This loads the first map at exit point 1. A new game keeps this level, and a saved game
         // replaces it.
         LoadNextLevel("Century Station - Docks", 1 );
         sound.PlayMusic("Forgotten Land");
         // This is the last state change in this method, so LoadContent leaves the game showing
         // the logo movie.
         LoadMovie("Logo");
         
         // At 60 frames per second, each frame takes 16 ms off this, so the 500 ms delay lasts
         // about 32 frames.
         menuDelay = 500;
         title.titlestate = Title.TitleState.Main;
         title.pos.Y = 0f;
         menu.playerColor = Color.White;
       }
       
       #endregion Shared Content

       #region Update / Draw

       /// <summary>
       /// Each frame runs in this order: timers, then the trial check, the storage check,
       /// fullscreen, the choice of gamepad, the per-state branches in fixed order, and finally the
       /// components. Because the branches are separate ifs, a state change early in the frame lets
       /// a later branch run in the same frame.
       /// </summary>
       protected override void Update(GameTime gametime)
       {
           menu.UpdateTimer(gametime);
       
           sound.audio_engine.Update();
           sound.Update(gametime);
           achievementHandler.Update(gametime, achievements, sound);
           //Decrease Timers
           pauseTimer = pauseTimer - gametime.ElapsedGameTime.Milliseconds;
           if (pauseTimer <= 0)
           {
             pauseTimer = 0;
           }
           // Any value below zero is clamped to exactly zero, because the screens test menuDelay
           // == 0, not <= 0.
           menuDelay = menuDelay - gametime.ElapsedGameTime.Milliseconds;
           if (menuDelay <= 0)
           {
             menuDelay = 0;
           }
           // This is reset before the check, so trialMode is always false on a machine where
           // Guide.IsTrialMode is false.
           trialMode = false;
           if (Guide.IsTrialMode)
           {
               trialMode = true;
           }
           
           // The start screen is skipped, because no device is chosen until Start is pressed.
           if (currentState != CurrentState.Start)
           {
             if (deviceManager.Device != null)
             {
               if (!deviceManager.Device.IsConnected)
               {
                 // Unlike the disconnect handler, this check leaves the EndingSave case alone. It
                 // only backs out of the save menu and the title's load page.
                 deviceManager.PromptForDevice();
                 
                 if (currentState == CurrentState.Menu && menu.current_state == Menu.MenuState.Save)
                 {
                   menu.current_state = Menu.MenuState.Hub;
                   currentState = CurrentState.Explore;
                 }
                 if (currentState == CurrentState.Title && title.titlestate == Title.TitleState.Load)
                 {
                   title.titlestate = Title.TitleState.Main;
                 }
               }
             }
           }

           // The pad read here is always pad one. Outside the Start state it is replaced below
           // with the pad in pIndex.
           KeyboardState keyboard = Keyboard.GetState();
           GamePadState buttons = GamePad.GetState(PlayerIndex.One);

           if (fullscreenTimer > 0)
           {
             fullscreenTimer = fullscreenTimer - gametime.ElapsedGameTime.Milliseconds;
             if (fullscreenTimer <= 0)
             {
               fullscreenTimer = 0;
             }
           }
           
           //Fullscreen
           if (keyboard.IsKeyDown(Keys.F1))
           {
             // The checks run in this order so that one press toggles only once. Turning
             // fullscreen on sets the timer to 300, which blocks the second check in the same
             // frame. While F1 stays held, later frames see a non-zero timer and do nothing until
             // 300 ms have passed.
             if (!graphics.IsFullScreen && fullscreenTimer == 0)
             {
               graphics.IsFullScreen = true;
               fullscreenTimer = 300;
             }
             if (graphics.IsFullScreen && fullscreenTimer == 0)
             {
               graphics.IsFullScreen = false;
               fullscreenTimer = 300;
             }
             // This runs on every frame that F1 is held, even while the lockout prevents any
             // toggle.
             graphics.ApplyChanges();
           }
           
           //Set controller index.
           if (currentState != CurrentState.Start)
           {
             // From here on, menus and screens read only the pad that pressed Start.
             buttons = GamePad.GetState(pIndex);
           }
           //Exit Out of game
           if (currentState == CurrentState.Menu && menu.current_state == Menu.MenuState.Exit)
           {
             // The exit menu acts on its cursor row. Row 4 resets to the start screen and row 5
             // quits. Nothing happens until menu.timer is zero.
             if (keyboard.IsKeyDown(Keys.Enter) || buttons.IsButtonDown(Buttons.A))
             {
               if (menu.timer == 0)
               {
                 if (menu.pos[0].Y == 4f)
                 {
                   LoadContent();
                   // Start replaces the logo that LoadContent began, so its player is let go.
                   vPlayer.Dispose();
                   // Start is set after LoadContent, which overrides the Movie state that it left.
                   // This path therefore goes straight to the press-start screen without the logo.
                   title = new Title();
                   currentState = CurrentState.Start;
                   oldState = CurrentState.Start;
                   title.titlestate = Title.TitleState.Main;
                   sound.PlayMusic("Forgotten Land");
                 }
                 if (menu.pos[0].Y == 5f)
                 {
                   Exit();
                 }
               }
             }
           }
           
           //Detect start button pressed by any player
           
           if (currentState == CurrentState.Start)
           {
             // Space or the Start button on any of the four pads leaves the start screen.
             if (!Keyboard.GetState().IsKeyDown(Keys.Space) &&
                 GamePad.GetState(PlayerIndex.One).Buttons.Start != ButtonState.Pressed &&
                 GamePad.GetState(PlayerIndex.Two).Buttons.Start != ButtonState.Pressed &&
                 GamePad.GetState(PlayerIndex.Three).Buttons.Start != ButtonState.Pressed &&
                 GamePad.GetState(PlayerIndex.Four).Buttons.Start != ButtonState.Pressed)
             {

             }
             else
             {
               // These tests run in order, so if several pads press Start in the same frame, the
               // highest-numbered one wins. Space alone leaves pIndex unchanged.
               if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed) {pIndex = PlayerIndex.One;}
               if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed) {pIndex = PlayerIndex.Two;}
               if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed) {pIndex = PlayerIndex.Three;}
               if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed) {pIndex = PlayerIndex.Four;}
               // Storage is requested for the pad that pressed Start, before the title screen
               // appears.
               deviceManager.PlayerToPrompt = pIndex;
               deviceManager.PromptForDevice();
               sound.PlayMusic("Forgotten Land");
               currentState = CurrentState.Title;
             }
           }
           //Handle Stuff
           if (currentState == CurrentState.Title)
           {
               title.Update(gametime, pIndex, player, sound, system, graphics.GraphicsDevice, deviceManager, ref container);
               
               if (title.timer == 0)
               {
                 // In trial mode, Back opens the Marketplace for this pad. If that call throws, a
                 // one-pane sign-in screen is shown instead.
                 if (buttons.IsButtonDown(Buttons.Back) && trialMode)
                 {
                   try{Guide.ShowMarketplace(pIndex);}
                   catch
                   {
                     Guide.ShowSignIn(1, false);
                   }
                 }

                 // On the main title page, row 0 starts a new game, row 2 quits and row 3 shows
                 // the credits.
                 if (keyboard.IsKeyDown(Keys.Enter) || buttons.IsButtonDown(Buttons.A))
                 {
                   if (title.titlestate == Title.TitleState.Main)
                   {
                     //If New Game, go to name screen, start story board, generage level and object data
                     if (title.pos.Y == 0f)
                     {
                       try
                       {
                         // Permanent object data is cleared and achievements are read before
                         // anything else. Any exception from storage or setup resets the game
                         // through LoadContent.
                         levelHandler.PermEmptyObjectData(deviceManager, ref container);
                         achievementHandler.Load(deviceManager, ref container, achievements);
                         sound.PlayMusic(level.music);
                         system.bolts = 0;
                         system.money   = 0;
                         nameSelector   = new NameSelector("Jacob");
                         currentState   = CurrentState.NameSelection;
                         // This replaces the NameSelection state set just above. Because the level
                         // is still the first map, the story board's end branch moves on to
                         // NameSelection.
                         LoadStoryBoard("Start", "Forgotten Land");
                         // This is set on the level after the story board is created, so the Start
                         // scene is waiting when exploring begins.
                         level.scene    = new Scene("Start");
                       }
                       catch
                       {
                         LoadContent();
                       }
                     }
                     //If Exit, exit game
                     if (title.pos.Y == 2f)
                     {
                       Exit();
                     }
                     if (title.pos.Y == 3f)
                     {
                       LoadCredits("End Credits", "Backgrounds/Stars", "Forgotten Land");
                     }
                   }
                   // On the load page, the cursor row is the save slot number, for example row 2
                   // selects slot 2.
                   if (title.titlestate == Title.TitleState.Load)
                   {
                     // A slot whose hoursSaved is 0 is treated as empty, and the press is ignored.
                     if (system.saveFiles[(int)title.pos.Y].hoursSaved != 0)
                     {
                       try
                       {
                         if (!trialMode)
                         {
                           // The order matters here. Object data is cleared and loaded for the
                           // slot, then the system and the player are restored, and the saved
                           // level is built at the saved position. Loading in trial mode does
                           // nothing.
                           levelHandler.PermEmptyObjectData(deviceManager, ref container);
                           levelHandler.PermLoadObjectData((int)title.pos.Y, deviceManager, ref container);
                           system.Load((int)title.pos.Y, menu, ref player, ref container, deviceManager);
                           achievementHandler.Load(deviceManager, ref container, achievements);
                           
                           //Load the level
                           
                           LoadNextLevel( system.saveFiles[(int)title.pos.Y].levelName , system.saveFiles[(int)title.pos.Y].playerPos );
                           // This must follow LoadNextLevel, because the new Level is the object
                           // that receives the saved data.
                           level.LoadObjectData(deviceManager, ref container);
                           
                           currentState = CurrentState.Explore;
                           if (level.name == "Century Station - Docks")
                           {
                             level.scene = new Scene("Start");
                           }
                         }
                       }
                       catch
                       {
                         // On failure the game resets, and the title cursor and click delay are
                         // put back so that the same press does not repeat.
                         LoadContent();
                         title.timer = title.clickDelay;
                         title.pos.Y = 0f;
                       }
                     }
                     // This runs whether or not the slot loaded, so one press acts only once.
                     title.timer = title.clickDelay;
                   }
                 }
               }
           }
           if (currentState == CurrentState.NameSelection)
           {
             // The selector writes into player.name directly through the reference.
             nameSelector.Update(gametime, pIndex, ref player.name);
           }
           // HandleInput may switch to Menu, Shop or Transition, so the state is tested again
           // before the level updates.
           if (currentState == CurrentState.Explore)
           {
             //Update the player and other logic
             HandleInput();
             
             // A fade started by HandleInput this frame still updates the camera and level.
             // Entering a menu or shop stops them for this frame.
             if (currentState == CurrentState.Explore || currentState == CurrentState.Transition)
             {
               camera.Update(player.Position);
               level.Update(gametime, sound, system, pIndex, ref player, camera, achievementHandler, achievements);
               // The menu opens only when no scene is playing, nothing else has taken over, and
               // the shared delay has run out.
               if (!level.scene.on && currentState != CurrentState.Transition && currentState != CurrentState.Shop)
               {
                 if (keyboard.IsKeyDown(Keys.M) || buttons.IsButtonDown(Buttons.Start))
                 {
                   if (menuDelay == 0)
                   {
                     currentState = CurrentState.Menu;
                   }
                 }
               }
               // Each handler below replaces level.scene, or the whole level, and later checks
               // read the new scene. The order of these checks therefore decides which handlers
               // can chain in one frame.
               if (level.scene.end)
               {
                 //Chapter I Ending
                 if (level.scene.handle == "Stranded" && level.scene.end)
                 {
                   // LoadNextLevel starts a fade, and LoadStoryBoard then replaces that Transition
                   // state with StoryBoard, saving Explore as the state to return to.
                   LoadNextLevel("Red Planet - Escape Pod", 0);
                   LoadStoryBoard("Chapter I Cleared", "Forgotten Land");
                   achievementHandler.GetAchievement("Sol Survivor", achievements).variable = 1;
                 }
                 if (level.scene.handle == "Tunnel Boss" && level.scene.end) //Do tunnel boss scene
                 {
                   // The boss appears at pixel (320, 320) of the current level, and the scene is
                   // cleared so that this runs once.
                   level.enemies.Add(new Enemy(level, new Vector2(320, 320), "Tunnel Worm"));
                   sound.PlayMusic("The Beast");
                   level.scene = new Scene();
                 }
                 if (level.scene.handle == "Research" && level.scene.end)
                 {
                   achievementHandler.GetAchievement("Old Hermit", achievements).variable = 1;
                   LoadStoryBoard("Chapter II Cleared", "Forgotten Land");
                   level.scene = new Scene();
                 }
                 //Chapter III Ending
                 if (level.scene.handle == "Rescue" && level.scene.end )
                 {
                   // The NPC is placed at tile (10, 8), converted to pixels through Tile.Size. It
                   // is appended last, which is what lets the "The Scout" handler remove it by
                   // taking the final entry.
                   level.npcs.Add( new Enemy( level , new Vector2( Tile.Size.X * 10 , Tile.Size.Y * 8 ) , "Miranda" ) );
                   level.scene = new Scene( "The Scout" );
                   LoadTransition(0, 1, Color.Black, 5);
                 }
                 if (level.scene.handle == "The Scout" && level.scene.end)
                 {
                   // This takes out the final entry of npcs, so the list must not be empty at this
                   // point.
                   level.npcs.Remove(level.npcs[level.npcs.Count - 1]);
                   level.scene = new Scene();
                   LoadTransition(0, 1, Color.Black, 5);
                   achievementHandler.GetAchievement("The Scout", achievements).variable = 1;
                   LoadStoryBoard("Chapter III Cleared", "Forgotten Land");
                 }
                 //Chapter IV Ending
                 if (level.scene.handle == "Still Waiting" && level.scene.end)
                 {
                   sound.PlaySfx("equip");
                   // Choice 0 scales the reload rate of every weapon by 0.75 and truncates it, so
                   // 30 becomes 22. Choice 1 adds one to attack instead. Only weapons held at this
                   // moment are changed.
                   if (level.scene.choice == 0)
                   {
                     foreach( Weapon weapon in player.weapons )
                     {
                       weapon.reloadRate = (int) (weapon.reloadRate * 0.75f);
                     }
                   }
                   if (level.scene.choice == 1)
                   {
                     foreach( Weapon weapon in player.weapons )
                     {
                       weapon.attack++;
                     }
                   }
                   level.scene = new Scene();
                 }
                 if (level.scene.handle == "Free Ride" && level.scene.end)
                 {
                   sound.PlaySfx("equip");
                   if (level.scene.choice == 0)
                   {
                     // Choice 0 gives 5 bolts and choice 1 gives 300 money.
                     system.bolts = system.bolts + 5;
                   }
                   if (level.scene.choice == 1)
                   {
                     system.money = system.money + 300;
                   }
                   level.scene = new Scene();
                 }
                 if (level.scene.handle == "Happier Times" && level.scene.end)
                 {
                   level.scene = new Scene();
                   achievementHandler.GetAchievement("Rescued At Last", achievements).variable = 1;
                   LoadStoryBoard("Chapter IV Cleared", "Forgotten Land");
                 }
                 if (level.scene.handle == "Captured" && level.scene.end)
                 {
                   level.scene = new Scene();
                 }
                 if (level.scene.handle == "Hostage" && level.scene.end)
                 {
                   // The next scene is queued, the most recently added NPC is removed, and a fade
                   // starts. The music stops and a gunshot sound plays.
                   level.scene = new Scene("To The Rescue");
                   level.npcs.Remove(level.npcs[level.npcs.Count - 1]);
                   LoadTransition(0, 1, Color.Black, 5);
                   sound.StopMusic();
                   sound.PlaySfx("gun1");
                 }
                 if (level.scene.handle == "To The Rescue" && level.scene.end)
                 {
                   
                   // The new level replaces the old one first, so the Decision scene is set on the
                   // new level.
                   LoadNextLevel("Blue Scar - Hold", 2 );
                   
                   level.scene = new Scene("Decision");
                 }
                 if (level.scene.handle == "Decision" && level.scene.end)
                 {
                   level.scene = new Scene();
                 }
               //Chapter V Ending
               if (level.scene.handle == "Savior A" && level.scene.end || level.scene.handle == "Savior B" && level.scene.end)
               {
                 // The condition groups as (A and ended) or (B and ended). LoadCredits saves
                 // GameFinished and switches to Credits, then LoadStoryBoard sees Credits and
                 // switches to StoryBoard. The sequence runs story board, then credits, then, for
                 // a chamber level, GameFinished. The scene is not replaced, so the victory branch
                 // can still read its handle.
                 achievementHandler.GetAchievement("The Truth", achievements).variable = 1;
                 currentState = CurrentState.GameFinished;
                 LoadCredits("End Credits", "Backgrounds/BlueDepths", "Forgotten Land");
                 if (level.scene.handle == "Savior A")
                 {
                   LoadStoryBoard("Chapter V Cleared Claire", "Forgotten Land");
                 }
                 if (level.scene.handle == "Savior B")
                 {
                   LoadStoryBoard("Chapter V Cleared Miranda", "Forgotten Land");
                 }
               }
               }
             }
           }
           // The menu itself runs at the end of this block. It still updates on a frame where the
           // checks above have just left it.
           if (currentState == CurrentState.Menu)
           {
             //Exit out of menu options
             
             if (keyboard.IsKeyDown(Keys.Back) || buttons.IsButtonDown(Buttons.B))
             {
               if (menu.current_state == Menu.MenuState.Hub || menu.current_state == Menu.MenuState.Save)
               {
                 if (menu.timer == 0)
                 {
                   if (menu.current_state == Menu.MenuState.Hub)
                   {
                     currentState = CurrentState.Explore;
                   }
                   if (menu.current_state == Menu.MenuState.Save)
                   {
                     menu.current_state = Menu.MenuState.Hub;
                     currentState = CurrentState.Explore;
                   }
                 }
               }
               // The ending save does not wait for menu.timer. B leaves it at once and resets the
               // game.
               if (menu.current_state == Menu.MenuState.EndingSave)
               {
                 currentState = CurrentState.Start;
                 title.titlestate = Title.TitleState.Main;
                 menu.current_state = Menu.MenuState.Hub;
                 LoadContent();
               }
             }
             // On the hub page, row 3 returns to exploring once the menu timer allows input.
             if (keyboard.IsKeyDown(Keys.Enter) || buttons.IsButtonDown(Buttons.A))
             {
               //If Hub Menu, go to Explore Menu
               if (menu.current_state == Menu.MenuState.Hub)
               {
                 if (menu.timer == 0)
                 {
                   if (menu.pos[0].Y == 3f)
                   {
                     currentState = CurrentState.Explore;
                   }
                 }
               }
             }
             
             // The system, screen rectangle and storage container go in by reference, so the menu
             // can replace or change them.
             menu.Update(gametime, pIndex, level, player, achievements, achievementHandler, levelHandler, deviceManager, graphics.GraphicsDevice, ref system, ref screenSize, ref container, sound);
           }
           // The shop hands control back only after it reaches Exit or Error and its own timer has
           // run out.
           if (currentState == CurrentState.Shop)
           {
             shop.Update(gametime, pIndex, player, system, sound, achievementHandler, achievements);

             if (shop.currentState == Shop.CurrentState.Exit || shop.currentState == Shop.CurrentState.Error)
             {
               if (shop.timer == 0)
               {
                 currentState = CurrentState.Explore;
               }
             }
           }
           // The movie always ends in the Start state, whatever oldState holds.
           if (currentState == CurrentState.Movie)
           {
               if (keyboard.IsKeyDown(Keys.Escape) || buttons.IsButtonDown(Buttons.B))
               {
                 movieStopped = true;
               }
               if (vPlayer.State == MediaState.Stopped)
               {
                 movieStopped = true;
               }

               if (movieStopped)
               {
                 vPlayer.Dispose();
                 currentState = CurrentState.Start;
               }
           }
           // The credits return to the screen they were opened from. A chamber ending goes to
           // GameFinished with a 700 ms delay, so the press that ended the credits does not also
           // act on the victory screen.
           if (currentState == CurrentState.Credits)
           {
               credits.Update(gametime, pIndex);

               if (credits.isDone)
               {
                 if (oldState == CurrentState.Title)
                 {
                   currentState = CurrentState.Title;
                 }
                 else if (oldState == CurrentState.NameSelection)
                 {
                   currentState = CurrentState.NameSelection;
                 }
                 else if (level.name == "Blue Scar - Chamber A" || level.name == "Blue Scar - Chamber B")
                 {
                   currentState = CurrentState.GameFinished;
                   menuDelay = 700;
                 }
                 else
                 {
                   currentState = CurrentState.Explore;
                 }
                 // This restores the track that was playing when LoadCredits ran.
                 sound.PlayMusic(credits.oldMusic);
               }
           }
           // Story board input is ignored until the shared delay reaches zero.
           if (currentState == CurrentState.StoryBoard)
           {
             if (menuDelay == 0)
             {
               storyBoard.Update(gametime, pIndex, sound);
             }
             if (storyBoard.isDone)
             {
               // When the first map is loaded, the story board is the new-game intro, so it moves
               // on to name entry. Otherwise it returns to the saved state.
               if (level.name != "Century Station - Docks")
               {
                 currentState = oldState;
               }
               else
               {
                 currentState = CurrentState.NameSelection;
               }
               sound.PlayMusic(storyBoard.oldMusic);
               // 700 ms is about 44 frames at 16 ms a frame, which keeps the closing press from
               // acting on the next screen.
               menuDelay = 700;
             }
           }
           // Leaving this state happens in Draw, once afterTransition reports done.
           if (currentState == CurrentState.Transition)
           {
               if (!transition.isDone)
               {
                   transition.Update();
               }
               if (transition.isDone)
               {
                   afterTransition.Update();
               }
           }
           if (currentState == CurrentState.GameOver)
           {
             if (menuDelay == 0)
             {
               // Continue sets Start and then calls LoadContent, which plays the logo movie and
               // then returns to Start.
               if (keyboard.IsKeyDown(Keys.Enter) || buttons.IsButtonDown(ContinueButton))
               {
                 currentState = CurrentState.Start;
                 title.titlestate = Title.TitleState.Main;
                 LoadContent();
               }
               if (keyboard.IsKeyDown(Keys.Back) || buttons.IsButtonDown(Buttons.B))
               {
                 Exit();
               }
             }
           }
           #region Victory
            if (currentState == CurrentState.GameFinished)
            {
              if (menuDelay == 0)
              {
                if (Keyboard.GetState().IsKeyDown(Keys.Y) ||
                  GamePad.GetState(pIndex).IsButtonDown(Buttons.Start) ||
                  Keyboard.GetState().IsKeyDown(Keys.Space) ||
                  GamePad.GetState(pIndex).IsButtonDown(Buttons.A))
                {
                  // LoadContent creates a new System, so variables 5 and 6 are read before the
                  // reset and written back after it.
                  int claire = system.variables[5];
                  int miranda = system.variables[6];

                  if (level.scene.handle == "Savior A")
                  {
                    claire = 1;
                  }
                  if (level.scene.handle == "Savior B")
                  {
                    miranda = 1;
                  }
                  system.bolts = 0;
                  system.money = 0;
                  LoadContent();
                  // The ending save replaces the logo that LoadContent began, so its player is let
                  // go.
                  vPlayer.Dispose();
                  // The bonus for each ending is applied after the reset, so it carries into the
                  // ending save: 200 bolts for Claire, 300 money for Miranda.
                  if (claire == 1)
                  {
                    system.bolts = 200;
                  }
                  if (miranda == 1)
                  {
                    system.money = 300;
                  }
                  system.variables[5] = claire;
                  system.variables[6] = miranda;
                  // The game then opens the save menu in its ending mode, using the freshly reset
                  // system.
                  currentState = CurrentState.Menu;
                  menu.current_state = Menu.MenuState.EndingSave;
                  system.LoadSaveFiles(ref container, deviceManager);
                }
              }
            }
           #endregion
           
           // Components update here, including gamer services, the storage device manager and
           // bloom.
           base.Update(gametime);
       }
       
       /// <summary>
       /// Handle all platform movement and level event input
       /// </summary>
       private void HandleInput()
       {
         // All pad reads in this method use the pad chosen at the start screen.
         KeyboardState keyboard = Keyboard.GetState();
         GamePadState buttons = GamePad.GetState(pIndex);
         
         // Everything in this block runs on each frame that P or Y is held, so an action can
         // repeat while the key stays down.
         if (keyboard.IsKeyDown(Keys.P) || buttons.IsButtonDown(Buttons.Y))
         {
           //Handles activating doors, save files, generators, terminals, npcs and vendors
           int exitIndex = 0;
           // exitIndex pairs each exit with the entry at the same position in mapPaths. An empty
           // path marks an exit that can never be taken.
           foreach (Point exit in level.exits)
           {
             bool allGenerators    = true;
             bool allTerminals     = true;
             bool allNpcs          = true;
             bool allObjects        = true;
             if (level.mapPaths[exitIndex] == "")
             {
               allObjects = false;
             }
             exitIndex++;
             // These node loops do not look at the current exit. If the player stands on any
             // low-power node while a generator is off, every exit is blocked that frame, and the
             // message scene starts only if no scene is running.
             foreach (Point node in level.lowPowerExits)
             {
               if (player.EventRectangle.Contains(node))
               {
                 foreach (Generator gen in level.generators)
                 {
                   if (!gen.isOn)
                   {
                     allGenerators = false;
                     if (!level.scene.on)
                     {
                       level.scene = new Scene("Door Low Power");
                     }
                   }
                 }
               }
             }
             foreach (Point node in level.lockedExits)
             {
               if (player.EventRectangle.Contains(node))
               {
                 foreach (Terminal term in level.terminals)
                 {
                   if (!term.isOn)
                   {
                     allTerminals = false;
                     if (!level.scene.on)
                     {
                       level.scene = new Scene("Door Locked");
                     }
                   }
                 }
               }
             }
             foreach (Point node in level.npcExits)
             {
               if (player.EventRectangle.Contains(node))
               {
                 foreach (Enemy npc in level.npcs)
                 {
                   if (!npc.hasSpoken)
                   {
                     allNpcs = false;
                     if (!level.scene.on)
                     {
                       level.scene = new Scene("Need To Investigate");
                     }
                   }
                 }
               }
             }
             // Besides the four gates, the player has to be alive, on the ground and inside the
             // exit point.
             if (allGenerators && allTerminals && allNpcs && allObjects && player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(exit))
               {
                 level.OnExitReached(sound, ref player);
                 // exitIndex has already been incremented, so exitIndex - 1 is this exit's index.
                 // It selects the path and entry point used when ReachedExit is handled.
                 level.mapEntry = exitIndex - 1;
               }
             }
           }
           
           // Standing at a save point opens the save menu. If reading the save files throws, the
           // game goes back to exploring.
           foreach (Point node in level.saves)
           {
             if (player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(node))
               {
                 try
                 {
                   currentState = CurrentState.Menu;
                   menu.current_state = Menu.MenuState.Save;
                   system.LoadSaveFiles(ref container, deviceManager);
                 }
                 catch
                 {
                   menu.current_state = Menu.MenuState.Hub;
                   currentState       = CurrentState.Explore;
                 }
               }
             }
           }
           // Generators are paired with generatorScenes by position, so that list needs at least
           // as many entries as there are generators. Terminals and NPCs follow the same rule.
           int index = 0;
           foreach (Generator gen in level.generators)
           {
             if (!gen.isOn && player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(gen.point))
               {
                 gen.isOn = true;
                 sound.PlaySfx("generator");
                 level.scene = new Scene(level.generatorScenes[index]);
               }
             }
             index++;
           }
           index = 0;
           foreach (Terminal term in level.terminals)
           {
             if (!term.isOn && player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(term.point))
               {
                 term.isOn = true;
                 sound.PlaySfx("decision");
                 level.scene = new Scene(level.terminalScenes[index]);
               }
             }
             index++;
           }
           index = 0;
           foreach (Enemy npc in level.npcs)
           {
             if (!npc.hasSpoken && player.IsAlive && player.IsOnGround)
             {
               // NPCs are reached by overlapping rectangles, whereas the other interactions test
               // whether a single point lies inside the player's event rectangle.
               if (player.EventRectangle.Intersects(npc.BoundingRectangle))
               {
                 npc.hasSpoken = true;
                 level.scene = new Scene(level.npcScenes[index]);
               }
             }
             index++;
           }
           // Each vendor creates a fresh Shop in a fixed mode. If several vendor points overlap
           // the player, the last one checked decides the mode.
           foreach (Point vendor in level.healthVendors)
           {
             if (player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(vendor))
               {
                 currentState = CurrentState.Shop;
                 shop = new Shop();
                 shop.currentState = Shop.CurrentState.Item;
                 sound.PlaySfx("decision");
               }
             }
           }
           foreach (Point vendor in level.ammoVendors)
           {
             // The ammo vendor opens only for a weapon that uses ammo and is not full. A weapon
             // with 10 of 12 rounds opens the shop; one with 12 of 12 does not.
             if (player.weapons[player.selectedWeapon].maxAmmo > 0)
             {
               if (player.weapons[player.selectedWeapon].ammo < player.weapons[player.selectedWeapon].maxAmmo)
               {
                 if (player.IsAlive && player.IsOnGround)
                 {
                   if (player.EventRectangle.Contains(vendor))
                   {
                     currentState = CurrentState.Shop;
                     shop = new Shop();
                     shop.currentState = Shop.CurrentState.Ammo;
                     sound.PlaySfx("decision");
                   }
                 }
               }
             }
           }
           foreach (Point vendor in level.armorVendors)
           {
             if (player.IsAlive && player.IsOnGround)
             {
               if (player.EventRectangle.Contains(vendor))
               {
                 currentState = CurrentState.Shop;
                 shop = new Shop();
                 shop.currentState = Shop.CurrentState.Armor;
                 sound.PlaySfx("decision");
               }
             }
           }
         }

         // This runs on every frame that the player is dead.
         if (player.IsAlive == false)
         {
           level.StartNewLife(ref player);
         }
         
         // The old level's object data is saved before it is replaced, and the new level's data is
         // loaded after. A failure anywhere in the swap resets the game to the start screen.
         if (level.ReachedExit)
         {
           try
           {
             level.SaveObjectData(deviceManager, ref container);
             // The map location string must parse as an integer, or the swap fails and the game
             // resets.
             LoadNextLevel( level.mapPaths[level.mapEntry] , int.Parse( level.mapLocations[level.mapEntry] ) );
             level.LoadObjectData(deviceManager, ref container);
           }
           catch
           {
             currentState = CurrentState.Start;
             title.titlestate = Title.TitleState.Main;
             LoadContent();
           }
         }
       }
       
       /// <summary>
       /// This loads a map by name and spawn exit. The previous level is disposed, and player
       /// textures are reloaded from the new level's content.
       /// </summary>
       private void LoadNextLevel(string filename, int exitPoint)
       {
         if (level != null)
         {
           // The fade is only possible once a level exists, because LoadTransition uses its random
           // generator. It also snapshots the screen before the old level goes away.
           LoadTransition(0, 1, Color.Black, 5);
         }
           string path = filename + ".txt";
           // Combining with an empty string leaves the path as "Data/Maps/<name>.txt".
           path = Path.Combine(String.Empty, "Data/Maps/" + path);
           if (level != null)
           {
             level.Dispose();
           }
           level = new Level(Services, path, exitPoint, ref player);
           level.name = filename;
           // The level name appears as a counter at (608, 64), moving 2.5 to the left on each
           // step.
           level.title = new Counter(level.name, new Vector2(608, 64), Color.White, new Vector2(-2.5f, 0f));
           player.Position = level.start;
           // Weapon textures come from level.Content, so they must be loaded again after the old
           // level has been disposed.
           LoadPlayerContent();
           sound.PlayMusic(level.music);
           // Entering this map at exit point 0 starts the Captured scene straight away.
           if (filename == "Library - Circulation" && exitPoint == 0)
           {
             level.scene = new Scene("Captured");
           }
       }
       /// <summary>
       /// This overload places the player at a saved position. Unlike the exit-point overload, it
       /// starts no fade, sets no title counter and triggers no scene.
       /// </summary>
       private void LoadNextLevel(string filename, Vector2 position)
       {
         string path = filename + ".txt";
         path = Path.Combine(String.Empty, "Data/Maps/" + path);
         if (level != null)
         {
           level.Dispose();
         }
         level = new Level(Services, path, position, ref player);
         level.name = filename;
         player.Position = level.start;
         LoadPlayerContent();
         sound.PlayMusic(level.music);
       }
       private void ReloadCurrentLevel()
       {
       }
       
       protected override void Draw(GameTime gameTime)
       {
           // From here on, everything drawn goes into the bloom component's scene target until
           // base.Draw.
           bloom.BeginDraw();

           bloom.Settings = BloomSettings.PresetSettings[1];
           
           #region BG Color
           graphics.GraphicsDevice.Clear(Color.Black);
           #endregion BG Color
           
           //Draw Start State
           if (currentState == CurrentState.Start)
           {
               // Only the start screen uses AlphaBlend. The other screens use NonPremultiplied.
               batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
               font.Draw(batch, font.xLarge, "After Dusk", new Vector2(288, 256));
               batch.Draw(system.buttons["Start"], new Rectangle(320, 320, 64, 64), Color.White);
               if (trialMode)
               {
                 font.Draw(batch, font.small, "Trial: Load Game Disabled", new Vector2(384, 320));
               }
               batch.End();
           }
           //Title
           if (currentState == CurrentState.Title)
           {
               batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
               title.Draw(batch, font, cursor, window, system);
               batch.End();
           }
           //Name Selection
           if (currentState == CurrentState.NameSelection)
           {
             batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
             nameSelector.Draw(batch, window, cursor, font);
             batch.End();
           }
           //Draw Level
           if (currentState == CurrentState.Explore || currentState == CurrentState.Menu || currentState == CurrentState.Transition || currentState == CurrentState.Shop)
           {
               // The level stays visible under the menu, the shop and fades. If drawing it throws,
               // player content is reloaded instead of the frame failing.
               batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
               try
               {
                 level.Draw(gameTime, batch, camera, font, window, ref player, cursor, menu.playerColor, system);
               }
               catch
               {
                 // After the reload, the frame continues with the HUD and any overlays.
                 LoadPlayerContent();
               }
               batch.End();
               batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
               DrawHud();
               batch.End();
               //Draw Menu
               if (currentState == CurrentState.Menu)
               {
                   batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                   // A new zero-filled array of 100 ints is passed on every frame.
                   menu.Draw(batch, window, font, cursor, player, achievements, achievementHandler, system, new int[100]);
                   batch.End();
               }

               if (currentState == CurrentState.Shop)
               {
                 batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                 shop.Draw(batch, font, cursor, system, player);
                 batch.End();
               }
               if (currentState == CurrentState.Transition)
               {
                   if (!transition.isDone)
                   {
                       batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                       // The health bar texture is stretched across the whole buffer and tinted
                       // with the fade colour, which makes a flat backdrop for the fade.
                       batch.Draw(player.hpBar, new Rectangle(0, 0, BackBufferWidth, BackBufferHeight), transition.color);
                       transition.Draw(batch);
                       batch.End();
                   }
                   if (transition.isDone)
                   {
                       // The camera follows the player's new position before the fade-in is drawn,
                       // so the new level appears in place.
                       camera.Update(player.Position);
                       batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                       afterTransition.Draw(batch);
                       batch.End();
                       if (afterTransition.isDone)
                       {
                           // This is where the Transition state ends, so a fade finishes only
                           // while frames are being drawn.
                           currentState = oldState;
                       }
                   }
               }
           }
           //Draw Credits
           if (currentState == CurrentState.Credits)
           {
             batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
             credits.Draw(batch, font, cursor, system);
             batch.End();
           }
           //Draw Story Board
           if (currentState == CurrentState.StoryBoard)
           {
             batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
             storyBoard.Draw(batch, font);
             batch.End();
           }
           //Draw GameOver Screen
           if (currentState == CurrentState.GameOver)
           {
             batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
             batch.Draw(gameOver, Vector2.Zero, Color.White);
             batch.Draw(system.buttons["A"], new Rectangle(96, 448, 32, 32), Color.White);
             font.Draw(batch, font.large, "Continue", new Vector2(128, 448));
             batch.Draw(system.buttons["B"], new Rectangle(96, 480, 32, 32), Color.White);
             font.Draw(batch, font.large, "Quit", new Vector2(128, 480));
             batch.End();
           }
           //Draw GameFinished Screen
           if (currentState == CurrentState.GameFinished)
           {
             batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
             batch.Draw(gameWon, Vector2.Zero, Color.White);
             batch.End();
           }
           //Draw Movie
           if (currentState == CurrentState.Movie)
           {
               batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
               // The video fills the 752x552 inset rectangle, not the full buffer.
               if (vPlayer.State != MediaState.Stopped)
               {
                   batch.Draw(vPlayer.GetTexture(), screenSize, Color.White);
               }
               batch.End();
           }

           // Achievement pop-ups are drawn last, on top of every state.
           batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
           achievementHandler.Draw(batch, font);
           batch.End();
           
           // The components, bloom among them, draw here.
           base.Draw(gameTime);
       }
       
       private void DrawHud()
       {
         // The HUD is placed at fixed coordinates inside the 24-pixel border.
         batch.Draw(bitTex, new Rectangle(56, 24, 36, 36), Color.White);
         font.Draw(batch, font.small, "" + system.bolts, new Vector2(96, 32));

         // The money icon and its count sit to the right of the bolt counter, on the same row.
         batch.Draw(billTex, new Rectangle(152, 24, 64, 32), Color.White);
         font.Draw(batch, font.small, "" + system.money, new Vector2(224, 32));
       }
       
       /// <summary>
       /// A black copy is drawn offset by (1, 1) underneath the coloured text to give a one-pixel
       /// shadow.
       /// </summary>
       private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color)
       {
         batch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
         batch.DrawString(font, value, position, color);
       }
       
       #endregion Update / Draw
       
       #region Load
       
       
       public void LoadPlayerContent()
       {
         // Weapon textures use the level's content manager, while the player animations below use
         // the main Content.
         foreach (Weapon weapon in player.weapons)
         {
           weapon.bulletTex = level.Content.Load<Texture2D>("Sprites/Particles/" + weapon.bulletTexPath);
           weapon.explosionTex = level.Content.Load<Texture2D>("Sprites/Particles/Explosions/" + weapon.bulletTexPath);
           weapon.iconTex = level.Content.Load<Texture2D>("Sprites/Particles/Icons/" + weapon.iconTexPath);
         }
         // The frame times are in seconds. The jump cycle runs slightly faster, and the celebrate
         // and die animations play once without looping.
         player.idleAnimation  = new Animation(Content.Load<Texture2D>("Sprites/Player/Idle"), 0.10f, true);
         player.runAnimation   = new Animation(Content.Load<Texture2D>("Sprites/Player/Run"), 0.10f, true);
         player.jumpAnimation  = new Animation(Content.Load<Texture2D>("Sprites/Player/Jump"), 0.07f, true);
         player.celebrateAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Celebrate"), 0.10f, false);
         player.dieAnimation        = new Animation(Content.Load<Texture2D>("Sprites/Player/Die"), 0.10f, false);
         player.attackAnimation     = new Animation(Content.Load<Texture2D>("Sprites/Player/Attack"), 0.10f, true);
         player.attackRunAnimation     = new Animation(Content.Load<Texture2D>("Sprites/Player/AttackRun"), 0.10f, true);
         player.hpBar          = Content.Load<Texture2D>("Sprites/Bar");
    
         // Calculate bounds within texture size.            
         int width = (int)(player.idleAnimation.FrameWidth * 0.40);
         // The box is 40% of the frame width, centred, and its height is 80% of the frame width,
         // aligned to the bottom. For a 64x64 frame, width = 25, left = (64 - 25) / 2 = 19, height
         // = 51 and top = 64 - 51 = 13.
         int left = (player.idleAnimation.FrameWidth - width) / 2;
         int height = (int)(player.idleAnimation.FrameWidth * 0.80);
         int top = player.idleAnimation.FrameHeight - height;
         player.localBounds = new Rectangle(left, top, width, height);
       }

       public void LoadAchievements()
       {
         // The list is replaced, so any entries read earlier are discarded.
         achievements = new List<Achievement>();
         #region File I/O
         StreamReader inFile = new StreamReader("Data/Database/Achievement.txt");
         string line;
         string[] parts;
         
         // The first line is a header, so only the lines after it become achievements.
         inFile.ReadLine();//Skip Parameter Names
         
         while(!inFile.EndOfStream)
         {
           line = inFile.ReadLine();
           // Fields are separated by tabs, and only the first one is used, as the achievement's
           // name.
           parts = line.Split('\t');
           achievements.Add(new Achievement(parts[0]));
         }
         inFile.Close();
         #endregion File I/O
       }
       public void LoadAchievementGraphics()
       {
         // Each achievement has an icon and a hidden icon, and both are loaded from System/Icons.
         foreach (Achievement achievement in achievements)
         {
           achievement.tex = Content.Load<Texture2D>("System/Icons/" + achievement.texPath);
           achievement.mysteryTex = Content.Load<Texture2D>("System/Icons/" + achievement.mysteryTexPath);
         }
       }

       public void LoadTransition(int tranType, int afterType, Color color, int speed)
       {
         // Unloading and recreating the manager frees the previous fade textures before new ones
         // load.
         transitionContent.Unload();
         transitionContent.Dispose();
         transitionContent = new ContentManager(Services, Content.RootDirectory);
         oldState = currentState;
         currentState = CurrentState.Transition;
         // The previous fade's snapshot of the screen is released before a new one is taken.
         if (transition != null)
         {
           transition.screen.Dispose();
         }
         transition = new Transition(tranType, color, speed, level.random);
         transition.screenTex = transitionContent.Load<Texture2D>(transition.screenTexPath);
         transition.fadeTex = transitionContent.Load<Texture2D>(transition.fadeTexPath);
         // The fade texture's pixels are copied into a 2D grid. Pixel (x, y) comes from index x +
         // y * width, so in a 100-pixel-wide texture, (3, 2) is index 203.
         Color[] fadeTexColors = new Color[transition.fadeTex.Width * transition.fadeTex.Height];
         transition.fadeTex.GetData(fadeTexColors);
         transition.tranColors = new Color[transition.fadeTex.Width, transition.fadeTex.Height];
         for (int x = 0; x < transition.fadeTex.Width; x++)
         {
           for (int y = 0; y < transition.fadeTex.Height; y++)
           {
             transition.tranColors[x, y] = fadeTexColors[x + y * transition.fadeTex.Width];
           }
         }
         afterTransition = new Transition(afterType, color, speed, level.random);
         afterTransition.screenTex = transitionContent.Load<Texture2D>(afterTransition.screenTexPath);
         afterTransition.fadeTex = transitionContent.Load<Texture2D>(afterTransition.fadeTexPath);
         Color[] afterTexColors = new Color[afterTransition.fadeTex.Width * afterTransition.fadeTex.Height];
         afterTransition.fadeTex.GetData(afterTexColors);
         afterTransition.tranColors = new Color[afterTransition.fadeTex.Width, afterTransition.fadeTex.Height];
         for (int x = 0; x < afterTransition.fadeTex.Width; x++)
         {
           for (int y = 0; y < afterTransition.fadeTex.Height; y++)
           {
             afterTransition.tranColors[x, y] = afterTexColors[x + y * afterTransition.fadeTex.Width];
           }
         }
         // The screen image is taken from the bloom scene target, which Draw renders into after
         // BeginDraw.
         transition.screen = bloom.sceneRenderTarget;
         
         // The size must match the bloom scene target; with any other size, GetData and SetData
         // get an array of the wrong length. The copy into a new texture keeps the fade-out frame
         // when the bloom target is drawn over next frame.
         Color[] screenShot = new Color[BackBufferWidth * BackBufferHeight];
         transition.screen.GetData(screenShot);
         transition.screen = new Texture2D(GraphicsDevice, BackBufferWidth, BackBufferHeight);
         transition.screen.SetData(screenShot, 0, BackBufferWidth * BackBufferHeight);
         screenShot = null;
       }
       public void LoadMovie(string filename)
       {
           // oldState is recorded here, but the movie branch in Update returns to Start
           // regardless.
           oldState = currentState;
           currentState = CurrentState.Movie;
           video = Content.Load<Video>("System/" + filename);
           vPlayer = new VideoPlayer();
           vPlayer.Play(video);
           movieStopped = false;
       }
       public void LoadCredits(string filename, string bkg, string music)
       {
         oldState = currentState;
         currentState = CurrentState.Credits;
         credits = new Credits(filename, bkg);
         // The current track's name is kept so that the credits branch can restore it when it
         // finishes.
         credits.oldMusic = sound.bgm.Name;
         sound.PlayMusic( music );
         credits.tex = Content.Load<Texture2D>(credits.texPath);
       }
       public void LoadStoryBoard(string filename, string music)
       {
         // A story board returns either to the credits or to exploring. The new-game intro is the
         // exception, because the end branch routes the first map to name entry instead.
         if (currentState == CurrentState.Credits)
         {
           oldState = CurrentState.Credits;
         }
         else
         {
           oldState = CurrentState.Explore;
         }
         currentState = CurrentState.StoryBoard;
         storyBoard   = new StoryBoard(filename);
         // Each page texture is loaded from System/Screens, in the order the story board lists
         // them.
         foreach (string loc in storyBoard.texturePaths)
         {
           storyBoard.textures.Add( Content.Load<Texture2D>("System/Screens/" + loc) );
         }
         // The track playing now is saved, and the end branch restores it with a 700 ms input
         // delay.
         storyBoard.oldMusic = sound.bgm.Name;
         sound.PlayMusic( music );
       }
       #endregion Load
   }
}
