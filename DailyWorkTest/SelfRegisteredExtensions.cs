/*
 * Registers testing platform extensions on a test application builder by passing the builder and
 * the command-line arguments to two hooks in turn: first the MSBuild hook, then telemetry.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Testing.Platform.Builder;
using Microsoft.Testing.Platform.MSBuild;
using TestingPlatformTelemetry = Microsoft.Testing.Extensions.Telemetry.TestingPlatformBuilderHook;

namespace DailyWorkTest;

[ExcludeFromCodeCoverage]
internal static class SelfRegisteredExtensions
{
    public static void AddSelfRegisteredExtensions(this ITestApplicationBuilder builder, string[] args)
    {
        TestingPlatformBuilderHook.AddExtensions(builder, args);
        TestingPlatformTelemetry.AddExtensions(builder, args);
    }
}
