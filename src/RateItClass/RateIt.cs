/*
 * Shows a rate-this-app prompt on every second launch. The launch count is kept in isolated
 * storage, along with a per-version opt-out marker file. A constructor reads the stored count, and
 * LoadContent supplies the background and three button textures with their positions. Each launch
 * is counted once, either by EnabledRateIt or by the first Touchs call while the prompt is hidden.
 * When the count reaches showsNeed and no marker exists for the running assembly version,
 * showRateIt turns on; Touchs then handles presses on the never-show, rate and skip buttons, and
 * Draw renders the prompt while showRateIt stays set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Phone.Tasks;

namespace RateItClass
{
    public class RateIt
    {
        /// <summary>
        /// Launch count at which the prompt appears; after showing, the stored count becomes 1, so
        /// the prompt comes up every second launch.
        /// </summary>
        private int showsNeed = 2;
        /// <summary>
        /// Starts at 1 when no count file exists, so a fresh install's first launch only advances
        /// it to 2 and the second launch shows the prompt.
        /// </summary>
        private int showsCurrent = 1;
        /// <summary>
        /// Set once this launch has been counted, by EnabledRateIt or by the first Touchs.
        /// </summary>
        private bool launchCounted = false;
        private Texture2D BG;

        private Texture2D nevershow_0;
        private Texture2D nevershow_1;
        /// <summary>
        /// Set by Touchs when the first touch is over this button and cleared by the next Draw, so
        /// the pressed texture shows for one frame per touch update.
        /// </summary>
        private bool pressNevershow = false;
        /// <summary>
        /// Top-left corner of the never-show button; its hit area extends from here by the
        /// unpressed texture's width and height.
        /// </summary>
        Vector2 nevershow;

        private Texture2D rateIt_0;
        private Texture2D rateIt_1;
        private bool pressRateIt = false;
        Vector2 rateIt;

        private Texture2D skip_0;
        private Texture2D skip_1;
        private bool pressSkip = false;
        Vector2 skip;

        /// <summary>
        /// When null, the rate button opens MarketplaceReviewTask instead of a
        /// MarketplaceDetailTask for this ID.
        /// </summary>
        string MarketPlaceID;

        /// <summary>
        /// While false, Draw renders nothing and Touchs does no more than the once-per-launch
        /// check.
        /// </summary>
        public bool showRateIt = false;

       

        /// <summary>
        /// Reads the stored launch count from the first line of the count file if present; an empty
        /// file yields 0 through Convert.ToInt32, and non-numeric text throws.
        /// </summary>
        public RateIt()
        {
            if (IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("RateIt") && IsolatedStorageFile.GetUserStoreForApplication().FileExists("RateIt\\currentshows.txt"))
            {
                using (IsolatedStorageFileStream file = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(@"RateIt\currentshows.txt", FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        showsCurrent = Convert.ToInt32(sr.ReadLine());
                    }
                }
            }
        }

        /// <summary>
        /// Same as the parameterless constructor, but also keeps the ID that the rate button hands
        /// to MarketplaceDetailTask.
        /// </summary>
        public RateIt(string MarketPlaceID)
        {
            this.MarketPlaceID = MarketPlaceID;

            if (IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("RateIt") && IsolatedStorageFile.GetUserStoreForApplication().FileExists("RateIt\\currentshows.txt"))
            {
                using (IsolatedStorageFileStream file = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(@"RateIt\currentshows.txt", FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        showsCurrent = Convert.ToInt32(sr.ReadLine());
                    }
                }
            }
        }

        /// <summary>
        /// Stores the three button positions and loads the background plus each button's unpressed
        /// and pressed textures; it must run before Touchs or Draw handle a shown prompt, since
        /// both read these textures.
        /// </summary>
        public void LoadContent(ContentManager Content, string pathToBG, 
                                                        string pathToRateItUnPressed, string pathToRateItPressed, Vector2 rateItPosition,
                                                        string pathToNeverShowUnPressed, string pathToNeverShowPressed, Vector2 neverShowPosition,
                                                        string pathToSkipUnPressed, string pathToSkipPressed, Vector2 skipPosition)
        {
            #region
            this.MarketPlaceID = MarketPlaceID;
            nevershow = neverShowPosition;
            rateIt = rateItPosition;
            skip = skipPosition;
            #endregion

            #region
            // Any load failure comes out as a plain Exception carrying only the original message.
            try
            {
                BG = Content.Load<Texture2D>(pathToBG);

                nevershow_0 = Content.Load<Texture2D>(pathToNeverShowUnPressed);
                nevershow_1 = Content.Load<Texture2D>(pathToNeverShowPressed);

                rateIt_0 = Content.Load<Texture2D>(pathToRateItUnPressed);
                rateIt_1 = Content.Load<Texture2D>(pathToRateItPressed);

                skip_0 = Content.Load<Texture2D>(pathToSkipUnPressed);
                skip_1 = Content.Load<Texture2D>(pathToSkipPressed);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Returns true only if the prompt was showing, and hides it in that case.
        /// </summary>
        public bool doCloseRateItScreen()
        {
            if (showRateIt)
            {
                showRateIt = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts this launch and decides on the prompt. Example: a stored count of 2 with no
        /// marker shows the prompt, sets the count to 0 and Increment stores 1; a stored count of 1
        /// just stores 2.
        /// </summary>
        public bool EnabledRateIt()
        {
            launchCounted = true;
            if (showsCurrent == showsNeed)
            {
                // When the user opted out, the count stays at showsNeed and nothing is written, so
                // later launches keep landing here.
                if (!NeverShow)
                {
                    showRateIt = true;
                    // The reset is written to disk at once, so the next launch counts from 1.
                    showsCurrent = 0;
                    Increment();
                    return true;
                }
            }
            else
            {
                showRateIt = false;
                Increment();
            }
            return false;
        }

        /// <summary>
        /// Returns true only from the launch check when it turns the prompt on; handling a shown
        /// prompt always returns false.
        /// </summary>
        public bool Touchs(TouchCollection touchCollection)
        {
            #region
            // While the prompt is hidden, this makes the EnabledRateIt check once per launch, and
            // only if EnabledRateIt has not; later calls ignore the touches.
            if (!showRateIt)
            {
                if (launchCounted)
                    return false;
                launchCounted = true;
                // Repeats the EnabledRateIt decision, so a launch is counted once whichever of the
                // two runs first.
                if (showsCurrent == showsNeed)
                {
                    if (!NeverShow)
                    {
                        showRateIt = true;
                        showsCurrent = 0;
                        Increment();
                        return true;
                    }
                    else
                    {
                        showRateIt = false;
                        return false;
                    }
                }
                else
                {
                    Increment();
                    return false;
                }
            }


            // Only the first touch point is tested; other fingers are ignored.
            if (touchCollection.Count > 0)
            {
                Vector2 tPos;
                tPos = touchCollection[0].Position;

                #region
                // A moving touch over a button only marks it pressed for the next Draw; actions
                // run on release.
                if (touchCollection[0].State == TouchLocationState.Moved)
                {
                    // Hit tests use strict comparisons against the unpressed texture's size, so a
                    // touch exactly on an edge misses.
                    if (tPos.X > nevershow.X && tPos.X < nevershow.X + nevershow_0.Width && tPos.Y > nevershow.Y && tPos.Y < nevershow.Y + nevershow_0.Height)
                    {
                        pressNevershow = true;
                    }
                    if (tPos.X > rateIt.X && tPos.X < rateIt.X + rateIt_0.Width && tPos.Y > rateIt.Y && tPos.Y < rateIt.Y + rateIt_0.Height)
                    {
                        pressRateIt = true;
                    }
                    if (tPos.X > skip.X && tPos.X < skip.X + skip_0.Width && tPos.Y > skip.Y && tPos.Y < skip.Y + skip_0.Height)
                    {
                        pressSkip = true;
                    }
                }
                #endregion


                #region
                // If buttons overlap, every button under the released point acts, in the order
                // never-show, rate, skip.
                if (touchCollection[0].State == TouchLocationState.Released)
                {
                    if (tPos.X > nevershow.X && tPos.X < nevershow.X + nevershow_0.Width && tPos.Y > nevershow.Y && tPos.Y < nevershow.Y + nevershow_0.Height)
                    {
                        pressNevershow = true;
                        CreateNeverShow();
                    }

                    if (tPos.X > rateIt.X && tPos.X < rateIt.X + rateIt_0.Width && tPos.Y > rateIt.Y && tPos.Y < rateIt.Y + rateIt_0.Height)
                    {
                        pressRateIt = true;
                        // An exception from the launcher task is swallowed and CreateNeverShow is
                        // then skipped, so the prompt stays up.
                        try
                        {
                            if (MarketPlaceID != null)
                            {
                                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                                marketplaceDetailTask.ContentIdentifier = MarketPlaceID;
                                marketplaceDetailTask.Show();
                            }
                            else
                            {
                                MarketplaceReviewTask marketplaceDetailTask = new MarketplaceReviewTask();
                                marketplaceDetailTask.Show();
                            }
                            // Writing the marker stops the prompt for this assembly version and
                            // hides it.
                            CreateNeverShow();
                        }
                        catch (Exception) { }
                    }

                    if (tPos.X > skip.X && tPos.X < skip.X + skip_0.Width && tPos.Y > skip.Y && tPos.Y < skip.Y + skip_0.Height)
                    {
                        pressSkip = true;
                        // Skip only hides the prompt; the stored count is already 1, so the prompt
                        // comes back two launches later.
                        showRateIt = false;
                    }   
                }
                #endregion           
            }
            #endregion

            return false;
        }

        public string Ver
        {
            get
            {
                try
                {
                    return System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(new char[] { '=' })[1].Split(new char[] { ',' })[0];
                }
                catch (Exception)
                {
                    return "1.0.0.0";
                }
            }
        }

        /// <summary>
        /// True when a marker file for the running version exists, so opting out lasts only until
        /// the assembly version changes.
        /// </summary>
        public bool NeverShow
        {
            get
            {
                if (IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("RateIt"))
                {
                    if (IsolatedStorageFile.GetUserStoreForApplication().FileExists("RateIt\\nevershow_" + (Ver)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Replaces any existing marker with a new empty file for this version and hides the
        /// prompt.
        /// </summary>
        private void CreateNeverShow()
        {
            if (!IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("RateIt"))
            {
                IsolatedStorageFile.GetUserStoreForApplication().CreateDirectory("RateIt");
            }

            if (IsolatedStorageFile.GetUserStoreForApplication().FileExists("RateIt\\nevershow_" + (Ver)))
            {
                IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("RateIt\\nevershow_" + (Ver));
            }
            showRateIt = false;

            try
            {
                IsolatedStorageFileStream file = IsolatedStorageFile.GetUserStoreForApplication().CreateFile("RateIt\\nevershow_" + (Ver));
                file.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rewrites the count file with showsCurrent plus one, incrementing the field before
        /// writing so memory and disk hold the same value; callers set showsCurrent to 0 first to
        /// store 1.
        /// </summary>
        private void Increment()
        {
            if (!IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("RateIt"))
            {
                IsolatedStorageFile.GetUserStoreForApplication().CreateDirectory("RateIt");
            }

            if (IsolatedStorageFile.GetUserStoreForApplication().FileExists("RateIt\\currentshows.txt"))
            {
                IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("RateIt\\currentshows.txt");
            }

            using (IsolatedStorageFileStream file = IsolatedStorageFile.GetUserStoreForApplication().CreateFile("RateIt\\currentshows.txt"))
            {
                using (StreamWriter sw = new StreamWriter(file))
                {
                    showsCurrent++;
                    sw.WriteLine(showsCurrent);
                }
            }
        }

        /// <summary>
        /// Draws the background at the origin, then each button. A button whose press flag is set
        /// is drawn pressed once and its flag is cleared, so it looks held only while Touchs keeps
        /// seeing Moved touches over it.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (showRateIt)
            {
                try
                {
                    spriteBatch.Draw(BG, Vector2.Zero, Color.White);
                    #region Кнопки

                    #region
                    if (!pressNevershow)
                    {
                        spriteBatch.Draw(nevershow_0, nevershow, Color.White);
                    }
                    else
                    {
                        pressNevershow = false;
                        spriteBatch.Draw(nevershow_1, nevershow, Color.White);
                    }
                    #endregion

                    #region
                    if (!pressRateIt)
                    {
                        spriteBatch.Draw(rateIt_0, rateIt, Color.White);
                    }
                    else
                    {
                        pressRateIt = false;
                        spriteBatch.Draw(rateIt_1, rateIt, Color.White);
                    }
                    #endregion

                    #region
                    if (!pressSkip)
                    {
                        spriteBatch.Draw(skip_0, skip, Color.White);
                    }
                    else
                    {
                        pressSkip = false;
                        spriteBatch.Draw(skip_1, skip, Color.White);
                    }
                    #endregion

                    #endregion
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        
    }
}
