/*
 * Records a loot container's open time at construction.
 */
namespace Game.Loot
{
    internal class LootContainerSnapshot
    {
        public float OpenTime;

        public LootContainerSnapshot(LootContainer container)
        {
            // Copied once, so later container changes don't alter it.
            OpenTime = container.openTime;
        }
    }
}
