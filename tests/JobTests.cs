/*
 * Plays the game through one shared TheGame instance of the xUnit "game" collection. Each test
 * first resets the leaderboard file to the lines player 5 and rival 9, where the first line is the
 * session user. The tests drive the game with taps, touches and Back presses, advance it with
 * Frames or Until, read its state inside On, and check pixels from Render at index y × 800 + x.
 * AddBird and OnTheBubble put birds exactly where a collision must or must not happen. Because the
 * game object outlives each test, a test restores what it changes, such as console streams, event
 * handlers and resting fingers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bubble_Gum_Air.BackGround;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bubble_Gum_Air.Tests
{
    /// <summary>
    /// One test a job of the game, played through the running Start.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        readonly TheGame game;

        /// <summary>
        /// xUnit builds a new JobTests for each test, so this Reset runs before every test.
        /// </summary>
        public JobTests(TheGame game)
        {
            this.game = game;
            game.Reset("player\t\t5", "rival\t\t9");
        }

        /// <summary>
        /// Builds the bird on the game's side through On, places it at the given rectangle and adds
        /// it to the level. The bird is returned so a test can follow it.
        /// </summary>
        internal static Birds AddBird(TheGame game, Rectangle at)
        {
            return game.On(g =>
            {
                Birds bird = new Birds("red", g, -50);
                bird.LoadContent(g.Content, "480x800/");
                bird.Update(new GameTime());
                bird.rect_bird = at;
                g.birds.Add(bird);
                return bird;
            });
        }

        /// <summary>
        /// A bird over the upper part of the bubble of a monkey at rest.
        /// </summary>
        internal static Rectangle OnTheBubble = new Rectangle(176, 300, 60, 45);

        /// <summary>
        /// Reads MonoGame's internal static collection of playing sound instances by reflection.
        /// Its count grows by one each time a sound starts.
        /// </summary>
        static int SoundsPlaying()
        {
            var playing = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
                .GetField("_playingInstances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return ((System.Collections.ICollection)playing).Count;
        }

        [Fact]
        public void Start_OpensAt800x480OnTheMenuWithPlayAndScores()
        {
            Assert.Equal(new Rectangle(0, 0, 800, 480), game.On(g => g.GraphicsDevice.Viewport.Bounds));
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            game.Frames();
            Color[] menu = game.Render();
            // Index 200 × 800 + 400 is the pixel at (400, 200), the point later taps use for Play.
            // The next check looks at (400, 300), where the taps for Scores land.
            Assert.Equal(new Color(255, 152, 0), menu[200 * 800 + 400]);
            Assert.Equal(new Color(139, 195, 74), menu[300 * 800 + 400]);
        }

        [Fact]
        public void Fly_PressLiftsAndBlowsTheBubble_LettingGoFallsAndShrinksIt()
        {
            game.Tap(400, 200);
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            // The finger stays down for 15 frames, during which the monkey's bottom must stay
            // between 0 and 430.
            game.Touch(TouchLocationState.Pressed, 400, 240);
            game.Frames(15);
            Assert.InRange(game.On(g => g.monkey.rect_monkey.Bottom), 0, 480 - 50);
            Assert.Equal(3, game.On(g => g.monkey.frameNumberBubble));

            game.Touch(TouchLocationState.Released, 400, 240);
            // After the release, Until waits for the monkey to come back to the bottom edge with
            // bubble frame 0.
            Assert.True(game.Until(g => g.monkey.rect_monkey.Bottom == 480 && g.monkey.frameNumberBubble == 0));
        }

        [Fact]
        public void Birds_OfTheFourColoursEnterOnTheRightAndFlyLeft()
        {
            game.Tap(400, 200);
            // The first bird needs 1500 ms of play, so Until waits for it.
            Assert.True(game.Until(g => g.birds.Count > 0));
            Birds bird = game.On(g => g.birds[0]);
            Assert.Contains(bird.birdColor, new[] { "blue", "green", "red", "violet" });
            int x = bird.rect_bird.X;
            Assert.InRange(x, 700, 799);
            game.Frames(3);
            Assert.True(bird.rect_bird.X < x);
        }

        [Fact]
        public void CollisionsAndScore_ADodgedBirdScores_AMonkeyHitPlaysTheHit_ABubbleHitEndsTheGameWithTheScore()
        {
            game.Tap(400, 200);
            // This bird spans x -70 to -10, wholly left of the screen, so one frame removes it
            // alive and scores 1.
            Birds dodged = AddBird(game, new Rectangle(-70, 100, 60, 45));
            game.Frames();
            Assert.Equal(1, game.On(g => g.score));
            Assert.DoesNotContain(dodged, game.On(g => g.birds.ToList()));

            // Placed low, at y 420 to 465, this bird reaches the monkey but not the bubble.
            AddBird(game, new Rectangle(150, 420, 60, 45));
            game.Frames();
            Assert.True(game.On(g => g.monkey.isCollisionWithBird && !g.monkey.isCollisionWithBubble));

            Birds hit = AddBird(game, OnTheBubble);
            game.Frames();
            Assert.True(game.On(g => g.monkey.isCollisionWithBubble));
            Assert.True(hit.isDead);
            // The End dialog opens only after the burst monkey has fallen to y 480 or lower, which
            // takes many frames.
            Assert.True(game.Until(g => g.gameState == GameState.Dialog));
            Assert.Equal(Dialog.End, game.On(g => g.dialogs.dialog));
            Assert.True(game.On(g => g.isDead));
            game.Frames();
            Assert.Equal(1, game.On(g => g.dialogs.score));
            Assert.True(game.On(g => g.monkey.rect_monkey.Top) >= 480);
        }

        [Fact]
        public void EndDialog_ReplaySubmitsAndPlaysANewLevel_MenuSubmitsAndGoesBack()
        {
            // Sets up the End dialog directly. The tap at (400, 285) is Replay, which starts a new
            // level with score 0.
            game.On(g => { g.score = 12; g.dialogs.dialog = Dialog.End; g.gameState = GameState.Dialog; });
            game.Tap(400, 285);
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            Assert.Equal(0, game.On(g => g.score));
            game.Frames();
            // One more frame lets the client finish the submission. 12 beats the player's old best
            // of 5, so the first board line becomes 12.
            Assert.Equal("player\t\t12", TheGame.BoardLines()[0]);

            game.On(g => { g.score = 20; g.dialogs.dialog = Dialog.End; g.gameState = GameState.Dialog; });
            game.Tap(400, 380);
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            game.Frames();
            Assert.Equal("player\t\t20", TheGame.BoardLines()[0]);
        }

        [Fact]
        public void ScoreSubmission_AFailedRequestKeepsTheScoreInScoresTxt_AfterMenuOrReplay()
        {
            TheGame.WithoutBoardFolder(() =>
            {
                // Menu twice, then Replay.
                foreach (var press in new[] { (31, 380), (17, 380), (8, 285) })
                {
                    // Each End dialog press submits its score while the board can't be written.
                    // The test waits until scores.txt holds that score followed by a 0 line.
                    game.On(g => { g.score = press.Item1; g.dialogs.dialog = Dialog.End; g.gameState = GameState.Dialog; });
                    game.Tap(400, press.Item2);
                    Assert.True(game.Until(g => ScoresTxt() == press.Item1 + "\n0\n"));
                }
                game.Frames(3);
            });
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            // The last press was Replay, so play goes on, and scores.txt still holds 8.
            Assert.Equal("8\n0\n", ScoresTxt());
        }

        /// <summary>
        /// Returns null when the store has no scores.txt.
        /// </summary>
        static string ScoresTxt()
        {
            if (!TheGame.Store.FileExists("scores.txt"))
                return null;
            using (var reader = new StreamReader(TheGame.Store.OpenFile("scores.txt", FileMode.Open)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void PauseDialog_ResumePlaysOn_MenuSubmitsAndKeepsTheLevel()
        {
            game.Tap(400, 200);
            game.On(g => g.score = 14);
            Monkey monkey = game.On(g => g.monkey);
            // Back during play opens the Back dialog. The tap at (400, 245) resumes play.
            game.Back();
            Assert.Equal(Dialog.Back, game.On(g => g.dialogs.dialog));
            game.Tap(400, 245);
            Assert.Equal(GameState.Game, game.On(g => g.gameState));

            game.Back();
            game.Tap(400, 360);
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            // Menu from the pause keeps the level: continueGame is set and the same Monkey
            // instance remains.
            Assert.True(game.On(g => g.continueGame));
            Assert.Same(monkey, game.On(g => g.monkey));
            // Two frames give the client's Update time to finish the submission, which never
            // finishes in the frame that queued it.
            game.Frames(2);
            Assert.Equal("player\t\t14", TheGame.BoardLines()[0]);
        }

        [Fact]
        public void ContinueDialog_ContinuePlaysOnTheKeptLevel()
        {
            // With continueGame set directly, Play opens the Continue dialog. Continue plays on
            // without kill_level, so the score 6 stays.
            game.On(g => { g.continueGame = true; g.score = 6; });
            game.Tap(400, 200);
            Assert.Equal(Dialog.Continue, game.On(g => g.dialogs.dialog));
            game.Tap(400, 230);
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            Assert.Equal(6, game.On(g => g.score));
        }

        [Fact]
        public void QuitDialog_NoReturnsToTheMenu_YesClosesTheGame()
        {
            game.Back();
            Assert.Equal(Dialog.Quit, game.On(g => g.dialogs.dialog));
            // (515, 330) is No and (285, 330) is Yes in the Quit dialog.
            game.Tap(515, 330);
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));

            bool closed = false;
            // The handler only records the close. It is removed again because the game object
            // outlives this test.
            EventHandler<ExitingEventArgs> exiting = (sender, e) => closed = true;
            game.On(g => g.Exiting += exiting);
            game.Back();
            game.Tap(285, 330);
            game.On(g => g.Exiting -= exiting);
            Assert.True(closed);
        }

        [Fact]
        public void ScorePage_LoadsElevenRowsAndHighlightsThePlayer()
        {
            // Thirty users: player with 5, and user1 to user29 with 99 down to 71. The player
            // therefore ranks 30th.
            game.Reset(new[] { "player\t\t5" }.Concat(Enumerable.Range(1, 29).Select(i => "user" + i + "\t\t" + (100 - i))).ToArray());
            game.Tap(400, 300);
            Assert.Equal(ScoreState.Loading, game.On(g => g.scorePage.scoreState));
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            List<string> names = TheGame.Get<List<string>>(game.On(g => g.scorePage), "nameList");
            Assert.Equal(Enumerable.Range(1, 11).Select(i => "user" + i), names);

            // A load of 11 rows around a user at index 29 gives offset max(0, min(29 − 5, 30 −
            // 11)) = 19, so ranks 20 to 30 with the player in row 10. names still refers to the
            // list read earlier.
            game.Tap(770, 295);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            Assert.Equal("player", names[10]);
            Assert.Equal("30", TheGame.Get<List<string>>(game.On(g => g.scorePage), "rankList")[10]);
            Color[] page = game.Render();
            Color orange = new Color(247, 148, 30);
            // Rows are 24 pixels tall from y 127, so row 10 spans y 367 to 390. The orange
            // highlight must appear there and nowhere above it.
            Assert.Contains(orange, page.Skip((127 + 10 * 24) * 800).Take(24 * 800));
            Assert.DoesNotContain(orange, page.Take((127 + 10 * 24) * 800));

            game.Tap(60, 40);
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
        }

        [Fact]
        public void ProfilePopup_ChangeNameReadsTheKeyboardAndShowsOnTheBoard()
        {
            game.Tap(400, 300);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            game.Tap(400, 455);
            Assert.Equal(ScoreState.Popup, game.On(g => g.scorePage.scoreState));

            // The keyboard input reads this line from standard input as the new login. The board
            // keeps the player's best of 5 when the login changes.
            Console.SetIn(new StringReader("Monkey King\n"));
            game.Tap(695, 170);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List && TheGame.BoardLines()[0] == "Monkey King\t\t5"));
            Assert.Contains("Monkey King", TheGame.Get<List<string>>(game.On(g => g.scorePage), "nameList"));
        }

        [Fact]
        public void RateIt_SecondLaunchCoversTheMenu_RateOpensTheStoreAndStopsIt()
        {
            // || calls EnabledRateIt a second time only when the first call returns false.
            Assert.True(game.On(g => g.rateIt.EnabledRateIt() || g.rateIt.EnabledRateIt()));
            Assert.Equal(new Color(255, 245, 157), game.Render()[5]);

            var console = new StringWriter();
            TextWriter standard = Console.Out;
            // Standard output is captured, because the store's review page only prints a line
            // there.
            Console.SetOut(console);
            game.Tap(400, 170);
            Console.SetOut(standard);
            Assert.Contains("Store: review page", console.ToString());
            Assert.False(game.On(g => g.rateIt.showRateIt));
            Assert.True(game.On(g => g.rateIt.NeverShow));
            // | makes both calls run, and both must now return false.
            Assert.False(game.On(g => g.rateIt.EnabledRateIt() | g.rateIt.EnabledRateIt()));
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
        }

        [Fact]
        public void Sounds_ClickOnAButton_GameOverOncePerBurst()
        {
            // Ten frames run before counting, so the Click sound is the only new one the tap adds.
            game.Frames(10);
            int before = SoundsPlaying();
            game.Tap(400, 200);
            Assert.Equal(before + 1, SoundsPlaying());

            AddBird(game, OnTheBubble);
            Assert.True(game.Until(g => !g.monkey.audioMonkey));
            Assert.True(game.On(g => g.monkey.rect_monkey.Left) >= 250);
        }

        [Fact]
        public void ButtonList_ShowsThePressedImageUnderTheFinger_ActsOnRelease_WhileAnotherFingerRests()
        {
            // A second finger, id 2, rests at (100, 100). It must neither block the Play press nor
            // press anything itself.
            game.Touch(TouchLocationState.Pressed, 100, 100, 2);
            game.Touch(TouchLocationState.Pressed, 400, 200);
            game.Frames();
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            Assert.Equal(new Color(230, 81, 0), game.Render()[200 * 800 + 400]);
            game.Touch(TouchLocationState.Released, 400, 200);
            game.Frames();
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            // The resting finger is released so later tests start without it.
            game.Touch(TouchLocationState.Released, 100, 100, 2);
            game.Frames();
        }

        [Fact]
        public void Clouds_AreDrawnBehindTheLevelAtTheirScaleAndDrift()
        {
            game.Tap(400, 200);
            // The second cloud has scale 0.7, so it drifts 0.7 pixels a frame. Ten frames take it
            // from x 300 to 293.
            SpriteCloud cloud = game.On(g => g.clouds[1]);
            game.On(g => cloud.Position = new Vector2(300, 100));
            Color[] level = game.Render();
            Color white = new Color(245, 245, 245);
            Assert.Equal(white, level[160 * 800 + 430]);
            Assert.NotEqual(white, level[180 * 800 + 450]);
            game.Frames(10);
            Assert.True(cloud.Position.X < 300);
        }

        [Fact]
        public void ScoresClass_SortsHigherScoresFirst()
        {
            var scores = new List<ScoresClass> { new ScoresClass { score = 3 }, new ScoresClass { score = 9 }, new ScoresClass { score = 5 } };
            // Sort uses ScoresClass's own comparison, which must put higher scores first.
            scores.Sort();
            Assert.Equal(new[] { 9, 5, 3 }, scores.Select(s => s.score));
        }
    }
}
