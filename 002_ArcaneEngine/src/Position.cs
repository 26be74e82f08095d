
/// <summary>A structure representing a 2D position with X, Y and orientation/rotation.</summary>
public struct Position
{
    /// <summary>The X/Horizontal axis</summary>
    public uint X { get; set; }

    /// <summary>The Y/Vertical axis</summary>
    public uint Y { get; set; }

    /// <summary>The orientation/rotation</summary>
    public byte Rotation { get; set; }

    /// <summary>Initializes a new instance of the <see cref="Position"/> struct.</summary>
    public Position(uint X, uint Y)
        : this()
    {
        // Chaining to this() zeroes every field first, which struct auto-properties require before
        // they are assigned. Rotation stays 0 here.
        this.X = X;
        this.Y = Y;
    }
    /// <summary>Initializes a new instance of the <see cref="Position"/> struct.</summary>
    /// <param name="Rotation">The orientation/rotation.</param>
    public Position(uint X, uint Y, byte Rotation)
        : this()
    {
        this.X = X;
        this.Y = Y;
        this.Rotation = Rotation;
    }
}
