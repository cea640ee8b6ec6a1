/*
 * Shows how many multi-animation assets have been fully played, as "n/m" text beside a Spriter
 * star animation in the top-right corner. The constructor counts relevant assets once; Update
 * recounts finished ones every frame and, on any increase, plays the star and restarts a 2500 ms
 * timer that Draw uses to pulse the text. When the star ends with every asset done, the finish
 * fade-in and then the final animation play in turn. It must be built after Global.Content is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriterDotNet;
using SpriterDotNet.MonoGame;
using SpriterDotNet.MonoGame.Content;
using SpriterDotNet.Providers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaVan.Nana
{
    internal class ProgressManager
    {
        private SpriterEntity spriterEntity;

        private MonoGameAnimatorAdvanced animator;

        private int relevantTouchableAssetCount;
        private int touchedAssetsCount;
        private const float resetTimeToDisplayTouchedAssets = 2500;
        private float remainingTimeToDisplayTouchedAssets;

        private List<TouchableAsset> touchableAssets;

        public ProgressManager(List<TouchableAsset> touchableAssets)
        {
            this.touchableAssets = touchableAssets;
            var factory = new DefaultProviderFactory<ISprite, Microsoft.Xna.Framework.Audio.SoundEffect>(Constants.Config, false);

            var loader = new SpriterContentLoader(Global.Content, "Misc/ProgressStar");
            loader.Fill(factory);

            spriterEntity = loader.Spriter.Entities[0];

            animator = new MonoGameAnimatorAdvanced(spriterEntity, factory, new Stack<SpriteDrawInfo>());
            animator.Speed = 1f;
            animator.Progress = 0f;
            animator.AnimationFinished += OnAnimationFinished;

            touchedAssetsCount = 0;
            relevantTouchableAssetCount = 0;
            foreach (var touchableAsset in touchableAssets)
            {
                if (touchableAsset.IsCountingRelevant())
                {
                    relevantTouchableAssetCount++;
                }
            }
        }

        /// <summary>
        /// The finish sequence starts only if the count is complete at the moment "1_star" ends;
        /// each finished fade-in is followed by "3_finish".
        /// </summary>
        private void OnAnimationFinished(string animationName)
        {
            if (animationName == "1_star" && touchedAssetsCount == relevantTouchableAssetCount)
            {
                animator.Play("2_finishFadeIn");
            }
            if (animationName == "2_finishFadeIn")
            {
                animator.Play("3_finish");
            }
        }

        public void Update(float deltaTime)
        {
            animator.Update(deltaTime);
            remainingTimeToDisplayTouchedAssets = Math.Max(0, remainingTimeToDisplayTouchedAssets - deltaTime);
            // The count is rebuilt from scratch, so comparing with the previous frame's value
            // catches any newly finished asset, several at once giving a single star.
            int previousTouchedAssetsCount = touchedAssetsCount;
            touchedAssetsCount = 0;
            foreach (var touchableAsset in touchableAssets)
            {
                if (touchableAsset.HasPlayedAllAnimations)
                {
                    touchedAssetsCount++;
                }
            }

            if (previousTouchedAssetsCount < touchedAssetsCount)
            {
                remainingTimeToDisplayTouchedAssets = resetTimeToDisplayTouchedAssets;
                animator.Play("1_star");
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            animator.Position = new Vector2(Global.WindowWidth - 100, 0);
            animator.Draw(spriteBatch);

            string text = touchedAssetsCount + "/" + relevantTouchableAssetCount;
            float size = 1.2f;
            if (remainingTimeToDisplayTouchedAssets > 0)
            {
                // Scales by cos(2π · remaining / 2500) clamped at 0: full size at 2500 and 0 ms,
                // hidden between 1875 and 625 ms; e.g. 1250 ms gives cos(π) = -1, clamped to 0.
                size *= Math.Max(0, (float)Math.Cos(2 * Math.PI * (remainingTimeToDisplayTouchedAssets / resetTimeToDisplayTouchedAssets)));
            }
            Color color = Color.Yellow;
            // Once all are done, the same curve sets opacity, and in the timer's second half the
            // text turns black at 1/2.5 size, so at rest it stays black at 0.48.
            if (touchedAssetsCount == relevantTouchableAssetCount)
            {
                float completeAnimationAlpha = Math.Max(0, (float)Math.Cos(2 * Math.PI * (remainingTimeToDisplayTouchedAssets / resetTimeToDisplayTouchedAssets)));
                color = new Color(Color.Yellow, completeAnimationAlpha);
                if (remainingTimeToDisplayTouchedAssets < resetTimeToDisplayTouchedAssets / 2)
                {
                    color = new Color(Color.Black, completeAnimationAlpha);
                    size = size / 2.5f;
                }
            }
            // Centering text

            Vector2 textBox = spriteFont.MeasureString(text);
            // Half of the scaled text size, so the text is centred on the point 50 pixels left of
            // the right edge and 50 pixels down.
            float textWidth = textBox.X * size / 2;
            float textHeight = textBox.Y * size / 2;
            spriteBatch.DrawString(spriteFont, text, new Vector2(Global.WindowWidth - 50 - textWidth, 50 - textHeight), color, 0, Vector2.Zero, size, SpriteEffects.None, 0);
        }
    }
}
