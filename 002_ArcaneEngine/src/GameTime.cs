using System;

/// <summary>
/// Represents a tempo/time object in the engine.
/// </summary>
public class GameTime
{
    #region Variables

    /// <summary>
    /// Gets the time.
    /// </summary>
    public DateTime Time { get; private set; }
    /// <summary>
    /// Gets the elapsed time which passed since the last tempo.
    /// </summary>
    public TimeSpan Elapsed { get; private set; }
    /// <summary>
    /// Gets the total elapsed time.
    /// </summary>
    public TimeSpan TotalElapsed { get; private set; }
    /// <summary>
    /// Gets the tempo version of DateTime.MinValue.
    /// </summary>
    public static readonly GameTime Zero = new GameTime(DateTime.MinValue, TimeSpan.Zero, TimeSpan.Zero);

    #endregion

    #region Contructors

    /// <summary>
    /// Initializes a new instance using DateTime.Now.
    /// </summary>
    public GameTime()
        : this(DateTime.Now, TimeSpan.Zero, TimeSpan.Zero)
    {
    }
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="Time">The time being set.</param>
    public GameTime(DateTime Time)
        : this(Time, TimeSpan.Zero, TimeSpan.Zero)
    {
    }
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="Time">The time being set.</param>
    /// <param name="Elapsed">The elapsed time.</param>
    public GameTime(DateTime Time, TimeSpan Elapsed)
        : this(Time, Elapsed, TimeSpan.Zero)
    {
    }
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="Time">The time being set.</param>
    /// <param name="Elapsed">The elapsed time.</param>
    /// <param name="TotalElapsed">The total elapsed time.</param>
    public GameTime(DateTime Time, TimeSpan Elapsed, TimeSpan TotalElapsed)
    {
        this.Time = Time;
        this.Elapsed = Elapsed;
        this.TotalElapsed = TotalElapsed;
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Subtracts the specified date and time from this instance
    /// </summary>
    /// <param name="Time">The time value to subtract</param>
    /// <returns>An time interval which is equals to the time value of this instance minus the specified date and time</returns>
    public TimeSpan Subtract(GameTime Time)
    {
        return this.Subtract(Time.Time);
    }
    /// <summary>
    /// Subtracts the specified date and time from this instance
    /// </summary>
    /// <param name="Time">The time value to subtract</param>
    /// <returns>An time interval which is equals to the time value of this instance minus the specified date and time</returns>
    public TimeSpan Subtract(DateTime Time)
    {
        return this.Time.Subtract(Time);
    }

    /// <summary>
    /// Returns a new instance of GameTime that adds the specified milliseconds in this instance.
    /// </summary>
    /// <param name="Amount">A number of millesecondst (whole or fractional).</param>
    public GameTime AddMilliseconds(double Amount)
    {
        // Only Time moves, and both spans are copied unchanged. For example, 10:00:00.000 plus
        // 1500 gives 10:00:01.500.
        return new GameTime(this.Time.AddMilliseconds(Amount), this.Elapsed, this.TotalElapsed);
    }

    #endregion

    #region Convertierungs

    /// <summary>
    /// Converts the DateTime object into an GameTime object.
    /// </summary>
    public static explicit operator GameTime(DateTime Value)
    {
        // Both spans start at zero. The engine uses this to seed CurrentTime.
        return new GameTime(Value, TimeSpan.Zero, TimeSpan.Zero);
    }

    #endregion

    #region Operators

    #region Equality

    /// <summary>
    /// Indicates whether two GameTime structures are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        GameTime time = obj as GameTime;
        if ((object)time != null)
        {
            // Equality compares all three fields, but ordering compares only Time. Two values with
            // the same Time can be neither less, greater, nor equal.
            return (((time.Time == this.Time) && (time.Elapsed == this.Elapsed)) && (time.TotalElapsed == this.TotalElapsed));
        }
        return false;
    }
    /// <summary>
    /// Indicates whether two GameTime structures are equal.
    /// </summary>
    public static bool operator ==(GameTime v1, GameTime v2)
    {
        // A null side is equal only to another null.
        if (((object)v1 == null) || ((object)v2 == null))
            return ((object)v1 == (object)v2);
        return ((((v1.Time == v2.Time) && (v1.Elapsed == v2.Elapsed)) && (v1.TotalElapsed == v2.TotalElapsed)));
    }
    /// <summary>
    /// Indicates whether two GameTime structures are not equal.
    /// </summary>
    public static bool operator !=(GameTime v1, GameTime v2)
    {
        return !(v1 == v2);
    }

    /// <summary>
    /// Returns a hashcode of this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // Sum of the field hashes, so equal instances get equal hashes.
        return this.Time.GetHashCode() + this.Elapsed.GetHashCode() + this.TotalElapsed.GetHashCode();
    }

    #endregion

    #region Größe/Kapazitätsvergleich

    /// <summary>
    /// Indicates whether one structure is greater than or equal to a second structure.
    /// </summary>
    public static bool operator >=(GameTime v1, GameTime v2)
    {
        // Any null operand makes every ordering operator return false.
        if (((object)v1 == null) || ((object)v2 == null))
            return false;
        return (v1.Time >= v2.Time);
    }
    /// <summary>
    /// Indicates whether one structure is smaller than or equal to a second structure.
    /// </summary>
    public static bool operator <=(GameTime v1, GameTime v2)
    {
        if (((object)v1 == null) || ((object)v2 == null))
            return false;
        return (v1.Time <= v2.Time);
    }
    /// <summary>
    /// Indicates whether one structure is larger than a second structure.
    /// </summary>
    public static bool operator >(GameTime v1, GameTime v2)
    {
        if (((object)v1 == null) || ((object)v2 == null))
            return false;
        return (v1.Time > v2.Time);
    }
    /// <summary>
    /// Indicates whether one structure is smaller than a second structure.
    /// </summary>
    public static bool operator <(GameTime v1, GameTime v2)
    {
        if (((object)v1 == null) || ((object)v2 == null))
            return false;
        return (v1.Time < v2.Time);
    }

    #endregion

    #region Addition/Subtraktion

    /// <summary>
    /// Adds the elapsed times of the second structure to the first structure.
    /// </summary>
    public static GameTime operator +(GameTime v1, GameTime v2)
    {
        // Keeps v1.Time and adds the spans. For example, Elapsed of 2 s plus 3 s gives 5 s. A null
        // operand throws.
        return new GameTime(v1.Time, v1.Elapsed + v2.Elapsed, v1.TotalElapsed + v2.TotalElapsed);
    }
    /// <summary>
    /// Subtracts the elapsed times of the second structure from the first structure, never going below zero.
    /// </summary>
    public static GameTime operator -(GameTime v1, GameTime v2)
    {
        // Each span is clamped at zero. For example, 2 s minus 5 s gives 0, and 5 s minus 2 s
        // gives 3 s.
        TimeSpan elapsed = v2.Elapsed > v1.Elapsed ? TimeSpan.Zero : v1.Elapsed - v2.Elapsed;
        TimeSpan totalElapsed = v2.TotalElapsed > v1.TotalElapsed ? TimeSpan.Zero : v1.TotalElapsed - v2.TotalElapsed;
        return new GameTime(v1.Time, elapsed, totalElapsed);
    }

    /// <summary>
    /// Converts a GameTime structure to a string.
    /// </summary>
    public override string ToString()
    {
        // Uses only Time, in the current culture's format.
        return this.Time.ToString();
    }

    #endregion

    #region DateTime

    /// <summary>
	/// Indicates whether one structure is greater than or equal to a second structure.
    /// </summary>
    public static bool operator >=(GameTime v1, DateTime v2)
    {
        if ((object)v1 == null)
            return false;
        return (v1.Time >= v2);
    }
    /// <summary>
    /// Indicates whether one structure is smaller than or equal to a second structure.
    /// </summary>
    public static bool operator <=(GameTime v1,DateTime v2)
    {
        if ((object)v1 == null)
            return false;
        return (v1.Time <= v2);
    }
    /// <summary>
    /// Indicates whether one structure is larger than a second structure.
    /// </summary>
    public static bool operator >(GameTime v1, DateTime v2)
    {
        if ((object)v1 == null)
            return false;
        return (v1.Time > v2);
    }
    /// <summary>
    /// Indicates whether one structure is smaller than a second structure.
    /// </summary>
    public static bool operator <(GameTime v1, DateTime v2)
    {
        if ((object)v1 == null)
            return false;
        return (v1.Time < v2);
    }
    /// <summary>
    /// Indicates whether one structure is greater than or equal to a second structure.
    /// </summary>
    public static bool operator >=(DateTime v1, GameTime v2)
    {
        // These DateTime-first overloads do no null check, so a null v2 throws a
        // NullReferenceException.
        return v1 >= v2.Time;
    }
    /// <summary>
    /// Indicates whether one structure is smaller than or equal to a second structure.
    /// </summary>
    public static bool operator <=(DateTime v1, GameTime v2)
    {
        return v1 <= v2.Time;
    }
    /// <summary>
    /// Indicates whether one structure is larger than a second structure.
    /// </summary>
    public static bool operator >(DateTime v1, GameTime v2)
    {
        return v1 > v2.Time;
    }
    /// <summary>
    /// Indicates whether one structure is smaller than a second structure.
    /// </summary>
    public static bool operator <(DateTime v1, GameTime v2)
    {
        return v1 < v2.Time;
    }

    #endregion

    #endregion
}
