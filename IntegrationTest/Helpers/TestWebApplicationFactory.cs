/*
 * Points the app's WorkDb at a SQLite file in the local application data folder, and wipes and
 * recreates that database while the test host's services are configured, so each factory starts
 * with an empty schema.
 */
using DailyWork;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace IntegrationTests.Helpers;

public class TestWebApplicationFactory<TProgram> : WebApplicationFactory<TProgram> where TProgram : class
{
    protected override IHost CreateHost(IHostBuilder builder)
    {
        builder.ConfigureServices(services =>
        {
            // Remove the existing configuration for the WorkDb context in the application's service collection
            services.RemoveAll<IDbContextOptionsConfiguration<WorkDb>>();
            services.AddDbContext<WorkDb>((serviceProvider, options) =>
                {
                    string localPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    options.UseSqlite($"Data Source={System.IO.Path.Join(localPath, "Integration_tests.db")}");
                },
                contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

            // A temporary provider built from the edited collection resolves the replacement
            // WorkDb before the host exists, and it is disposed once the schema is reset.
            using var serviceProvider = services.BuildServiceProvider();

            using (var scope = serviceProvider.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<WorkDb>();
                // Deleting first clears rows left in the file by earlier runs.
                context.Database.EnsureDeleted();
                context.Database.EnsureCreated();
            }
        });
        return base.CreateHost(builder);
    }
}
