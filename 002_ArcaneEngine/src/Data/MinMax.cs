namespace Arcane.Engine.Data
{
    /// <summary>
    /// A range of two values, such as the minimum and maximum damage of a weapon.
    /// </summary>
    public struct MinMax<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }

        public MinMax(T Min, T Max)
            : this()
        {
            this.Min = Min;
            this.Max = Max;
        }
    }
}
