/*
 * Holds a type for ordering scores and the handler for the in-game dialogs. In LoadContent,
 * Diallogs adds every dialog's buttons by name to the shared ButtonListClass.ButtonList. The
 * dialog field then chooses which set Update polls and Draw shows. The button handlers change
 * st.gameState, reset or save the game through st, and send the score to the Scoreloop service. A
 * failed send is written to isolated storage.
 */
using System;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Bubble_Gum_Air
{
    /// <summary>
    /// Orders instances by score from high to low, so List.Sort puts the highest score first:
    /// scores 10 and 30 sort to 30, 10.
    /// </summary>
    class ScoresClass:IComparable
    {

        public ScoresClass()
        {
            
        }
        public int score { get; set; }

        public Vector2 vector { get; set; }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // obj must be a ScoresClass. Any other type throws InvalidCastException, and null
            // passes the cast but then throws NullReferenceException at sc.score.
            ScoresClass sc = (ScoresClass)obj;
            
            if (score > sc.score)
            {
                return -1;
            }

            if (score < sc.score)
            {
                return 1;
            }

            return 0;

        }

        #endregion

       
    }
    
    class Diallogs
    {
        bool pressMenu,pressResume,pressMenuBack,pressReplay,pressYes,pressNo,pressStartNew,pressCancel,pressContinueGame;
        Start st;
        /// <summary>
        /// Selects the dialog that Update handles and Draw shows. A value outside the four cases
        /// below shows and polls nothing.
        /// </summary>
        public Dialog dialog;
        string resolution;
        /// <summary>
        /// The last score passed to Update. The End, Continue and Back handlers submit it, and the
        /// End dialog draws it as digits.
        /// </summary>
        public int score;
        Scoreloop.CoreSocial.API.ScoreloopClient slClient;

        /// <summary>
        /// Both handlers run when the request completes, so ScoreSubmitted reads st.gameState at
        /// that later time, not at the time of the call.
        /// </summary>
        public void SubmitScore(double sc1, double sc2)
        {
            // A new controller and new handlers are made for each call, so every submission
            // reports on its own.
            var controller = slClient.CreateScoreController(); // creates a score controller

            // set up event-handlers
            controller.RequestFailed +=
             (sender, e) =>
             {
                 // A failed score is always kept on the device. Create replaces a scores.txt kept
                 // from an earlier failure, so the file always holds the latest failed score.
                 using (var storeFile = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("scores.txt", FileMode.Create))
                 using (var sw = new StreamWriter(storeFile))
                 {
                     // sc1 and sc2 are written one per line.
                     sw.WriteLine(sc1);
                     sw.WriteLine(sc2);
                 }
             };

            controller.ScoreSubmitted +=
             (sender, e) =>
             {
                  // Only GameState.Menu is matched, and that case does nothing.
                  switch(st.gameState)
                     {
                         case GameState.Menu:
                        break;
                     }
                };
            var score = controller.CreateScore(sc1, sc2, 0);
            controller.Submit(score);
        }

        /// <summary>
        /// resolution is put in front of every asset path except the digit images.
        /// </summary>
        public Diallogs(Start start,string resolution, Scoreloop.CoreSocial.API.ScoreloopClient slClient)
        {
            this.resolution = resolution;
            this.st = start;
            this.slClient = slClient;
        }
        /// <summary>
        /// Leaves resolution and slClient null. Because joining null to a string yields the string
        /// alone, resolution then adds nothing to the asset paths in LoadContent.
        /// </summary>
        public Diallogs(Start start)
        {
            this.st = start;
        }
        
        /// <summary>
        /// In this class, only the MenuBack handler sets it, clearing it along with st.isDead.
        /// </summary>
        internal bool isCollisionWithBubble;

        Texture2D  continue_bg ,
                                   pause_bg,
                                   end_bg,
                                   quit_bg,
                                   
                                    cancel_0,
                                    cancel_1,
                                    continueGame_0,
                                    continueGame_1,
                                    startNew_0,
                                    startNew_1,
                                    replay_0,
                                    replay_1,
                                    menu_0,
                                    menu_1,
                                    yes_0,yes_1,no_0,no_1,
                                    resume_0,resume_1;

        Texture2D[] cells;
        /// <summary>
        /// Must run before Draw, and before Update polls the buttons by name. Menu and MenuBack
        /// share textures but sit at different positions.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {

            continue_bg=Content.Load<Texture2D>(resolution+"Dialogs/Continue/continue_bg");
            quit_bg = Content.Load<Texture2D>(resolution + "Dialogs/Quit/quit_bg");
            end_bg=Content.Load<Texture2D>(resolution+"Dialogs/End/your_score_bg");
            pause_bg=Content.Load<Texture2D>(resolution+"Dialogs/Pause/pause_bg");

            

            // The names given here are the keys Update and Draw look up, so they must match
            // exactly.
            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Quit/quit_yes_0", resolution + "Dialogs/Quit/quit_yes_1",
            "Yes", new Vector2(200, 300));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Quit/quit_no_0", resolution + "Dialogs/Quit/quit_no_1",
            "No", new Vector2(430, 300));

            

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/End/quit_replay_0", resolution + "Dialogs/End/quit_replay_1",
            "Replay", new Vector2(270, 250));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/End/quit_menu_0", resolution + "Dialogs/End/quit_menu_1",
            "Menu", new Vector2(305, 350));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/End/quit_menu_0", resolution + "Dialogs/End/quit_menu_1",
            "MenuBack", new Vector2(305, 330));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Continue/start_new_0", resolution + "Dialogs/Continue/start_new_1",
            "StartNew", new Vector2(295, 280));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Continue/cancel_0", resolution + "Dialogs/Continue/cancel_1",
            "Cancel", new Vector2(325, 360));

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Continue/continue_0", resolution + "Dialogs/Continue/continue_1",
            "Continue", new Vector2(310, 200));

            

            ButtonListClass.ButtonList.Add(Content, resolution + "Dialogs/Pause/pause_resume_0", resolution + "Dialogs/Pause/pause_resume_1",
            "Resume", new Vector2(290, 210));

            // The digit images 0-9 load from the fixed 480x800 folder whatever resolution is set.
            // cells[d] is the image for digit d.
            cells = new Texture2D[10];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = Content.Load<Texture2D>("480x800/Dialogs/End/num_" + i);
            }
             

        }

        /// <summary>
        /// Stores the score first so Update and later Draw calls use it. The one-argument overload
        /// keeps the score already stored.
        /// </summary>
        public void Update(GameTime gameTime,int score)
        {
            this.score = score;
            Update(gameTime);
        }

        public void Update(GameTime gameTime)
        {
            // Polls the touch panel itself instead of taking touches from the caller.
            TouchCollection touchLocations = TouchPanel.GetState();
                
            switch (dialog)
            {
                case (Dialog.Quit):

                    // Yes quits through st.Exit. No goes to the menu and returns at once, so
                    // nothing later in this call runs.
                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Yes"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        st.Exit();
                    }
                       
                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "No"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        st.gameState = GameState.Menu;
                        return;
                    }
                    break;
                case Dialog.End:
                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Menu"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        this.pressMenu = true;
                        // The score is submitted before the state change. A failure keeps it on
                        // the device.
                        SubmitScore((double)score, 0);
                        st.gameState = GameState.Menu;
                    }

                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Replay"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        this.pressReplay = true;
                        SubmitScore((double)score, 0);
                        st.kill_level(gameTime);
                        st.gameState = GameState.Game;
                    }
                    break;
                // StartNew submits the old score and has st.kill_level reset the level before play
                // resumes. Cancel and Continue submit nothing and both call st.Tombstone. Cancel
                // also leaves dialog set to Continue.
                case Dialog.Continue:
                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "StartNew"))
                    {
                        this.pressStartNew = true;
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        SubmitScore((double)score, 0);
                        st.kill_level(gameTime); 
                                st.gameState = GameState.Game;
                    }

                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Cancel"))
                    {
                        this.pressCancel = true;
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        st.gameState = GameState.Menu;
                        dialog = Dialog.Continue;
                        st.Tombstone();
                    }

                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Continue"))
                    {
                        this.pressContinueGame = true;
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        st.Tombstone();
                        st.gameState = GameState.Game;
                    }

                    break;
                // Back is the pause dialog. MenuBack submits the score, clears the death and
                // bubble flags and sets st.continueGame. Resume goes straight back to Game.
                case Dialog.Back:
                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "MenuBack"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        this.pressMenuBack = true;
                        SubmitScore((double)score, 0);
                        st.gameState = GameState.Menu;
                        isCollisionWithBubble = false;
                        st.continueGame = true;
                        st.isDead = false;
                    }

                    if (ButtonListClass.ButtonList.TouchButton(touchLocations, "Resume"))
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("Click");
                        this.pressResume = true;
                        st.gameState = GameState.Game;
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Each case draws its background first, then the buttons on top of it.
            switch (dialog)
            {
                case Dialog.Quit:

                    spriteBatch.Draw(quit_bg, Vector2.Zero, Color.White);

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Yes");

                    ButtonListClass.ButtonList.Draw(spriteBatch, "No");

                    break;
                case Dialog.End:
                    spriteBatch.Draw(end_bg, Vector2.Zero, Color.White);

                    // Hides the st field in this case only, and holds the score's decimal digits.
                    string st = score.ToString();

                    for (int i = 0; i < st.Length; i++)
                    {
                        
                        // The digits are centred on x = 400 at y = 190. With 3 digits 30 px wide,
                        // the row starts at 400 - 45 = 355 and places digits at 355, 385 and 415.
                        // The spacing comes from cells[i], the image for digit value i, not from
                        // the digit being drawn.
                        Rectangle rect_num = new Rectangle(400-st.Length*((cells[i].Width/1)/2)+(i)*(cells[i].Width/1), 190,
                            cells[i].Width/1, cells[i].Height);

                        // Each character is parsed back to an int to pick its image.
                        int ch = Int32.Parse(st.Substring(i, 1));
                        spriteBatch.Draw(cells[ch], rect_num, Color.White);
                    }     

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Menu");

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Replay");

                    break;
                case Dialog.Continue:
                    spriteBatch.Draw(continue_bg, Vector2.Zero, Color.White);

                    ButtonListClass.ButtonList.Draw(spriteBatch, "StartNew");

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Cancel");

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Continue");
                    break;
                case Dialog.Back:
                    spriteBatch.Draw(pause_bg, Vector2.Zero, Color.White);

                    ButtonListClass.ButtonList.Draw(spriteBatch, "Resume");

                    ButtonListClass.ButtonList.Draw(spriteBatch, "MenuBack");
                    break;

                default: break;
            }
            
        }
    }
}
