/*
 * A mutable holder for one float, openTime, which the example snapshots and then changes.
 */
namespace Game.Loot
{
    internal class LootContainer
    {
        public float openTime;
    }
}
