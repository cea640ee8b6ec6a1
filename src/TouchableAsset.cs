/*
 * Wraps one Spriter entity loaded from a content path and steps through its animations on taps. A
 * tap inside any collision box, while no animation runs, advances to the next animation index;
 * reaching the last marks the asset as fully played, and when that last animation finishes the
 * first is played again. Animation events raise EventMove with a pan target read from the X and Y
 * variables, plus the view offsets at animation start and at the event, which the game uses to
 * decide on panning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SpriterDotNet;
using SpriterDotNet.MonoGame;
using SpriterDotNet.MonoGame.Content;
using SpriterDotNet.Providers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaVan.Nana
{
    internal class TouchableAsset
    {
        public Vector2 Position { get; set; }

        private Vector2 currentScreenPosition;
        private Vector2 screenPositionAtAnimationStart;
        private SpriterEntity spriterEntity;
        private MonoGameAnimatorAdvanced animator;

        private int currentAnimation;
        private bool animationRunning;

        private bool hasPlayedAllAnimations;
        public bool HasPlayedAllAnimations
        {
            // Assets with a single animation never count, even though tapping them sets the flag:
            // with one animation, (0 + 1) % 1 = 0 equals the last index 0.
            get { return hasPlayedAllAnimations && IsCountingRelevant(); }
            private set { hasPlayedAllAnimations = value; }
        }

        public bool IsCountingRelevant()
        {
            return animator.GetAnimations().Count() > 1;
        }
        /// <summary>
        /// Starting with an empty handler lets the event be raised with no subscriber.
        /// </summary>
        public event Action<TouchableAssetEvent> EventMove = delegate { };

        public TouchableAsset(string scmlPathInContent, float speed)
        {
            Position = Vector2.Zero;
            animationRunning = false;
            var factory = new DefaultProviderFactory<ISprite,Microsoft.Xna.Framework.Audio.SoundEffect>(Constants.Config, false);

            var loader = new SpriterContentLoader(Global.Content, scmlPathInContent);
            loader.Fill(factory);

            spriterEntity = loader.Spriter.Entities[0];

            animator = new MonoGameAnimatorAdvanced(spriterEntity, factory, new Stack<SpriteDrawInfo>());
            animator.Speed = speed;
            animator.Progress = 0f;
            animator.AnimationFinished += OnAnimationFinished;
            animator.EventTriggered += OnEventTriggered;

            hasPlayedAllAnimations = false;
        }

        private void OnAnimationFinished(string animationName)
        {
            var allAnimationNames = animator.GetAnimations();
            animationRunning = false;
            // Any finish frees the asset for taps. Only the last animation loops back to index 0,
            // and that replay doesn't set animationRunning, so taps are accepted during it. With
            // three animations, taps play 1 then 2, and when 2 ends, 0 plays.
            if (currentAnimation!=0&&currentAnimation == allAnimationNames.Count() - 1)
            {
                currentAnimation = 0;
                animator.Play(allAnimationNames.ElementAt(currentAnimation));
            }
        }

        private void OnEventTriggered(string name)
        {
            SpriterVarValue value_X = new SpriterVarValue();
            SpriterVarValue value_Y = new SpriterVarValue();
            value_X.IntValue = 0;
            value_Y.IntValue = 0;
            // The X and Y animation variables carry the view offset the event asks to pan to; where
            // one is missing, its preset 0 stays.
            value_X = animator.FrameData.AnimationVars.GetValueOrDefault("X", value_X);
            value_Y = animator.FrameData.AnimationVars.GetValueOrDefault("Y", value_Y);

            TouchableAssetEvent touchableAssetEvent = new TouchableAssetEvent();
            touchableAssetEvent.targetPosition = new Vector2(value_X.IntValue, value_Y.IntValue);
            touchableAssetEvent.screenPositionAtAnimationStart = screenPositionAtAnimationStart;
            touchableAssetEvent.screenPositionAtEvent = currentScreenPosition;
            EventMove(touchableAssetEvent);
        }

        /// <summary>
        /// Records the view offset so events can compare it with the one saved when the animation
        /// began.
        /// </summary>
        public void Update(float deltaTime, Vector2 currentScreenPosition)
        {
            this.currentScreenPosition = currentScreenPosition;
            animator.Position = Position;
            animator.Update(deltaTime);
        }

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            animator.Draw(spriteBatch);
        }


        public void Action(Vector2 position)
        {
            if (animationRunning)
            {
                return;
            }
            // Position is in background pixels; a non-empty box name counts as a hit.
            string collidingBox = animator.getCollisionBoxName(position);
            if (!collidingBox.Equals(""))
            {
                var allAnimationNames = animator.GetAnimations();
                currentAnimation = (currentAnimation + 1) % allAnimationNames.Count();
                if (currentAnimation == allAnimationNames.Count()-1)
                {
                    hasPlayedAllAnimations = true;
                }
                // Saved so a later event can tell whether the view has moved since this animation
                // began.
                screenPositionAtAnimationStart = currentScreenPosition;
                animator.Play(allAnimationNames.ElementAt(currentAnimation));
                animationRunning = true;
            }
        }

    }
}
