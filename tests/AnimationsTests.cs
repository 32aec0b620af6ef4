/*
 * Checks that the sun component turns about Y at its degrees-per-second rate, and only once its
 * movement flag is set, over one simulated second each.
 */
using TerraScape.Animations;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AnimationsTests : EngineTest
    {
        [Fact]
        public void SunMovementTurnsAboutYByDegreesPerSecondOnlyWhileSet()
        {
            var sun = new GameObject("Sun").AddComponent<SunMovement>();
            Set(sun, "degreePerSecond", 90f);

            StandIn.Run(1f);
            Assert.Equal(0f, sun.transform.eulerAngles.y, 3);

            Set(sun, "sunMovement", true);
            StandIn.Run(1f);
            Assert.Equal(90f, sun.transform.eulerAngles.y, 1);
        }
    }
}
