// Stands in for the maker's Core package, which no registry serves: only what the library calls.
namespace Core.Extensions;

public static class DateTimeExtensions
{
    /// <summary>The same instant with the part below a whole second dropped; <see cref="DateTime.Kind"/> kept.</summary>
    public static DateTime Trim(this DateTime dt) => new(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind);
}
