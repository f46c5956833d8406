/*
 * Runs the whole game loop. Each frame, Update first turns the mouse into touch input and reads
 * the Back key once, then dispatches on gameState to the menu, the level, a dialog or the score
 * page. Draw renders the matching screen, with a dialog drawn over the level or the menu behind
 * it. A level spawns a bird of random colour every 1.5 seconds, scores a point for each live bird
 * that leaves the screen, and ends once the bubble is burst and the monkey has fallen out of view.
 * On exit, the score of an unfinished level goes to isolated storage, and LoadContent reads it
 * back at the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Bubble_Gum_Air.BackGround;
using ButtonListClass;
using RateItClass;
using Scoreloop.CoreSocial.API;
using SoundSwitcherClass;

namespace Bubble_Gum_Air
{
    enum GameState { Menu, Game, Dialog, Score }

    /// <summary>
    /// End and Back are drawn over the level, while Quit and Continue are drawn over the menu.
    /// </summary>
    enum Dialog { Quit, End, Continue, Back }

    /// <summary>
    /// The tests wait for the score page to go from Loading back to List once a leaderboard request
    /// has finished.
    /// </summary>
    enum ScoreState { List, Loading, Popup, Error }

    /// <summary>
    /// The game: the menu, the level, the dialogs, the score page and the rate prompt. gameState
    /// picks which of them Update and Draw run.
    /// </summary>
    class Start : Game
    {
        /// <summary>
        /// The back buffer size, also used as the point where clouds wrap on the right and as the
        /// depth the monkey must fall below for the level to end.
        /// </summary>
        public int width = 800, height = 480;
        public GameState gameState;
        /// <summary>
        /// continueGame is set from the kept file at start and cleared by kill_level and by game
        /// over, and it makes Play open the Continue dialog.
        /// </summary>
        public bool continueGame, isDead;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Prefix of every content asset path.
        /// </summary>
        string resolution = "480x800/";
        /// <summary>
        /// Added to Components, so base.Update runs its Update, which is where queued leaderboard
        /// requests finish.
        /// </summary>
        ScoreloopClient slClient;
        internal Diallogs dialogs;
        internal ScorePage scorePage;
        internal RateIt rateIt;
        Texture2D menu_bg, game_bg;

        internal Monkey monkey;
        internal List<Birds> birds = new List<Birds>();
        internal List<SpriteCloud> clouds = new List<SpriteCloud>();
        /// <summary>
        /// One of these is picked at random for each new bird.
        /// </summary>
        string[] birdColors = { "blue", "green", "red", "violet" };
        Random rand = new Random();
        internal int score;
        /// <summary>
        /// Milliseconds between birds. At 16 ms a frame, the 94th frame reaches 1504, which is past
        /// 1500, so a bird spawns and the count restarts at 0.
        /// </summary>
        int timeElapsedBird, timeForBird = 1500;

        /// <summary>
        /// The score of a level left unfinished when the game closed, kept until it is restored.
        /// </summary>
        const string tombstoneFile = "tombstone.txt";

        /// <summary>
        /// Whether Back was down last frame, so a held key counts only once.
        /// </summary>
        bool backDown;
        MouseState lastMouse;

        /// <summary>
        /// MonoGame's desktop build hands the mouse to no touch panel, so Update hands it over as
        /// the mouse touch point, which TouchPanel.EnableMouseTouchPoint lets through.
        /// </summary>
        internal static MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        /// <summary>
        /// The back buffer size must be set here, before the graphics device is created.
        /// </summary>
        public Start()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            slClient = new ScoreloopClient(this);
            Components.Add(slClient);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Lets the mouse events that MouseAsTouch adds reach TouchPanel.GetState.
            TouchPanel.EnableMouseTouchPoint = true;

            SoundSwitcher.Add("Content/Sounds/Click.wav", "Click");
            SoundSwitcher.Add("Content/Sounds/GameOver.wav", "GameOver");

            dialogs = new Diallogs(this, resolution, slClient);
            dialogs.LoadContent(Content);
            scorePage = new ScorePage(this, slClient, graphics);
            scorePage.LoadContent(Content, resolution);

            menu_bg = Content.Load<Texture2D>(resolution + "Menu/menu_bg");
            game_bg = Content.Load<Texture2D>(resolution + "Game/game_bg");
            // "Play" and "Scores" are the keys that Update and DrawMenu use to hit-test and draw
            // these buttons.
            ButtonList.Add(Content, resolution + "Menu/play_0", resolution + "Menu/play_1", "Play", new Vector2(310, 170));
            ButtonList.Add(Content, resolution + "Menu/scores_0", resolution + "Menu/scores_1", "Scores", new Vector2(310, 270));

            // Three clouds, each smaller, lower and slower than the one before.
            for (int i = 0; i < 3; i++)
            {
                SpriteCloud cloud = new SpriteCloud();
                // The scales are 1, 0.7 and 0.4, and UpdateLevel also uses each scale as the
                // cloud's leftward drift in pixels a frame.
                cloud.Scale = 1f - i * 0.3f;
                // The clouds start at x 0, 300 and 600 and at y 20, 110 and 200.
                cloud.Position = new Vector2(i * 300, 20 + i * 90);
                cloud.LoadContent(Content, resolution + "Game/cloud");
                clouds.Add(cloud);
            }

            rateIt = new RateIt();
            rateIt.LoadContent(Content, resolution + "RateIt/rate_bg",
                resolution + "RateIt/rate_0", resolution + "RateIt/rate_1", new Vector2(310, 140),
                resolution + "RateIt/nevershow_0", resolution + "RateIt/nevershow_1", new Vector2(310, 230),
                resolution + "RateIt/skip_0", resolution + "RateIt/skip_1", new Vector2(310, 320));
            rateIt.EnabledRateIt();

            // kill_level runs first because it sets score to 0 and clears continueGame. Only after
            // that can continueGame be set from the file and Tombstone put the kept score back.
            // kill_level ignores its gameTime, so null is fine here.
            kill_level(null);
            // A level kept by the last run can be continued, and its score is restored at once.
            continueGame = IsolatedStorageFile.GetUserStoreForApplication().FileExists(tombstoneFile);
            Tombstone();
        }

        /// <summary>
        /// Starts a new level: a fresh monkey, no birds and score 0.
        /// </summary>
        public void kill_level(GameTime gameTime)
        {
            // Each level gets a newly loaded monkey, so the tests can tell a kept level by the
            // same Monkey instance.
            monkey = new Monkey(this);
            monkey.LoadContent(Content, resolution);
            birds.Clear();
            score = 0;
            timeElapsedBird = 0;
            isDead = false;
            // Clearing this means an exit from the menu deletes the kept file, unless a later
            // pause keeps the level again.
            continueGame = false;
        }

        /// <summary>
        /// Restores the score of the level that the last run left unfinished and deletes the file;
        /// with no file the level stays as it is.
        /// </summary>
        public void Tombstone()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(tombstoneFile))
                return;

            using (StreamReader sr = new StreamReader(store.OpenFile(tombstoneFile, FileMode.Open)))
            {
                // The file holds one line. An empty file gives a null line, which Convert.ToInt32
                // turns into 0.
                score = Convert.ToInt32(sr.ReadLine());
            }
            // Deleting the file makes the score restore only once. OnExiting writes it again if
            // the level is still unfinished at the next exit.
            store.DeleteFile(tombstoneFile);
        }

        /// <summary>
        /// A level being played, paused or left to be continued is kept for the next run.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // A level is kept in three cases: it was already kept to continue, it is being played,
            // or it is paused under the Back dialog. Exiting from the menu with nothing kept, or
            // from the End dialog, deletes any old file.
            if (continueGame || gameState == GameState.Game || (gameState == GameState.Dialog && dialogs.dialog == Dialog.Back))
            {
                using (StreamWriter sw = new StreamWriter(store.CreateFile(tombstoneFile)))
                {
                    sw.WriteLine(score);
                }
            }
            else if (store.FileExists(tombstoneFile))
            {
                store.DeleteFile(tombstoneFile);
            }
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// The dialog is set before the state switches, because Draw reads dialogs.dialog to choose
        /// the backdrop.
        /// </summary>
        void ShowDialog(Dialog dialog)
        {
            dialogs.dialog = dialog;
            gameState = GameState.Dialog;
        }

        /// <summary>
        /// True only on the frame the Back key (Escape, or a game pad's Back) goes down.
        /// </summary>
        bool BackPressed()
        {
            bool down = Keyboard.GetState().IsKeyDown(Keys.Escape) ||
                GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed;
            // Edge detection: for the frames down, down, up it returns true, false, false. Update
            // calls it exactly once a frame, and a second call in the same frame would always
            // return false.
            bool pressed = down && !backDown;
            backDown = down;
            return pressed;
        }

        /// <summary>
        /// Feeds the left button as touch id 0: a press becomes Pressed, a held and moving button
        /// becomes Moved, and letting go becomes Released. A button held still sends nothing.
        /// </summary>
        void MouseAsTouch()
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed,
                 wasDown = lastMouse.LeftButton == ButtonState.Pressed;
            if (down != wasDown || (down && mouse.Position != lastMouse.Position))
            {
                // When wasDown is false the condition above forces down to be true, so this is a
                // fresh press. Otherwise the button was already down and either moved or was let
                // go.
                addTouch.Invoke(null, new object[] { 0, !wasDown ? TouchLocationState.Pressed :
                    down ? TouchLocationState.Moved : TouchLocationState.Released, new Vector2(mouse.X, mouse.Y), true });
            }
            lastMouse = mouse;
        }

        protected override void Update(GameTime gameTime)
        {
            // The mouse is fed in before any TouchPanel.GetState call, so this frame's touches
            // already include it.
            MouseAsTouch();
            bool back = BackPressed();

            switch (gameState)
            {
                case GameState.Menu:
                    // The touch panel is read once a frame: each read ages its touches.
                    TouchCollection touches = TouchPanel.GetState();
                    // doCloseRateItScreen is called only when Back went down. When it returns
                    // true, Back does not open the Quit dialog and the frame goes on down the
                    // chain.
                    if (back && !rateIt.doCloseRateItScreen())
                    {
                        ShowDialog(Dialog.Quit);
                    }
                    else if (rateIt.showRateIt)
                    {
                        // While the rate prompt shows, the touches go only to it, so Play and
                        // Scores can't be pressed underneath.
                        rateIt.Touchs(touches);
                    }
                    else if (ButtonList.TouchButton(touches, "Play"))
                    {
                        SoundSwitcher.playSound("Click");
                        // A kept level is offered to continue instead of being thrown away by
                        // kill_level.
                        if (continueGame)
                        {
                            ShowDialog(Dialog.Continue);
                        }
                        else
                        {
                            kill_level(gameTime);
                            gameState = GameState.Game;
                        }
                    }
                    else if (ButtonList.TouchButton(touches, "Scores"))
                    {
                        SoundSwitcher.playSound("Click");
                        scorePage.PrepareScores();
                        gameState = GameState.Score;
                    }
                    break;
                case GameState.Game:
                    // Back pauses play under the Back dialog, and the level is not updated in that
                    // frame.
                    if (back)
                        ShowDialog(Dialog.Back);
                    else
                        UpdateLevel(gameTime);
                    break;
                case GameState.Dialog:
                    // The score goes to the dialogs, which the tests read back as dialogs.score.
                    dialogs.Update(gameTime, score);
                    break;
                case GameState.Score:
                    if (back)
                        gameState = GameState.Menu;
                    else
                        scorePage.Update(gameTime);
                    break;
            }

            // This updates the components, including the leaderboard client, so requests queued in
            // earlier frames finish here.
            base.Update(gameTime);
        }

        void UpdateLevel(GameTime gameTime)
        {
            // Clouds drift left, the smaller ones slower, and come back on the right.
            foreach (SpriteCloud cloud in clouds)
            {
                // Clouds drift at 1, 0.7 and 0.4 pixels a frame. A cloud that is wholly past the
                // left edge reappears at x 800.
                cloud.Position.X -= cloud.Scale;
                if (cloud.Position.X < -cloud.Size.Width)
                    cloud.Position.X = width;
            }

            timeElapsedBird += gameTime.ElapsedGameTime.Milliseconds;
            if (timeElapsedBird > timeForBird)
            {
                // rand.Next(4) gives an index from 0 to 3.
                Birds bird = new Birds(birdColors[rand.Next(birdColors.Length)], this, -50);
                bird.LoadContent(Content, resolution);
                birds.Add(bird);
                timeElapsedBird = 0;
            }

            // This is the only touch read in the Game state, so touches age once a frame here as
            // well.
            monkey.Update(gameTime, 3, TouchPanel.GetState(), monkey.isCollisionWithBird);

            // The loop runs backwards so that RemoveAt does not shift a bird that has not been
            // checked yet.
            for (int i = birds.Count - 1; i >= 0; i--)
            {
                Birds bird = birds[i];
                bird.Update(gameTime);
                // A live bird that hits the bubble bursts it, one that hits the monkey plays its
                // hit; either way the bird is dead and turns back.
                if (!bird.isDead)
                {
                    // The bubble is tested first, so a bird overlapping both the bubble and the
                    // monkey bursts the bubble.
                    if (bird.bounding_rect_bird.Intersects(monkey.bounding_rect_bubble))
                        monkey.isCollisionWithBubble = bird.isDead = true;
                    else if (bird.bounding_rect_bird.Intersects(monkey.bounding_rect_monkey))
                        monkey.isCollisionWithBird = bird.isDead = true;
                    if (bird.isDead)
                        bird.dy = -bird.dy;
                }
                // A bird is removed once isOnScreen returns false. Dead birds leave without
                // scoring.
                if (!bird.isOnScreen())
                {
                    // A live bird that flew past scores a point.
                    if (!bird.isDead)
                        score++;
                    birds.RemoveAt(i);
                }
            }

            // The game is over once the burst monkey has fallen below the screen.
            if (monkey.isCollisionWithBubble && monkey.rect_monkey.Top >= height)
            {
                isDead = true;
                // With continueGame false and the state set to the End dialog, exiting now deletes
                // the kept file.
                continueGame = false;
                ShowDialog(Dialog.End);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);
            spriteBatch.Begin();
            switch (gameState)
            {
                case GameState.Menu:
                    DrawMenu();
                    break;
                case GameState.Game:
                    DrawLevel();
                    break;
                case GameState.Dialog:
                    // The dialog is drawn last, inside the same sprite batch, so it lies on top of
                    // its backdrop.
                    if (dialogs.dialog == Dialog.End || dialogs.dialog == Dialog.Back)
                        DrawLevel();
                    else
                        DrawMenu();
                    dialogs.Draw(spriteBatch);
                    break;
                case GameState.Score:
                    scorePage.Draw(spriteBatch);
                    break;
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        void DrawMenu()
        {
            spriteBatch.Draw(menu_bg, Vector2.Zero, Color.White);
            ButtonList.Draw(spriteBatch, "Play");
            ButtonList.Draw(spriteBatch, "Scores");
            // Drawn after the buttons, so the rate prompt lies on top of them.
            rateIt.Draw(spriteBatch);
        }

        void DrawLevel()
        {
            // Painter's order: background, then clouds, birds and finally the monkey on top.
            spriteBatch.Draw(game_bg, Vector2.Zero, Color.White);
            foreach (SpriteCloud cloud in clouds)
                cloud.Draw(spriteBatch);
            foreach (Birds bird in birds)
                bird.Draw(spriteBatch);
            monkey.Draw(spriteBatch);
        }
    }

    static class Program
    {
        static void Main()
        {
            // using disposes the game once Run returns.
            using (Start game = new Start())
            {
                game.Run();
            }
        }
    }
}
