/*
 * Animates one bird that flies sideways across the screen in the colour it is given. LoadContent
 * fills four lists of three frames each. Update must run before Draw, because the first Update
 * places the bird just past x = 800 at a random height and sizes it from the first violet frame.
 * Each later Update moves the wing frame on, takes a smaller hit box from the rectangle as it
 * stood, and then moves the rectangle by dy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

namespace Bubble_Gum_Air
{
    class Birds
    {
        public string birdColor;
        public bool isDead;
        public int dy;

        List<Texture2D> bird_blue = new List<Texture2D>(),
                        bird_green = new List<Texture2D>(),
                        bird_red = new List<Texture2D>(),
                        bird_violet = new List<Texture2D>();

        private static Random rand = new Random();

        /// <summary>
        /// Drawn once for each bird when it is created, from the generator all birds share. It is
        /// the bird's starting top edge, from 0 to 449.
        /// </summary>
        int y = rand.Next(0, 450);

        ContentManager Content;

        public Rectangle rect_bird,bounding_rect_bird;

        Start st;

        bool firstStart = true;

        int frameNumber;

        int timeElapsed = 0,
            timeForFrame = 50;

        public Birds() { }
        public Birds(string color, Start start, int dy)
        {
            birdColor = color;
            st = start;
            this.dy = dy;
        }

        public void LoadContent(ContentManager Content,string resolution)
        {
                for (int i = 0; i < 3; i++)
                    bird_blue.Add(Content.Load<Texture2D>(resolution + "Game/Birds/game_bird_blue_000" + (i + 1)));

                for (int i = 0; i < 3; i++)
                    bird_green.Add(Content.Load<Texture2D>(resolution + "Game/Birds/game_bird_green_000" + (i + 1)));

                for (int i = 0; i < 3; i++)
                    bird_red.Add(Content.Load<Texture2D>(resolution + "Game/Birds/game_bird_red_000" + (i + 1)));

                for (int i = 0; i < 3; i++)
                    bird_violet.Add(Content.Load<Texture2D>(resolution + "Game/Birds/game_bird_violet_000" + (i + 1)));
            
            this.Content = Content;
            
        }

        public void Update(GameTime gameTime)
        {
            if (firstStart)
            {
               
                rect_bird = new Rectangle(0 + 800, y, bird_violet[0].Width, bird_violet[0].Height);
                firstStart = !firstStart;
            }

            bounding_rect_bird = GetBoundingRect(rect_bird);

            // Wing frames cycle 0, 1, 2, one step each time more than 50 ms have built up. Any
            // time past the threshold is dropped at the reset.
            timeElapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (timeElapsed > timeForFrame)
            {
                if (frameNumber < 2)
                {
                    frameNumber++;
                }
                else
                {
                    frameNumber = 0;
                }
                timeElapsed = 0;
            }
            
            // dy is divided by 10 first, in integer arithmetic. For dy = -50 at 16 ms this gives
            // -5 * 16 / 10 = -8 px, and any dy from -9 to 9 moves the bird 0 px.
            rect_bird.Offset((dy / 10) * gameTime.ElapsedGameTime.Milliseconds / 10, 0);
        }

        private Rectangle GetBoundingRect(Rectangle rectangle)
        {
            // Moves the left edge in by 5% and the top down by 15%, and cuts width and height by
            // 10%. A 100x60 box at (0,0) becomes 90x54 at (5,9), so its bottom sits 3 px below the
            // original's.
            int newX = rectangle.Left + (int)(rectangle.Width * 0.05f);
            int newY = rectangle.Top + (int)(rectangle.Height * 0.15f);
            return new Rectangle(newX, newY, 
                                 rectangle.Width - (int)(rectangle.Width*0.1f), rectangle.Height - (int)(rectangle.Height*0.1f));
        }

        public bool isOnScreen()
        {
            // The bird counts as off screen once it is fully past the left edge, or past st.width
            // on the right while isDead is set.
            if ((rect_bird.X + rect_bird.Width) < 0 || (rect_bird.X > st.width && isDead ))
                return false;
            return true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // A birdColor other than the four listed draws nothing.
            switch (birdColor)
            {
                case "blue":
                    spriteBatch.Draw(bird_blue[frameNumber], rect_bird, Color.White);
                    break;
                case "green":
                    spriteBatch.Draw(bird_green[frameNumber], rect_bird, Color.White);
                    break;
                case "red":
                    spriteBatch.Draw(bird_red[frameNumber], rect_bird, Color.White);
                    break;
                case "violet":
                    spriteBatch.Draw(bird_violet[frameNumber], rect_bird, Color.White);
                    break;
            }
        }

    }
}
