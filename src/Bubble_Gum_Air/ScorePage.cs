/*
 * Shows an online leaderboard page. It fetches ranges of scores through a Scoreloop scores
 * controller, copies each returned score into three parallel string lists, and draws them as a
 * table with on-screen paging buttons. Update polls touch input every frame: a Moved touch over a
 * button sets its pressed-look flag, and a Released touch acts on the button. Draw shows the
 * pressed texture for one frame and then clears the flag. The scoreState field picks what both
 * methods do: Loading shows an animated bar, List shows the table and handles paging, Popup shows
 * a panel for editing the login and e-mail, and Error shows a message. Score requests finish
 * asynchronously in controller callbacks, which fill the lists and move scoreState on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Scoreloop.CoreSocial.API;
using Scoreloop.CoreSocial.API.Model;
using Range = Scoreloop.CoreSocial.API.Model.Range;
using SoundSwitcherClass;
using System;
using System.Collections.Generic;

namespace Bubble_Gum_Air
{
    class ScorePage //create class
    {
        #region variables

        //class vars
        private ScoreloopClient slClient;
        /// <summary>
        /// Used only for PreferredBackBufferWidth and PreferredBackBufferHeight, to centre and
        /// right-align elements on the screen.
        /// </summary>
        private GraphicsDeviceManager graphics;
        
        /// <summary>
        /// The three lists run in parallel: index i in each holds the rank, display name and result
        /// of the same score. ScoresController_ScoresLoaded clears and refills all three together,
        /// and Draw loops over rankList.Count and indexes the other two by the same i.
        /// </summary>
        private List<String> rankList = new List<String>();
        private List<String> nameList = new List<String>();
        private List<String> scoreList = new List<String>();

        /// <summary>
        /// Created on first use by CreateScoresControllerIfNeeded. The Top and Me handlers read
        /// IsProcessing on it without creating it, so PrepareScores or the Up handler has to run
        /// before them.
        /// </summary>
        private IScoresController scoresController = null;

        //GFX
        private Texture2D bg, profile_0, profile_1, back_0, back_1, reset_0, reset_1, up_0, up_1, top_0, top_1, me_0, me_1,
            down_0, down_1, cancel_0, cancel_1, change_0, change_1,
            Loading, White_bg, popup_bg;
        //Buttons
        private bool profile, graphicsProfile, up, top, me, down, reset, back, change, change1, cancel;
        /// <summary>
        /// Top-left corners of the buttons, computed in LoadContent from the texture sizes. Each
        /// one pairs with the bool flag of the same name above: Update sets the flag while a touch
        /// is over the button, and Draw shows the _1 texture and resets the flag, so the pressed
        /// look lasts one drawn frame unless the touch keeps moving over the button.
        /// </summary>
        private Vector2 vect_profile, vect_graphicsProfile, vect_up, vect_top,
            vect_me, vect_down, vect_reset, vect_back, vect_change, vect_change1, vect_cancel;

        //Fonts
        private SpriteFont Font, FontBig;

        //State
        public ScoreState scoreState;

        //Loading bar
        private List<Texture2D> LoadingList;
        /// <summary>
        /// Index into LoadingList of the frame that Draw shows; Update advances it and wraps it
        /// back to 0.
        /// </summary>
        private int frameNumber = 0;
        /// <summary>
        /// Milliseconds per loading frame. A frame only advances once timeElapsed exceeds 65, so at
        /// 33 ms updates it advances every second update (33, then 66) and the five frames cycle in
        /// about 330 ms.
        /// </summary>
        private int timeForFrame = 65;
        private int timeElapsed = 0;

        //Initialized var
        private int countFromDraw = 0;
        private int countDrawMax = 0;
        /// <summary>
        /// Page size. PrepareScores asks for this many entries starting at rank 0, and the Me
        /// request asks for the same count. Draw spaces rows 24 px apart from y = 127, so 11 rows
        /// put the last one at 127 + 10 * 24 = 367.
        /// </summary>
        private int countDraw = 11;     //limit of one request
        private Start start;
        /// <summary>
        /// Passed as the mode argument of the initial LoadScores request in PrepareScores.
        /// </summary>
        private int gameMode;
        /// <summary>
        /// When true, ScoresLoaded keeps loading further ranges until it finds the session user's
        /// login, instead of showing the first page that arrives.
        /// </summary>
        private bool findMe;
        private int userrank = (-1);

        #endregion

        /// <summary>
        /// Starts in Loading, so Draw shows the loading bar until the first load completes. No
        /// request is sent here; PrepareScores starts one. LoadContent must run before Draw or
        /// Update, because both read the textures and LoadingList.
        /// </summary>
        public ScorePage(Start st, ScoreloopClient slClient, GraphicsDeviceManager graphics) //main constructor
        {
            this.slClient = slClient;
            this.scoreState = ScoreState.Loading;
            this.graphics = graphics;
            start = st;
        }

        /// <summary>
        /// Sets Loading before anything else so the bar appears immediately. If a request is
        /// already in flight, it returns and leaves that request's callback to move the state on.
        /// Otherwise it asks the global list for a range starting at 0 with countDraw entries.
        /// </summary>
        public void PrepareScores()
        {
            this.scoreState = ScoreState.Loading;
            CreateScoresControllerIfNeeded();

            if (this.scoresController.IsProcessing)
                return;

            scoresController.LoadScores(scoresController.GlobalSearchList,
                new Range(0, countDraw), this.gameMode);                    
            
        }

        /// <summary>
        /// Subscribes the three handlers only when the controller is first created, so repeated
        /// calls never double them. Cancellation goes to the same handler as failure, so a
        /// cancelled request also shows the dialog and ends in Error.
        /// </summary>
        private void CreateScoresControllerIfNeeded()
        {
            if (this.scoresController == null)
            {
                scoresController = slClient.CreateScoresController();
                this.scoresController.RequestFailed += ScoresController_RequestFailed;
                this.scoresController.RequestCancelled += ScoresController_RequestFailed;
                this.scoresController.ScoresLoaded += ScoresController_ScoresLoaded;
            }
        }

        /// <summary>
        /// Shows the request's error text in a system message box and switches to Error, so Draw
        /// covers the page with the connection message. Update handles touches only in List and
        /// Popup, so in Error this page ignores input until PrepareScores is called again.
        /// </summary>
        private void ScoresController_RequestFailed(object sender,
            RequestControllerEventArgs<IRequestController> e)
        {
            // Asynchronous; the callback only completes the dialog with EndShowMessageBox, and the
            // chosen button is not used.
            Guide.BeginShowMessageBox(PlayerIndex.One,
                "Error loading scores table", e.Error.Message,
                new string[] { "OK" }, 0, MessageBoxIcon.None,
                async =>
                {
                    Guide.EndShowMessageBox(async);
                }, null);
            scoreState = ScoreState.Error;
        }

        /// <summary>
        /// Runs for every completed load, whether it came from LoadScores, LoadNextRange or
        /// LoadPreviousRange. It replaces the previous page in all three lists, then either ends in
        /// List or, in search mode, asks for more pages.
        /// </summary>
        private void ScoresController_ScoresLoaded(object sender, RequestControllerEventArgs<IScoresController> e)
        {
            Score[] scores = e.Controller.Scores;
            // Records how many scores this response held.
            countDrawMax = scores.Length;
            rankList.Clear();
            nameList.Clear();
            scoreList.Clear();

            #region foreach for 11 scores
            for (int i = 0; i < scores.Length; i++)
            {
                rankList.Add(scores[i].Rank.ToString());
                // Logins longer than 27 characters are cut to 27 and given "..."; a 30-character
                // login becomes 27 characters plus the dots. Draw repeats the same cut on the
                // session login so its highlight still matches.
                if (scores[i].User.Login.Length > 27)
                {
                    nameList.Add(scores[i].User.Login.Substring(0, 27) + "...");
                }
                else
                {
                    nameList.Add(scores[i].User.Login);
                }
                scoreList.Add(scores[i].Result.ToString());
            }
            #endregion

            // Search mode. If the session user is on this page, the search stops and the page is
            // shown. Otherwise the next range is requested and this handler runs again when it
            // arrives. When no ranges remain, the search is switched off and the top page is
            // reloaded.
            if (findMe) //find yourself
            {
                
                for (int i = 0; i < scores.Length; i++)
                {
                    // Compares the full login from the score rather than the shortened entry in
                    // nameList, so truncation cannot cause a false match here.
                    if (slClient.Session.User.Login == scores[i].User.Login)
                    {
                        findMe = false;
                        scoreState = ScoreState.List;
                        return;
                    }
                    else
                    {
                        userrank = -1;
                    }
                }

                if (scoresController.HasNextRange)
                {
                    // Returns without touching scoreState, so the screen stays in whatever state
                    // it had (Loading after a request) while later pages are fetched.
                    scoresController.LoadNextRange();
                    return;
                }
                else
                {
                    userrank = -1;
                            findMe = false;
                            // findMe is already false at this point, so the callback for this
                            // reload takes the else branch and ends in List.
                            PrepareScores();

                    return;
                }
            }
            else
            {
                scoreState = ScoreState.List;
                return;
            }
            
        }

        /// <summary>
        /// Creates a new user controller for each call and sends both values; callers pass the
        /// current session value for the field that is not changing. On success the game state is
        /// set to Score and the top page is reloaded.
        /// </summary>
        private void UpdateLoginAndEmail(string login, string email)
        {
            IUserController userController = slClient.CreateUserController();
            userController.RequestFailed += (sender, e) =>
            {
                Guide.BeginShowMessageBox(PlayerIndex.One, "Change user name", "Update your user information is failed:\n" +
                    e.Error.Message, new string[] { "ОК"}, 0, MessageBoxIcon.Error,
                    async => { }, null);
                // The failure dialog is shown first, then the page switches to the Error overlay.
                scoreState = ScoreState.Error;
            };

            userController.UserUpdated += (sender, e) =>
            {
                // The confirmation reads the login and e-mail from the session when the callback
                // runs.
                Guide.BeginShowMessageBox(PlayerIndex.One, "Change user name", "Your name is successfully changed to: " 
                    + slClient.Session.User.Login + "\nE-mail is: " + slClient.Session.User.Email, new string[] { "ОК" },
                    0, MessageBoxIcon.Error, async => { }, null);
                start.gameState = GameState.Score; 
                PrepareScores();
                // PrepareScores has just set Loading; overriding it with Popup keeps the profile
                // panel on screen while the reload runs. The later ScoresLoaded then switches the
                // page to List.
                scoreState = ScoreState.Popup;
            };

            userController.Update(login, email);
        }

        /// <summary>
        /// resolution is a path prefix added to every texture name under score/, while the two
        /// fonts load without it. Button positions are derived from the loaded texture sizes, so
        /// the layout follows the asset set.
        /// </summary>
        public void LoadContent(ContentManager Content, string resolution)
        {
            #region load gfx
            bg = Content.Load<Texture2D>(resolution + "score/score_bg");

            reset_0 = Content.Load<Texture2D>(resolution + "score/score_reset_0");
            reset_1 = Content.Load<Texture2D>(resolution + "score/score_reset_1");

            back_0 = Content.Load<Texture2D>(resolution + "score/score_back_0");
            back_1 = Content.Load<Texture2D>(resolution + "score/score_back_1");

            profile_0 = Content.Load<Texture2D>(resolution + "score/profile_0");
            profile_1 = Content.Load<Texture2D>(resolution + "score/profile_1");

            up_0 = Content.Load<Texture2D>(resolution + "score/up_0");
            up_1 = Content.Load<Texture2D>(resolution + "score/up_1");

            top_0 = Content.Load<Texture2D>(resolution + "score/top_0");
            top_1 = Content.Load<Texture2D>(resolution + "score/top_1");

            me_0 = Content.Load<Texture2D>(resolution + "score/me_0");
            me_1 = Content.Load<Texture2D>(resolution + "score/me_1");

            down_0 = Content.Load<Texture2D>(resolution + "score/down_0");
            down_1 = Content.Load<Texture2D>(resolution + "score/down_1");

            change_0 = Content.Load<Texture2D>(resolution + "score/popup/change_0");
            change_1 = Content.Load<Texture2D>(resolution + "score/popup/change_1");

            cancel_0 = Content.Load<Texture2D>(resolution + "score/popup/cancel_0");
            cancel_1 = Content.Load<Texture2D>(resolution + "score/popup/cancel_1");

            popup_bg = Content.Load<Texture2D>(resolution + "score/popup/popup_bg");

            #endregion

            #region set position
            // Centred horizontally and flush with the bottom edge: with a back buffer 800 wide and
            // a 200 px texture, x = 300.
            vect_profile = new Vector2((graphics.PreferredBackBufferWidth - profile_0.Width) / 2,
                    graphics.PreferredBackBufferHeight - profile_0.Height);
            vect_back = new Vector2(10, 10);
            vect_reset = new Vector2(800 - reset_0.Width - 10, 10);
            // Up, Top, Me and Down are stacked flush to the right edge from y = 110, each 5 px
            // below the previous one. With 80 px tall textures they sit at y = 110, 195, 280 and
            // 365.
            vect_up = new Vector2(graphics.PreferredBackBufferWidth - up_0.Width, 110);
            vect_top = new Vector2(graphics.PreferredBackBufferWidth - top_0.Width, 
                vect_up.Y + up_0.Height + 5);
            vect_me = new Vector2(graphics.PreferredBackBufferWidth - me_0.Width,
                vect_top.Y + top_0.Height + 5);
            vect_down = new Vector2(graphics.PreferredBackBufferWidth - down_0.Width,
                vect_me.Y + me_0.Height + 5);
            vect_change = new Vector2(620,140);
            vect_change1 = new Vector2(620, 220);
            // Centred horizontally, with its bottom edge 50 px above the bottom of the screen.
            vect_cancel = new Vector2((graphics.PreferredBackBufferWidth - cancel_0.Width) / 2,
                    graphics.PreferredBackBufferHeight - cancel_0.Height - 50);

            #endregion

            #region fonts
            Font = Content.Load<SpriteFont>("FontScore");
            FontBig = Content.Load<SpriteFont>("FontError");
            #endregion

            #region loading
            LoadingList = new List<Texture2D>();
            // Loads frames loading_0001 to loading_0005; i + 1 turns indexes 0 to 4 into 1 to 5.
            // Update wraps frameNumber by LoadingList.Count, so the count here sets the cycle
            // length.
            for (int i = 0; i < 5; i++)
            {
                LoadingList.Add(Content.Load<Texture2D>(resolution + "score/loading/loading_000" + (i + 1)));
            }
            Loading = Content.Load<Texture2D>(resolution + "score/loading/loading");
            White_bg = Content.Load<Texture2D>(resolution + "score/loading/white_bg");
            #endregion
        }

        /// <summary>
        /// Draws the background and the six navigation buttons in every state, then adds the layer
        /// for the current state. The Loading, Popup and Error layers start with White_bg at the
        /// origin and so cover what was drawn before them.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
           spriteBatch.Draw(bg, Vector2.Zero, Color.White);
                //Bactk
                
                    if (!back)
                        spriteBatch.Draw(back_0, vect_back, Color.White);
                else
                    {
                        spriteBatch.Draw(back_1, vect_back, Color.White);
                        back = false;
                    }
                
                //Profile
                    if (!profile)
                        spriteBatch.Draw(profile_0, vect_profile, Color.White);
                    else
                    {
                        spriteBatch.Draw(profile_1, vect_profile, Color.White);
                        profile = false;
                    }
                

                    if (!up)
                        spriteBatch.Draw(up_0, vect_up, Color.White);
                    else
                    {
                        spriteBatch.Draw(up_1, vect_up, Color.White);
                        up = false;
                    }


                    if (!me)
                        spriteBatch.Draw(me_0, vect_me, Color.White);
                    else
                    {
                        spriteBatch.Draw(me_1, vect_me, Color.White);
                        me = false;
                    }
                
                    if (!top)
                        spriteBatch.Draw(top_0, vect_top, Color.White);
                    else
                    {
                        spriteBatch.Draw(top_1, vect_top, Color.White);
                        top = false;
                    }
               

                
                    if (!down)
                        spriteBatch.Draw(down_0, vect_down, Color.White);
                else
                    {
                        spriteBatch.Draw(down_1, vect_down, Color.White);
                        down = false;
                    }
                

                #region Drawing Score Table
                // y of the first table row; it grows by 24 per row.
                int counter = 127;
                // colorWhite (87, 112, 122) is used for ordinary rows and colorBlue (247, 148, 30)
                // for the session user's row. color is reset to colorWhite after each row, so the
                // highlight never carries over to the next row.
                Color colorWhite = new Color(87, 112, 122);
                Color colorBlue = new Color(247, 148, 30);
                Color color = new Color(87, 112, 122);

                if (scoreState == ScoreState.List)
                {
                    for (int i = 0; i < rankList.Count; i++)
                    {
                        // Builds the session login's display form with the same 27-character rule
                        // used in ScoresLoaded, so a long login still matches its shortened entry.
                        if (slClient.Session.User.Login.Length <= 27)
                        {
                            if (slClient.Session.User.Login == nameList[i])
                            {
                                color = colorBlue;
                            }
                        }
                        else if (slClient.Session.User.Login.Substring(0, 27) + "..." == nameList[i])
                        {
                            color = colorBlue;
                        }
                        Vector2 rankSize = Font.MeasureString(rankList[i]);
                        Vector2 userSize = Font.MeasureString(scoreList[i]);

                        Vector2 vect_name = new Vector2(185, counter);
                        // Right-aligns the rank at the midpoint between x = 70 and the name column
                        // at 185: 70 + 115 / 2 = 127.5, so a rank 30 px wide starts at 97.5.
                        Vector2 vect_rank = new Vector2(70 + (vect_name.X - 70) / 2 - rankSize.X, counter);
                        // Right-aligns the score so it ends at x = 710.
                        Vector2 vect_score = new Vector2(710 - userSize.X, counter);

                        // DrawString throws on characters the SpriteFont cannot draw, so each cell
                        // falls back to a placeholder text instead of breaking the frame.
                        try
                        {
                            spriteBatch.DrawString(Font, rankList[i], vect_rank, color);
                        }
                        catch (Exception e)
                        {
                            spriteBatch.DrawString(Font, "<<Unacceptable rank>>", vect_rank, color);
                        }
                        try
                        {
                            spriteBatch.DrawString(Font, nameList[i], vect_name, color);
                        }
                        catch (Exception e)
                        {
                            spriteBatch.DrawString(Font, "<<Unacceptable user name>>", vect_name, color);
                        }
                        try
                        {
                            spriteBatch.DrawString(Font, scoreList[i], vect_score, color);
                        }
                        catch (Exception e)
                        {
                            spriteBatch.DrawString(Font, "<<Unacceptable score>>", vect_score, color);
                        }

                        counter = counter + 24;
                        color = colorWhite;
                    }
                }
                #endregion

                #region Drawing Loading Bar
                // Centres the Loading image horizontally and places it one of its own heights
                // above the vertical centre. The current animation frame is centred horizontally,
                // with its centre half a Loading height below the screen centre.
                if (scoreState == ScoreState.Loading)
                {
                    spriteBatch.Draw(White_bg, Vector2.Zero, Color.White);
                    spriteBatch.Draw(Loading, new Vector2((graphics.PreferredBackBufferWidth - Loading.Width) / 2,
                        (graphics.PreferredBackBufferHeight - Loading.Height) / 2 - Loading.Height), Color.White);
                    spriteBatch.Draw(LoadingList[frameNumber],
                        new Vector2((graphics.PreferredBackBufferWidth - LoadingList[frameNumber].Width) / 2,
                             (graphics.PreferredBackBufferHeight + Loading.Height - LoadingList[frameNumber].Height) / 2),Color.White);
                }
                #endregion

                #region Drawing Profile Menu
                // Uses the same white cover and Loading image as the Loading layer, then draws
                // popup_bg over them. Both change buttons use the same textures at two positions,
                // one for the login and one for the e-mail.
                if (scoreState == ScoreState.Popup)
                {
                    spriteBatch.Draw(White_bg, Vector2.Zero, Color.White);
                    spriteBatch.Draw(Loading, new Vector2((graphics.PreferredBackBufferWidth - Loading.Width) / 2,
                        (graphics.PreferredBackBufferHeight - Loading.Height) / 2 - Loading.Height), Color.White);
                    spriteBatch.Draw(popup_bg, Vector2.Zero, Color.White);
           #region Change_Button
                //change
                    if (!change)
                                spriteBatch.Draw(change_0, vect_change, Color.White);
                            else
                            {
                                spriteBatch.Draw(change_1, vect_change, Color.White);
                                change = false;
                            }

                    if (!change1)
                        spriteBatch.Draw(change_0, vect_change1, Color.White);
                    else
                    {
                        spriteBatch.Draw(change_1, vect_change1, Color.White);
                        change1 = false;
                    }
           #endregion
           #region Cancel_Button
                    if (!cancel)
                                spriteBatch.Draw(cancel_0, vect_cancel, Color.White);
                            else
                            {
                                spriteBatch.Draw(cancel_1, vect_cancel, Color.White);
                                cancel = false;
                            }
           #endregion
                    // Any exception, such as a missing e-mail or a character the font cannot draw,
                    // is swallowed, so the text is simply left out.
                    try
                    {
                            spriteBatch.DrawString(FontBig, slClient.Session.User.Login,
                                new Vector2(50, 165), new Color(255,242,0));
                            spriteBatch.DrawString(FontBig, slClient.Session.User.Email,
                                new Vector2(50, 250), new Color(255, 242, 0));
                    }
                    catch (Exception e)
                    {
                    }
            }
            #endregion

            #region Error Massage
            // Centres the two-line message using its measured size on top of the white cover.
            if (scoreState == ScoreState.Error)
            {
                spriteBatch.Draw(White_bg, Vector2.Zero, Color.White);
                string errorMessage = "Something went wrong\nCheck your internet connection";
                Vector2 errorSize = Font.MeasureString(errorMessage);
                spriteBatch.DrawString(Font, errorMessage, new Vector2((graphics.PreferredBackBufferWidth - errorSize.X) / 2,
                    (graphics.PreferredBackBufferHeight - errorSize.Y) / 2), Color.Blue);
            }
            #endregion
        }

        /// <summary>
        /// The loading animation timer advances in every state. Touch handling then runs for List
        /// or Popup. A Release in List can switch to Popup, in which case the Popup block also runs
        /// in the same call.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            #region loading bar update
            // Milliseconds is only the millisecond part of the TimeSpan (0 to 999), which equals
            // the whole elapsed time for normal frame steps.
            timeElapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (timeElapsed > timeForFrame)
            {
                // frameNumber cycles through 0 to Count - 1, so every loaded frame is shown.
                if (frameNumber < LoadingList.Count - 1)
                    frameNumber++;
                else
                    frameNumber = 0;

                // Reset to 0 rather than reduced by timeForFrame, so any extra time past the
                // threshold is dropped.
                timeElapsed = 0;
            }
            #endregion


            #region Score
            if (scoreState == ScoreState.List)
            {
                // Every touch in the collection is checked against every button.
                TouchCollection touches = TouchPanel.GetState();


                foreach (TouchLocation tl in touches)
                {
                    // Moved only sets the pressed-look flags; the actions below run on Released.
                    if (tl.State == TouchLocationState.Moved)
                    {
                           
                        //backButtonAndle
                        Vector2 temp = tl.Position;
                        // Hit test against a half-open rectangle from the button's position to its
                        // position plus the size of its _0 texture.
                        if (temp.X >= vect_back.X && temp.X < vect_back.X + back_0.Width &&
                            temp.Y >= vect_back.Y && temp.Y < vect_back.Y + back_0.Height)
                        {
                            back = true;
                        }

                        //profilButtonAnlde
                        temp = tl.Position;
                        if (temp.X >= vect_profile.X && temp.X < vect_profile.X + profile_0.Width &&
                            temp.Y >= vect_profile.Y && temp.Y < vect_profile.Y + profile_0.Height)
                        {
                            profile = true;
                        }

                        //up
                        temp = tl.Position;
                        if (temp.X >= vect_up.X && temp.X < vect_up.X + up_0.Width &&
                            temp.Y >= vect_up.Y && temp.Y < vect_up.Y + up_0.Height)
                        {
                            up = true;
                        }

                        //top
                        temp = tl.Position;
                        if (temp.X >= vect_top.X && temp.X < vect_top.X + top_0.Width &&
                            temp.Y >= vect_top.Y && temp.Y < vect_top.Y + top_0.Height)
                        {
                            top = true;
                        }

                        //me
                        temp = tl.Position;
                        if (temp.X >= vect_me.X && temp.X < vect_me.X + me_0.Width &&
                            temp.Y >= vect_me.Y && temp.Y < vect_me.Y + me_0.Height)
                        {
                            me = true;
                        }

                        //down
                        temp = tl.Position;
                        if (temp.X >= vect_down.X && temp.X < vect_down.X + down_0.Width &&
                            temp.Y >= vect_down.Y && temp.Y < vect_down.Y + down_0.Height)
                        {
                            down = true;
                        }
                       
                        
                    }

                    if (tl.State == TouchLocationState.Released)
                    {
                        #region BackButton&Handle
                        //backButtonAndle
                        Vector2 temp = tl.Position;
                        if (temp.X >= vect_back.X && temp.X < vect_back.X + back_0.Width &&
                            temp.Y >= vect_back.Y && temp.Y < vect_back.Y + back_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            back = true;
                            // Hands control back to the game by changing the Start object's game
                            // state to Menu.
                            start.gameState = GameState.Menu;
                        }
                        #endregion
                        #region profileButton&handle
                        //profile
                        temp = tl.Position;
                        if (temp.X >= vect_profile.X && temp.X < vect_profile.X + profile_0.Width &&
                            temp.Y >= vect_profile.Y && temp.Y < vect_profile.Y + profile_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            profile = true;
                            // Opens the profile panel; from the next frame, touches are handled by
                            // the Popup block.
                            scoreState = ScoreState.Popup;
                        }
                        #endregion
                        #region upButton&handle
                        //Up
                        temp = tl.Position;
                        if (temp.X >= vect_up.X && temp.X < vect_up.X + up_0.Width &&
                            temp.Y >= vect_up.Y && temp.Y < vect_up.Y + up_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            up = true;
                            // In this branch, return leaves the whole of Update, not only the
                            // touch loop, so any remaining touches this frame are ignored. Without
                            // a previous range, no request is sent and the page stays in List.
                            CreateScoresControllerIfNeeded();

                            if (scoresController.IsProcessing)
                                return;

                            if (scoresController.HasPreviousRange)
                            {
                                scoresController.LoadPreviousRange();
                                scoreState = ScoreState.Loading;
                            }


                            // The added handler returns the page to List when a load completes,
                            // unless a search is running.
                            scoresController.ScoresLoaded += (sender, e) =>
                            {
                                if (!findMe)
                                {
                                    this.scoreState = ScoreState.List;
                                }
                            };
                        }
                        #endregion
                        #region topButton&handle
                        //Top
                        temp = tl.Position;
                        if (temp.X >= vect_top.X && temp.X < vect_top.X + top_0.Width &&
                            temp.Y >= vect_top.Y && temp.Y < vect_top.Y + top_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            top = true;

                            // IsProcessing is read directly here, which needs the controller
                            // created by an earlier PrepareScores.
                            if (this.scoresController.IsProcessing)
                                return;
                            PrepareScores();
                        }
                        #endregion
                        #region meButton&handle
                        //Me
                            temp = tl.Position;
                            if (temp.X >= vect_me.X && temp.X < vect_me.X + me_0.Width &&
                                temp.Y >= vect_me.Y && temp.Y < vect_me.Y + me_0.Height)
                            {
                                SoundSwitcher.playSound("Click");
                                me = true;

                                if (this.scoresController.IsProcessing)
                                    return;
                                    // Requests a page of countDraw entries for the session user
                                    // from the global list; ScoresLoaded then refills the table.
                                    this.scoreState = ScoreState.Loading;

                                scoresController.LoadScores(scoresController.GlobalSearchList,
                                    slClient.Session.User, countDraw);

                            }
                        #endregion
                        #region downButton&handle
                        //down
                            temp = tl.Position;
                            if (temp.X >= vect_down.X && temp.X < vect_down.X + down_0.Width &&
                                temp.Y >= vect_down.Y && temp.Y < vect_down.Y + down_0.Height)
                            {
                                SoundSwitcher.playSound("Click");
                                down = true;

                                // The first IsProcessing check runs before
                                // CreateScoresControllerIfNeeded, so it also relies on an existing
                                // controller; the second check repeats it after creation.
                                if (this.scoresController.IsProcessing)
                                    return;

                                CreateScoresControllerIfNeeded();

                                if (this.scoresController.IsProcessing)
                                    return;

                                // At the last range, nothing is requested and the table stays as
                                // it is.
                                if (scoresController.HasNextRange)
                                {
                                    scoresController.LoadNextRange();
                                    this.scoreState = ScoreState.Loading;
                                }

                                scoresController.ScoresLoaded += (sender, e) =>
                                {
                                    if (!findMe)
                                    {
                                        this.scoreState = ScoreState.List;
                                    }
                                };
                            }
                        #endregion
                    }
                }
            }
            #endregion

            #region PopUp(profile)
            // Only the first touch is used here, so a second finger cannot press another popup
            // button in the same frame.
            if (scoreState == ScoreState.Popup)
            {
                //To resolv conflicts
                TouchCollection touches = TouchPanel.GetState();
                if (touches.Count > 0)
                {
                    // The touched position is read once and shared by every hit test below.
                    TouchLocation tl = touches[0];
                    Vector2 temp = tl.Position;
                    if (tl.State == TouchLocationState.Moved)
                    {
                        #region set active button
                        if (temp.X >= vect_change.X && temp.X < vect_change.X + change_0.Width &&
                            temp.Y >= vect_change.Y && temp.Y < vect_change.Y + change_0.Height)
                        {
                            change = true;
                        }

                        if (temp.X >= vect_change1.X && temp.X < vect_change1.X + change_0.Width &&
                            temp.Y >= vect_change1.Y && temp.Y < vect_change1.Y + change_0.Height)
                        {
                            change1 = true;
                        }

                        if (temp.X >= vect_cancel.X && temp.X < vect_cancel.X + cancel_0.Width &&
                            temp.Y >= vect_cancel.Y && temp.Y < vect_cancel.Y + cancel_0.Height)
                        {
                            cancel = true;
                        }
                        #endregion
                    }

                    if (tl.State == TouchLocationState.Released)
                    {
                        #region handle & cancel button
                        if (temp.X >= vect_change.X && temp.X < vect_change.X + change_0.Width &&
                            temp.Y >= vect_change.Y && temp.Y < vect_change.Y + change_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            change = true;
                            // Opens the keyboard only when no other Guide dialog is showing,
                            // because a second Guide dialog cannot be opened while one is visible.
                            if (!Guide.IsVisible)
                            {
                                // Pre-fills the current login. start is passed as the async state
                                // object.
                                Guide.BeginShowKeyboardInput(PlayerIndex.One, "Change you name",
                                    "Insert your name", slClient.Session.User.Login,
                                    async =>
                                    {
                                        Guide.EndShowKeyboardInput(async);
                                        // EndShowKeyboardInput is called again here after the call
                                        // above. A cancelled keyboard (null), an empty name or the
                                        // current login sends no request and gets the message below.
                                        if (!string.IsNullOrEmpty(Guide.EndShowKeyboardInput(async)) &&
                                            Guide.EndShowKeyboardInput(async) != slClient.Session.User.Login)
                                        {
                                            UpdateLoginAndEmail(Guide.EndShowKeyboardInput(async), slClient.Session.User.Email);
                                            // After the request is sent the panel shows Loading.
                                            // UserUpdated later switches it to Popup, and
                                            // RequestFailed switches it to Error.
                                            scoreState = ScoreState.Loading;
                                        }
                                        else
                                        {
                                            // Waits until the keyboard dialog has closed, since a
                                            // message box cannot open while the Guide is still
                                            // visible.
                                            while (Guide.IsVisible) { }
                                            Guide.BeginShowMessageBox(PlayerIndex.One, "Error", "First your must enter your e-mail",
                                            new string[] { "OK" }, 0, MessageBoxIcon.None, null, null);
                                        }
                                    }, start);
                            }
                        }

                        if (temp.X >= vect_change1.X && temp.X < vect_change1.X + change_0.Width &&
                            temp.Y >= vect_change1.Y && temp.Y < vect_change1.Y + change_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            change1 = true;
                            if (!Guide.IsVisible)
                            {
                                Guide.BeginShowKeyboardInput(PlayerIndex.One, "Change you e-mail",
                                    "Insert your e-mail", slClient.Session.User.Email,
                                    async =>
                                    {
                                        // An empty entry or a cancelled keyboard (null) leaves the
                                        // e-mail unchanged, sends no request and shows no message.
                                        if (!string.IsNullOrEmpty(Guide.EndShowKeyboardInput(async)))
                                        {
                                            // Keeps the current login and sends the new e-mail.
                                            // The state is not changed here, so the panel stays
                                            // visible until UserUpdated or RequestFailed fires.
                                            UpdateLoginAndEmail(slClient.Session.User.Login, Guide.EndShowKeyboardInput(async));
                                        }
                                    }, null);
                            }
                        }

                        if (temp.X >= vect_cancel.X && temp.X < vect_cancel.X + cancel_0.Width &&
                            temp.Y >= vect_cancel.Y && temp.Y < vect_cancel.Y + cancel_0.Height)
                        {
                            SoundSwitcher.playSound("Click");
                            cancel = true;
                            // Returns to the table with the data already in the lists; no reload
                            // is requested.
                            scoreState = ScoreState.List;

                        }
                        #endregion
                    }
                }
            }
            #endregion
        }
    }
}
