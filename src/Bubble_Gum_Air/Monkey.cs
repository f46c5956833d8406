/*
 * Runs the player's monkey and the gum bubble drawn above it. Update reads touch input to lift the
 * monkey or let it fall, and animates the wings and the bubble's swelling. It also plays the hit
 * or burst sequences that the caller starts by setting isCollisionWithBird or
 * isCollisionWithBubble. Draw then picks sprites from the same frame counters. LoadContent must
 * run first, because it builds the texture lists both methods index and sets the monkey's starting
 * place. Update recomputes the internal bounding rectangles every frame for hit tests.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Bubble_Gum_Air
{
    class Monkey
    {
        internal Rectangle rect_bubble,rect_monkey,bounding_rect_monkey,bounding_rect_bubble;
        /// <summary>
        /// isDown means falling. It starts true, so the monkey begins at rest on the ground with
        /// the bubble at frame 0.
        /// </summary>
        public bool isDown= true,isCollisionWithBird,isCollisionWithBubble;
        Start st;
        public int frameNumber,frameNumberBubble;
       private  int frameBubble=0,timeElapsed=0,timeElapsedBubble=0,timeElapsedCollisionWithBird=0,timeElapsedCollisionWithBubble=0;        
       /// <summary>
       /// Set true in the constructor and cleared after the game-over sound plays, so the sound
       /// plays only once.
       /// </summary>
       public bool  audioMonkey { get; set; }
        /// <summary>
        /// Index into monkey of the current hit frame. The hit frames sit at indices 4 to 9.
        /// </summary>
        private int frameCollision = 4;


        private int timeForFrame = 50,
                    timeForFrameBubble = 50,
                    timeForFrameCollisionWithBird = 75,
                    timeForFrameCollisionWithBubble = 75;

        private List<Texture2D> monkey = new List<Texture2D>(),
                                bubble = new List<Texture2D>();

        Vector2 bubbleOffset = new Vector2(0,0);


        public Monkey(Start start)
        {
            st = start;
            audioMonkey = true;
        }

        public void LoadContent(ContentManager Content, string resolution)
        {
            // monkey ends up with 11 textures: fly frames at 0-3, hit frames at 4-9 and the down
            // pose at 10. Update and Draw use these indices directly.
            for (int i = 0; i < 4; i++)
                   monkey.Add(Content.Load<Texture2D>(resolution+"Game/game_monkey_fly_000"+(i+1)));

               for (int i = 0; i < 6; i++)
                   monkey.Add(Content.Load<Texture2D>(resolution+"Game/game_monkey_hit_000"+(i+1)));

                monkey.Add(Content.Load<Texture2D>(resolution + "Game/game_monkey_down"));

            // Starts at x = 100 with its bottom edge on st.height.
            rect_monkey = new Rectangle(100, st.height - monkey[0].Height, monkey[0].Width, monkey[0].Height);

            for (int i = 0; i < 4; i++)
                    bubble.Add(Content.Load<Texture2D>(resolution + "Game/game_bubble_000" + (i+1)));

            // bubble holds 14 textures: swelling frames at 0-3, then burst frames at 4-13.
            for (int i = 0; i < 9; i++)
                    bubble.Add(Content.Load<Texture2D>(resolution + "Game/game_bubble_boom_000" + (i + 1)));
            bubble.Add(Content.Load<Texture2D>(resolution + "Game/game_bubble_boom_0010"));
            // The burst animation starts from the first burst frame.
            frameBubble =4;

            // The bubble sits 46 px to the right of and 37 px above the monkey's top-left corner.
            // Update rebuilds it from rect_monkey every frame.
            rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y-37,bubble[0].Width, bubble[0].Height);
        }

        private Rectangle GetBoundingRect(Rectangle rectangle)
        {
            // Keeps only the right 40% of the width and the top 90% of the height. A 100x80 box at
            // x = 0 becomes 40x72 at x = 60.
            int newWidth = rectangle.Width-(int)(rectangle.Width*0.6f);
            int newX = rectangle.Left + (int)(rectangle.Width * 0.6f);
            int newheight=rectangle.Height-(int)(rectangle.Height*0.1);

            return new Rectangle(newX, rectangle.Top,
                                 newWidth, newheight);
        }

        private Rectangle GetBoundingRectBubble(Rectangle rectangle)
        {
            // Keeps a strip from 60% to 80% of the width and the top 70% of the height. A 100x80
            // box at x = 0 becomes 20x56 at x = 60.
            int newX2 = (int)(rectangle.Width * 0.6f);
            int newWidth2 = rectangle.Width - (int)(rectangle.Width * 0.2f)-newX2;
            int newheight=rectangle.Height-(int)(rectangle.Height*0.3f);

            return new Rectangle(rectangle.Left + newX2, rectangle.Top,newWidth2,newheight);
        }

        public void Update(GameTime gameTime, int dy, TouchCollection touchLocations,bool doTouch)
        {
            //do gravitation and the up    

            if ( touchLocations.Count > 0)
            {
                // Only the first touch can lift the monkey, on every frame until it is released.
                // Lifting stops once it has hit the bubble, or while doTouch is set.
                if (touchLocations[0].State != TouchLocationState.Released && !isCollisionWithBubble && !doTouch)
                { 
                    isDown = false;
                    // The rise speed is |dy * ms / 10| whatever the sign of dy. For dy = 5 at 16
                    // ms, both rectangles rise 8 px.
                    rect_monkey.Offset(0, -Math.Abs((dy * gameTime.ElapsedGameTime.Milliseconds) / 10));
                    rect_bubble.Offset(0, -Math.Abs((dy * gameTime.ElapsedGameTime.Milliseconds) / 10));

                    // Once the top is more than 10 px above the screen, both rectangles are pushed
                    // back down 6 px each frame.
                    if (rect_monkey.Top + 10 < 0)
                    {
                        rect_monkey.Offset(0, 6);
                        rect_bubble.Offset(0, 6);
                        dy = Math.Abs(dy);
                    }
                }
                   
                // This loop runs after the lift, so a released touch in the same collection still
                // puts the monkey into falling mode. When doTouch is set, a new press does the
                // same.
                foreach (TouchLocation t in touchLocations)
                {
                    if (t.State == TouchLocationState.Released || (doTouch && t.State == TouchLocationState.Pressed))
                    {
                        isDown = true;
                    }
                }
            }
            // Both bounding boxes are taken after the lift above but before the fall and
            // knock-back moves below. Those moves therefore show up in the boxes only on the next
            // Update.
            bounding_rect_monkey = GetBoundingRect(rect_monkey);

                // For bubble frames 0-2, the hit box comes from a rectangle whose top is trimmed
                // by 14, 12 or 10 px. Frame 3 uses the full size. rect_bubble is then set back to
                // full size for Draw and the moves below.
                switch (frameNumberBubble)
                {
                    case 0:
                        rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y - 37+14, bubble[0].Width, bubble[0].Height-14);
                        break;
                    case 1:
                        rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y - 37+12, bubble[0].Width, bubble[0].Height-12);
                        break;
                    case 2:
                        rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y - 37+10, bubble[0].Width, bubble[0].Height-10);
                        break;
                    case 3:
                        rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y - 37, bubble[0].Width, bubble[0].Height);
                        break;
                        
                }

                bounding_rect_bubble = GetBoundingRectBubble(rect_bubble);
                rect_bubble = new Rectangle(rect_monkey.X + 46, rect_monkey.Y - 37, bubble[0].Width, bubble[0].Height);
            timeElapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Wing frames cycle 0-3, one step each time more than 50 ms have built up.
            if (timeElapsed > timeForFrame)
            {
                if (frameNumber < 3)
                {
                    frameNumber++;
                }
                else
                {
                    frameNumber = 0;
                }
                timeElapsed = 0;
            }
            // While rising, the bubble grows by one frame per >50 ms, up to frame 3, and its draw
            // offset grows to (7,-7). While falling, it shrinks the same way back to frame 0.
            if (!isDown)
            {
                timeElapsedBubble += gameTime.ElapsedGameTime.Milliseconds;
                if (timeElapsedBubble > timeForFrameBubble)
                {
                    if (frameNumberBubble < 3)
                    {
                        frameNumberBubble++;
                    }

                    switch (frameNumberBubble)
                    {
                        case 0:
                            bubbleOffset = new Vector2(0,0);
                            break;
                        case 1:
                            bubbleOffset = new Vector2(3, -3);
                            break;
                        case 2:
                            bubbleOffset = new Vector2(5,-5);
                            break;
                        case 3:
                            bubbleOffset = new Vector2(7,-7);
                            break;
                    }
                    timeElapsedBubble = 0;
                }
            }
            
            else
            {
                if (isDown)
                {
                    
                    timeElapsedBubble += gameTime.ElapsedGameTime.Milliseconds;
                    
                    if (timeElapsedBubble > timeForFrameBubble)
                        {
                            if (frameNumberBubble > 0)
                            {
                                frameNumberBubble--;
                            }

                            switch (frameNumberBubble)
                            {
                                case 0:
                                    bubbleOffset = new Vector2(0, 0);
                                    break;
                                case 1:
                                    bubbleOffset = new Vector2(3, -3);
                                    break;
                                case 2:
                                    bubbleOffset = new Vector2(5, -5);
                                    break;
                                case 3:
                                    bubbleOffset = new Vector2(7, -7);
                                    break;
                            }
                            timeElapsedBubble = 0;
                      }
               
                }
            }
            

            // The monkey falls at the same |dy * ms / 10| rate while its bottom is above
            // st.height. The last step can carry it a little past that line.
            if (isDown && rect_monkey.Bottom < st.height && !isCollisionWithBubble)
            {rect_bubble.Offset(0, Math.Abs((dy * gameTime.ElapsedGameTime.Milliseconds) / 10));
             rect_monkey.Offset(0, Math.Abs((dy * gameTime.ElapsedGameTime.Milliseconds) / 10));
            }

            // After a burst, the monkey slides right until its left edge reaches 250. It then
            // plays the game-over sound once and drops at |(dy + 1) * ms / 10| until its top
            // passes st.height. For dy = 5 at 16 ms that is 9 px per frame.
            if (isCollisionWithBubble && rect_monkey.Top < st.height)
            {
                
                if (rect_monkey.Left < 250)
                {
                    rect_monkey.Offset(Math.Abs((dy * gameTime.ElapsedGameTime.Milliseconds) / 10), 0);
                }
                else
                {
                    if (audioMonkey)
                    {
                        SoundSwitcherClass.SoundSwitcher.playSound("GameOver");
                        audioMonkey = !audioMonkey;
                    }
                    rect_monkey.Offset(0, Math.Abs(((dy+1) * gameTime.ElapsedGameTime.Milliseconds) / 10));
                }
                
            }

            if (isCollisionWithBubble)
            {
                timeElapsedCollisionWithBubble += gameTime.ElapsedGameTime.Milliseconds;
                if (timeElapsedCollisionWithBubble > timeForFrameCollisionWithBubble)
                {
                    // Burst frames run from 4 to 13, one per >75 ms, and then stay at 13. Draw
                    // stops showing the bubble at 13.
                    if (frameBubble < 13)
                    {
                        frameBubble++;
                        timeElapsedCollisionWithBubble = 0;
                    }
                    else
                    {
                        timeElapsedCollisionWithBubble = 0;
                    }
                }
            }

            if (isCollisionWithBird && !isCollisionWithBubble)
            {
                timeElapsedCollisionWithBird += gameTime.ElapsedGameTime.Milliseconds;
                if (timeElapsedCollisionWithBird > timeForFrameCollisionWithBird)
                {
                    // The hit sequence plays frames 4-9 once, then clears isCollisionWithBird and
                    // goes back to frame 4. A bubble burst pauses it.
                    if (frameCollision < 9)
                    {
                        frameCollision++;
                        timeElapsedCollisionWithBird = 0;
                    }
                    else
                    {
                        frameCollision = 4;
                        isCollisionWithBird = false;
                        timeElapsedCollisionWithBird = 0;
                    }
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {

            // The offset is added only for the draw call and taken off again after it, so
            // rect_bubble itself never keeps bubbleOffset.
            if (!isCollisionWithBird && !isCollisionWithBubble)
            {
            spriteBatch.Draw(monkey[frameNumber],rect_monkey,Color.White);
            rect_bubble.X += (int)bubbleOffset.X;
            rect_bubble.Y += (int)bubbleOffset.Y;
            spriteBatch.Draw(bubble[frameNumberBubble], rect_bubble, Color.White);
            rect_bubble.X -= (int)bubbleOffset.X;
            rect_bubble.Y -= (int)bubbleOffset.Y;
            }

            else
            {
                if (isCollisionWithBubble)
                {
                    // During a burst, the monkey shows the down pose and the bubble shows its
                    // burst frame at the unshifted rectangle.
                    spriteBatch.Draw(monkey[10], rect_monkey, Color.White);
                    if (frameBubble < 13)
                    {
                        spriteBatch.Draw(bubble[frameBubble], rect_bubble, Color.White);
                    }
                }

                if (isCollisionWithBird && !isCollisionWithBubble)
                {         
                    spriteBatch.Draw(monkey[frameCollision], rect_monkey, Color.White);
                    rect_bubble.X += (int)bubbleOffset.X;
                    rect_bubble.Y += (int)bubbleOffset.Y;
                   spriteBatch.Draw(bubble[frameNumberBubble], rect_bubble, Color.White);
                   rect_bubble.X -= (int)bubbleOffset.X;
                   rect_bubble.Y -= (int)bubbleOffset.Y;
                }

            }
            

        }
    }
}
