/*
 * Holds the build timestamp as a compile-time string constant.
 */
namespace RNCService;

public static class BuildInfo
{
    public const string BuildTimestamp = "2026.10.16 09:26:22";
}
