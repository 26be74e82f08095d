/*
 * A mutable class holding two values; as a reference type, a change made through one reference
 * shows through every other.
 */
namespace Arcane.Engine.Tools
{
    /// <summary>
    /// Two values held together.
    /// </summary>
    public sealed class Pair<T1, T2>
    {
        public T1 First { get; set; }
        public T2 Second { get; set; }

        public Pair(T1 First, T2 Second)
        {
            this.First = First;
            this.Second = Second;
        }
    }
}
