/*
 * Treats a string as having a value only when it is neither null nor empty.
 */
namespace AppEngine.Extensions;

public static class StringExtensions
{
    public static bool HasValue(this string? value) => !string.IsNullOrEmpty(value);
}
