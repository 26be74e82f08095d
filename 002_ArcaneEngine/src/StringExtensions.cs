using System.IO;

/// <summary>
/// String helpers for the paths the configs and logs build.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Returns the string, ending in End.
    /// </summary>
    public static string ToEscapedString(this string Value, string End)
    {
        return Value.EndsWith(End) ? Value : Value + End;
    }

    /// <summary>
    /// Returns a relative path made absolute against BaseDirectory; an absolute path stays as it is.
    /// </summary>
    public static string ToAbsolutePath(this string Path, string BaseDirectory)
    {
        return System.IO.Path.IsPathRooted(Path) ? Path : BaseDirectory + Path;
    }
}
