/*
 * Registers the testing platform's MSBuild and telemetry extensions on a test application builder,
 * passing the command-line arguments through to each hook.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Testing.Platform.Builder;

namespace IntegrationTest;

[ExcludeFromCodeCoverage]
internal static class SelfRegisteredExtensions
{
    public static void AddSelfRegisteredExtensions(this ITestApplicationBuilder builder, string[] args)
    {
        Microsoft.Testing.Platform.MSBuild.TestingPlatformBuilderHook.AddExtensions(builder, args);
        Microsoft.Testing.Extensions.Telemetry.TestingPlatformBuilderHook.AddExtensions(builder, args);
    }
}
