/*
 * Checks that a snapshot keeps the container's openTime from when it was taken, unaffected by a
 * later change to the container.
 */
using Game.Loot;
using Xunit;

namespace Security.Tests
{
    public class LootContainerSnapshotTests
    {
        [Fact]
        public void SnapshotKeepsTheOpenTimeItWasTakenWith()
        {
            var container = new LootContainer { openTime = 12.5f };
            var snapshot = new LootContainerSnapshot(container);

            container.openTime = 40f;

            Assert.Equal(12.5f, snapshot.OpenTime);
        }
    }
}
