/*
 * Tests of the game's rules that drive the shared TheGame fixture. Some tests build a Monkey or a
 * Birds on the game thread and call its Update directly with fixed frame times. Others tap the
 * screen at set coordinates and run frames until a state holds, then check fields, the board file,
 * isolated storage, rendered pixels or printed output. Every test in the "game" collection uses
 * the same running Start, so each one begins from Reset. Standard output is redirected into a
 * StringWriter for the length of each test so that messages the game prints can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using RateItClass;
using Xunit;

namespace Bubble_Gum_Air.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, part by part.
    /// </summary>
    [Collection("game")]
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// The one fixture instance that xUnit shares across the collection; all work on it goes
        /// through On, Frames and Tap so that it runs on the game's own thread.
        /// </summary>
        readonly TheGame game;
        /// <summary>
        /// Captured before the constructor redirects output, so that Dispose can put the real
        /// console back after each test.
        /// </summary>
        readonly TextWriter standard = Console.Out;
        readonly StringWriter console = new StringWriter();

        /// <summary>
        /// xUnit builds a new instance for each test, so this Reset runs before every test. It
        /// leaves a board whose one tab-separated line holds name "player", an empty e-mail and
        /// score 5, as the e-mail test's final line shows.
        /// </summary>
        public RuleTests(TheGame game)
        {
            this.game = game;
            game.Reset("player\t\t5");
            Console.SetOut(console);
        }

        public void Dispose()
        {
            Console.SetOut(standard);
        }

        /// <summary>
        /// A 33 ms frame with zero total time, used wherever a test steps a part by hand.
        /// </summary>
        static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(33));

        /// <summary>
        /// A single touch with id 1 at (400, 240), in whatever state the caller passes.
        /// </summary>
        static TouchCollection Finger(TouchLocationState state)
        {
            return new TouchCollection(new[] { new TouchLocation(1, state, new Vector2(400, 240)) });
        }

        /// <summary>
        /// Built inside On because the content it loads needs the graphics on the game thread.
        /// </summary>
        Monkey NewMonkey()
        {
            return game.On(g => { var m = new Monkey(g); m.LoadContent(g.Content, "480x800/"); return m; });
        }

        /// <summary>
        /// Reads a private list field of the score page by reflection; ranks and names are kept as
        /// strings.
        /// </summary>
        List<string> Column(string name)
        {
            return TheGame.Get<List<string>>(game.On(g => g.scorePage), name);
        }

        [Fact]
        public void Monkey_HeldItRisesEveryFrameWhileTheBubbleGrows_AtTheTopItIsNudgedBackDown()
        {
            Monkey monkey = NewMonkey();
            var sixtieth = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
            monkey.Update(sixtieth, 3, Finger(TouchLocationState.Pressed), false);
            for (int i = 0; i < 11; i++)
                monkey.Update(sixtieth, 3, Finger(TouchLocationState.Moved), false);
            // One press and eleven moves make 12 updates at 4 pixels each, so Y falls from 360 to
            // 360 - 48 = 312.
            Assert.Equal(360 - 12 * 4, monkey.rect_monkey.Y);
            Assert.Equal(3, monkey.frameNumberBubble);
            Assert.False(monkey.isDown);

            // The monkey keeps rising past the top edge. Its top goes above -10 but never above
            // -15 before it is pushed back, and it never leaves the range -15..480.
            int highest = monkey.rect_monkey.Top;
            for (int i = 0; i < 200; i++)
            {
                monkey.Update(sixtieth, 3, Finger(TouchLocationState.Moved), false);
                highest = Math.Min(highest, monkey.rect_monkey.Top);
                Assert.InRange(monkey.rect_monkey.Top, -15, 480);
            }
            Assert.InRange(highest, -15, -10);
        }

        [Fact]
        public void Monkey_DuringAHitAPressDropsIt_TheHitEndsBackOnFrame4()
        {
            Monkey monkey = NewMonkey();
            monkey.Update(frame, 3, Finger(TouchLocationState.Pressed), false);
            monkey.isCollisionWithBird = true;
            // A press while the hit flag is set drops the monkey to the ground at Y 360.
            monkey.Update(frame, 3, Finger(TouchLocationState.Pressed), monkey.isCollisionWithBird);
            Assert.True(monkey.isDown);
            Assert.Equal(360, monkey.rect_monkey.Y);
            // Empty touch collections until the hit ends, with 20 frames at most, so a hit that
            // never ends fails the assertion below instead of looping.
            for (int i = 0; i < 20 && monkey.isCollisionWithBird; i++)
                monkey.Update(frame, 3, new TouchCollection(), monkey.isCollisionWithBird);
            Assert.False(monkey.isCollisionWithBird);
            Assert.Equal(4, TheGame.Get<int>(monkey, "frameCollision"));
        }

        [Fact]
        public void Birds_EnterAtX800AboveY450_MoveDyOver10TimesMsOver10_LeaveLeftOrDeadRight()
        {
            Birds bird = game.On(g => { var b = new Birds("blue", g, -50); b.LoadContent(g.Content, "480x800/"); return b; });
            bird.Update(frame);
            // Each 33 ms update moves this bird 16 pixels left of where it entered, at X 800.
            Assert.Equal(800 - 16, bird.rect_bird.X);
            Assert.InRange(bird.rect_bird.Y, 0, 449);
            bird.Update(frame);
            Assert.Equal(800 - 32, bird.rect_bird.X);

            // isOnScreen keeps a bird whose right edge sits exactly at 0 and drops it one pixel
            // further left. X 801 still counts, so only the left edge is checked, and a dead bird
            // is off screen wherever it is.
            bird.rect_bird.X = -bird.rect_bird.Width;
            Assert.True(bird.isOnScreen());
            bird.rect_bird.X--;
            Assert.False(bird.isOnScreen());
            bird.rect_bird.X = 801;
            Assert.True(bird.isOnScreen());
            bird.isDead = true;
            Assert.False(bird.isOnScreen());
        }

        [Fact]
        public void Start_ABirdThatHitsTheMonkeyTurnsBackAndLeavesWithoutAPoint()
        {
            // Starts a level from the menu; the bird is placed so that it meets the monkey on the
            // next frame.
            game.Tap(400, 200);
            Birds bird = JobTests.AddBird(game, new Rectangle(150, 420, 60, 45));
            game.Frames();
            Assert.True(game.On(g => g.monkey.isCollisionWithBird));
            Assert.False(game.On(g => g.monkey.isCollisionWithBubble));
            Assert.True(bird.isDead);
            Assert.Equal(50, bird.dy);
            // Until runs up to 600 frames; the bird has to fly off to the right without the score
            // changing.
            Assert.True(game.Until(g => !g.birds.Contains(bird)));
            Assert.True(bird.rect_bird.X > 800);
            Assert.Equal(0, game.On(g => g.score));
        }

        [Fact]
        public void Start_ContinueDialogCancelGoesBack_StartNewSubmitsAndPlaysANewLevel()
        {
            // With a game to continue, the start button opens the Continue dialog. A tap at y 390
            // cancels back to the menu with the old score still held.
            game.On(g => { g.continueGame = true; g.score = 8; });
            game.Tap(400, 200);
            game.Tap(400, 390);
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            Assert.Equal(8, game.On(g => g.score));

            game.Tap(400, 200);
            Assert.Equal(Dialog.Continue, game.On(g => g.dialogs.dialog));
            // A tap at y 310 starts over. The held score of 8 is submitted to the board one frame
            // later, replacing the player's 5.
            game.Tap(400, 310);
            Assert.Equal(GameState.Game, game.On(g => g.gameState));
            Assert.Equal(0, game.On(g => g.score));
            Assert.False(game.On(g => g.continueGame));
            game.Frames();
            Assert.Equal("player\t\t8", TheGame.BoardLines()[0]);
        }

        [Fact]
        public void Start_TombstoneRestoresAKeptScoreOnce_ClosingMidLevelKeepsIt()
        {
            // tombstone.txt holds the score as one line. Tombstone reads it into score and deletes
            // the file, so a second call with no file leaves score 2 unchanged.
            using (var writer = new StreamWriter(TheGame.Store.CreateFile("tombstone.txt")))
                writer.WriteLine(23);
            game.On(g => g.Tombstone());
            Assert.Equal(23, game.On(g => g.score));
            Assert.False(TheGame.Store.FileExists("tombstone.txt"));
            game.On(g => { g.score = 2; g.Tombstone(); });
            Assert.Equal(2, game.On(g => g.score));

            // Exiting during a level writes the current score back to tombstone.txt; the file is
            // read after one more frame.
            game.On(g => { g.gameState = GameState.Game; g.score = 17; g.Exit(); });
            game.Frames();
            using (var reader = new StreamReader(TheGame.Store.OpenFile("tombstone.txt", FileMode.Open)))
                Assert.Equal("17", reader.ReadLine());
        }

        [Fact]
        public void Start_KillLevelStartsAFreshLevel()
        {
            game.Tap(400, 200);
            JobTests.AddBird(game, new Rectangle(500, 100, 60, 45));
            Monkey old = game.On(g => g.monkey);
            // kill_level clears every part of a level at once: a new monkey, no birds, score 0,
            // and neither flag set.
            game.On(g => { g.score = 9; g.isDead = g.continueGame = true; g.kill_level(null); });
            Assert.NotSame(old, game.On(g => g.monkey));
            Assert.Empty(game.On(g => g.birds));
            Assert.Equal(0, game.On(g => g.score));
            Assert.False(game.On(g => g.isDead || g.continueGame));
        }

        [Fact]
        public void ScorePage_DownUpAndTopPageThroughTheBoard()
        {
            // Thirty players scoring 99 down to 70. Each step is (x, y, first rank, row count) for
            // one tap on the score page. Pages hold 11 rows, and a further "down" on the last page
            // (ranks 23..30) stays there. A tap at (770, 145) goes up a page and (770, 220) goes
            // back to the top.
            game.Reset(Enumerable.Range(1, 30).Select(i => "user" + i + "\t\t" + (100 - i)).ToArray());
            game.Tap(400, 300);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            foreach (var step in new[] { (770, 370, 12, 11), (770, 370, 23, 8), (770, 370, 23, 8), (770, 145, 12, 11), (770, 220, 1, 11) })
            {
                game.Tap(step.Item1, step.Item2);
                Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
                Assert.Equal(Enumerable.Range(step.Item3, step.Item4).Select(i => i.ToString()), Column("rankList"));
            }
        }

        [Fact]
        public void ScorePage_APlayerWhoseLoginIs27CharactersLongIsHighlighted()
        {
            // The 27-character player scores 50, below the five scores 99..95, so it is the sixth
            // row, index 5.
            game.Reset(new[] { new string('B', 27) + "\t\t50" }.Concat(Enumerable.Range(1, 5).Select(i => "user" + i + "\t\t" + (100 - i))).ToArray());
            game.Tap(400, 300);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            Assert.Equal(new string('B', 27), Column("nameList")[5]);
            Color[] page = game.Render();
            Color orange = new Color(247, 148, 30);
            // Rows start at pixel row 127 and are 24 pixels high on an 800-wide screen. Highlight
            // orange must appear in row 5's band and nowhere above it.
            Assert.Contains(orange, page.Skip((127 + 5 * 24) * 800).Take(24 * 800));
            Assert.DoesNotContain(orange, page.Take((127 + 5 * 24) * 800));
        }

        [Fact]
        public void ScorePage_ABoardThatCantBeReadShowsTheError()
        {
            // With the folder gone every board request fails; the folder is recreated afterwards
            // even if an assertion throws.
            TheGame.WithoutBoardFolder(() =>
            {
                game.Tap(400, 300);
                Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.Error));
            });
            Assert.Contains("Error loading scores table", console.ToString());
        }

        [Fact]
        public void ScorePage_AnEmptyCancelledOrUnchangedNameIsRefused_ACancelledEmailSendsNothing_AnEmailIsSent()
        {
            // After the list loads, a tap at (400, 455) reaches the name and e-mail buttons at x
            // 695. The console stands in for the on-screen keyboard.
            game.Tap(400, 300);
            Assert.True(game.Until(g => g.scorePage.scoreState == ScoreState.List));
            game.Tap(400, 455);
            // An empty line, the end of the input (a cancelled keyboard), the current login.
            foreach (string name in new[] { "\n", "", "player\n" })
            {
                // Cleared so that each Until waits for this attempt's message rather than finding
                // the previous one.
                console.GetStringBuilder().Clear();
                Console.SetIn(new StringReader(name));
                game.Tap(695, 170);
                Assert.True(game.Until(g => console.ToString().Contains("First your must enter your e-mail")));
            }
            // None of the three attempts changed the board line.
            game.Frames(2);
            Assert.Equal("player\t\t5", TheGame.BoardLines()[0]);

            // An empty reader acts as a cancelled keyboard for the e-mail; nothing is sent and the
            // guide closes.
            Console.SetIn(new StringReader(""));
            game.Tap(695, 250);
            Assert.True(game.Until(g => !Guide.IsVisible));
            game.Frames(3);
            Console.SetIn(new StringReader("me@example.org\n"));
            game.Tap(695, 250);
            Assert.True(game.Until(g => TheGame.BoardLines()[0] == "player\tme@example.org\t5"));
            // Exactly one success message, so the cancelled e-mail printed none.
            Assert.Single(Regex.Matches(console.ToString(), "successfully changed"));
        }

        [Fact]
        public void RateIt_TheCountIsKeptSoThePromptComesEverySecondLaunch()
        {
            // The Select is lazy, so the four RateIt objects are created in order while
            // Assert.Equal enumerates them. Each reads the launch count that the one before it
            // stored.
            var shown = Enumerable.Range(0, 4).Select(i => new RateIt().EnabledRateIt());
            Assert.Equal(new[] { false, true, false, true }, shown);
        }

        [Fact]
        public void RateIt_NeverShowStopsIt_SkipAndBackOnlyCloseIt()
        {
            // Two calls at most, since the prompt only comes on every second count.
            Assert.True(game.On(g => g.rateIt.EnabledRateIt() || g.rateIt.EnabledRateIt()));
            game.Tap(400, 350);
            Assert.False(game.On(g => g.rateIt.showRateIt));
            // The non-short-circuit | makes both Touchs calls run; with no touches neither reopens
            // the prompt.
            Assert.False(game.On(g => g.rateIt.Touchs(new TouchCollection()) | g.rateIt.Touchs(new TouchCollection())));
            Assert.False(game.On(g => g.rateIt.showRateIt));

            Assert.True(game.On(g => g.rateIt.EnabledRateIt() || g.rateIt.EnabledRateIt()));
            // Back only closes the prompt: the game stays on the menu and never-show is not set.
            game.Back();
            Assert.False(game.On(g => g.rateIt.showRateIt));
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
            Assert.False(game.On(g => g.rateIt.NeverShow));

            Assert.True(game.On(g => g.rateIt.EnabledRateIt() || g.rateIt.EnabledRateIt()));
            game.Tap(400, 260);
            Assert.True(game.On(g => g.rateIt.NeverShow));
            // | again forces two fresh launches, so both counts are checked after never-show is
            // stored.
            Assert.False(new RateIt().EnabledRateIt() | new RateIt().EnabledRateIt());
        }

        [Fact]
        public void ButtonList_DraggingOutCancels_ThePressedImageLastsOneFrame()
        {
            game.Touch(TouchLocationState.Pressed, 400, 200);
            game.Frames();
            // After the press frame the button pixel at (400, 200) is drawn in the pressed colour.
            Assert.Equal(new Color(230, 81, 0), game.Render()[200 * 800 + 400]);
            game.Touch(TouchLocationState.Moved, 100, 100);
            // Render runs its own Update, so the move off the button is seen and the normal colour
            // is back.
            Assert.Equal(new Color(255, 152, 0), game.Render()[200 * 800 + 400]);
            // Releasing away from the button leaves the game on the menu.
            game.Touch(TouchLocationState.Released, 100, 100);
            game.Frames();
            Assert.Equal(GameState.Menu, game.On(g => g.gameState));
        }
    }
}
