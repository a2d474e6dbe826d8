/*
 * Tests the version-two work endpoints by calling their static handlers directly with a
 * WorkService over a freshly seeded context. Each handler's typed result is checked, and for
 * writes the stored row is checked too. Each test builds its own context through the helper, so no
 * state passes between tests. The assertions rely on the two seeded works getting ids 1 and 2 in
 * the order they were added.
 */
using DailyWork;
using Microsoft.AspNetCore.Http.HttpResults;

namespace DailyWorkTest;

/// <summary>
/// Version two through the real WorkService on a context from MockDB. Each test clears the change
/// tracker before reading back, so the checks see what was saved to the store.
/// </summary>
public class WorkUnitTestService
{
    /// <summary>
    /// Seeds the first work with a secret and left incomplete, and the second as complete with no
    /// secret. Clearing the tracker after saving means the service has to load rows from the store
    /// rather than reuse instances already tracked here.
    /// </summary>
    private static async Task<WorkDb> ContextWithTwoWorks()
    {
        WorkDb context = new MockDB().CreateDbContext();
        context.Works.Add(new Work { Name = "Test Name 1", TimeStart = "Start 1", TimeEnd = "End 1", Secret = "Secret 1" });
        context.Works.Add(new Work { Name = "Test Name 2", TimeStart = "Start 2", TimeEnd = "End 2", IsComplete = true });
        await context.SaveChangesAsync();
        context.ChangeTracker.Clear();
        return context;
    }

    [Fact]
    public async Task GetCompletedWork()
    {
        await using WorkDb context = await ContextWithTwoWorks();

        Ok<List<Work>> result = await WorkEndpointV2.GetCompletedWork(new WorkService(context));

        // Only the second seeded work is complete, so exactly one item with id 2 is expected.
        Assert.Collection(result.Value, w => Assert.Equal(2, w.Id));
    }

    [Fact]
    public async Task GetWorkById()
    {
        await using WorkDb context = await ContextWithTwoWorks();

        Results<Ok<Work>, NotFound> result = await WorkEndpointV2.GetWorkById(1, new WorkService(context));

        // The response leaves the secret out.
        Work work = Assert.IsType<Ok<Work>>(result.Result).Value;
        Assert.Equal("Test Name 1", work.Name);
        Assert.Null(work.Secret);
    }

    [Fact]
    public async Task UpdateWork()
    {
        await using WorkDb context = await ContextWithTwoWorks();
        Work updatedWork = new Work { Name = "Updated name", TimeStart = "New start", TimeEnd = "New end", IsComplete = true };

        Results<NoContent, NotFound> result = await WorkEndpointV2.UpdateWorkById(1, updatedWork, new WorkService(context));

        Assert.IsType<NoContent>(result.Result);
        context.ChangeTracker.Clear();
        Work workInDb = await context.Works.FindAsync(1);
        Assert.Equal("Updated name", workInDb.Name);
        Assert.True(workInDb.IsComplete);
        // The update body set no secret, so this shows that a full update keeps the stored secret.
        Assert.Equal("Secret 1", workInDb.Secret);
    }

    [Fact]
    public async Task UpdateWorkByPatch()
    {
        await using WorkDb context = await ContextWithTwoWorks();

        var result = await WorkEndpointV2.UpdateWorkByIdWithPatch(2, new WorkDto { Name = "Patched name", IsComplete = false },
            new WorkService(context));

        Assert.IsType<NoContent>(result);
        context.ChangeTracker.Clear();
        Work workInDb = await context.Works.FindAsync(2);
        Assert.Equal("Patched name", workInDb.Name);
        Assert.False(workInDb.IsComplete);
        // The patch gave only a name and completion, so the stored start time must be unchanged.
        Assert.Equal("Start 2", workInDb.TimeStart);
    }

    [Fact]
    public async Task DeleteWork()
    {
        await using WorkDb context = await ContextWithTwoWorks();

        Results<NoContent, NotFound> result = await WorkEndpointV2.DeleteWorkById(1, new WorkService(context));

        Assert.IsType<NoContent>(result.Result);
        // Enumerating the set runs a query, so this reads the store and expects only work 2 to
        // remain.
        Assert.Collection(context.Works, w => Assert.Equal(2, w.Id));
    }
}
