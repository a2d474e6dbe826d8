/*
 * Creates WorkDb contexts on the EF Core in-memory provider, each under a database name built from
 * the current UTC file time.
 */
using DailyWork;
using Microsoft.EntityFrameworkCore;

namespace DailyWorkTest;

public class MockDB : IDbContextFactory<WorkDb>
{
    public WorkDb CreateDbContext()
    {
        DbContextOptionsBuilder<WorkDb> optionsBuilder = new DbContextOptionsBuilder<WorkDb>();
        DbContextOptions<WorkDb> options =
            optionsBuilder.UseInMemoryDatabase($"TestDb-{DateTime.Now.ToFileTimeUtc()}").Options;

        return new WorkDb(options);
    }
}
