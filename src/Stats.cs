namespace EldaVan.Nana
{
    /// <summary>
    /// Counts Draw calls per elapsed second of Update time.
    /// </summary>
    public class Stats
    {
        private static readonly float Second = 1000;

        private int drawCount;
        private int updateCount;
        private float elapsedTime;
        public int DrawRate { get; private set; }

        // Call this once per each Update cycle.
        public void OnUpdate(float deltaTime)
        {
            // Update our stats
            elapsedTime += deltaTime;
            updateCount++;

            // Subtracting one second, instead of resetting to zero, carries the leftover time into
            // the next window.
            if (elapsedTime > Second)
            {
                // A second has passed, save which draw rate (FPS) the CPU/GPU subsystem just achieved.
                elapsedTime -= Second; // Handle any drift
                DrawRate = drawCount;

                // Reset our counter
                drawCount = 0;
            }
        }

        // Notify our class each time the game calls Draw.
        public void OnDraw()
        {
            drawCount++;
        }
    }
}
