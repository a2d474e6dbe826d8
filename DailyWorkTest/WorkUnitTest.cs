/*
 * Tests call the static WorkEndpointV1 handlers directly, with no HTTP pipeline, passing each one
 * a WorkDb from MockDB. Each test creates its own context, seeds Work rows and saves them where
 * needed, and calls one handler. It then checks the typed result and, for writes, what the context
 * now holds. Because each context gets a fresh in-memory database, the expected Ids 1 and 2 depend
 * on the store starting empty and on keys being assigned in insert order.
 */
using DailyWork;
using Microsoft.AspNetCore.Http.HttpResults;

namespace DailyWorkTest;

public class WorkUnitTest
{
    [Fact]
    public async Task GetWorkByIdIfNotExists()
    {
        // No rows are seeded, so Id 1 cannot be found and the handler is expected to take its
        // NotFound branch.
        await using WorkDb context = new MockDB().CreateDbContext();
        Results<Ok<Work>, NotFound> result = await WorkEndpointV1.GetWorkById(1, context);
        Assert.IsType<Results<Ok<Work>, NotFound>>(result);

        // The cast throws InvalidCastException if the handler returned Ok instead, and that is
        // what fails the test in that case.
        NotFound notFoundResult = (NotFound)result.Result;
        Assert.NotNull(notFoundResult);
    }

    [Fact]
    public async Task GetAllWork()
    {
        await using WorkDb context = new MockDB().CreateDbContext();
        context.Works.Add(new Work
        {
            Name = "Test Name 1",
            TimeStart = "Test TimeStart 1",
            TimeEnd = "Test TimeEnd 1",
            IsComplete = false
        });
        context.Works.Add(new Work
        {
            Name = "Test Name 2",
            TimeStart = "Test TimeStart 2",
            TimeEnd = "Test TimeEnd 2",
            IsComplete = true
        });

        // The rows must be saved before the handler runs, because it reads the store through this
        // same context and the seeded items get Ids 1 and 2 on this save.
        await context.SaveChangesAsync();

        Ok<Work[]> result = await WorkEndpointV1.GetAllWork(context);

        Assert.IsType<Ok<Work[]>>(result);
        Assert.NotNull(result.Value);
        Assert.NotEmpty(result.Value);

        // Assert.Collection requires exactly one returned item per inspector, matched in order, so
        // this also checks that both rows come back in insert order.
        Assert.Collection(result.Value,
            work1 =>
            {
                Assert.Equal(1, work1.Id);
                Assert.Equal("Test Name 1", work1.Name);
                Assert.False(work1.IsComplete);
            },
            work2 =>
            {
                Assert.Equal(2, work2.Id);
                Assert.Equal("Test Name 2", work2.Name);
                Assert.True(work2.IsComplete);
            });
    }

    [Fact]
    public async Task GetCompletedWork()
    {
        await using WorkDb context = new MockDB().CreateDbContext();

        context.Works.Add(new Work
        {
            Name = "Test Name 1",
            TimeStart = "Test TimeStart 1",
            TimeEnd = "Test TimeEnd 1",
            IsComplete = false
        });
        context.Works.Add(new Work
        {
            Name = "Test Name 2",
            TimeStart = "Test TimeStart 2",
            TimeEnd = "Test TimeEnd 2",
            IsComplete = true
        });
        
        await context.SaveChangesAsync();

        // Of the two seeded rows, only the second has IsComplete set to true.
        Ok<Work[]> result = await WorkEndpointV1.GetCompletedWork(context);

        Assert.IsType<Ok<Work[]>>(result);
        Assert.NotNull(result.Value);
        Assert.NotEmpty(result.Value);

        // A single inspector means the assertion fails unless exactly one item comes back: the
        // completed one with Id 2.
        Assert.Collection(result.Value,
            w =>
            {
                Assert.Equal(2, w.Id);
                Assert.Equal("Test Name 2", w.Name);
                Assert.True(w.IsComplete);
            });
    }

    [Fact]
    public async Task GetWorkById()
    {
        await using WorkDb context = new MockDB().CreateDbContext();

        context.Works.Add(new Work
        {
            Name = "Test Name",
            TimeStart = "Test TimeStart",
            TimeEnd = "Test TimeEnd",
            IsComplete = false
        });
        await context.SaveChangesAsync();

        Results<Ok<Work>, NotFound> result = await WorkEndpointV1.GetWorkById(1, context);

        Assert.IsType<Results<Ok<Work>, NotFound>>(result);
        // The cast throws if the handler took its NotFound branch for the row just saved with Id
        // 1.
        Ok<Work> okResult = (Ok<Work>)result.Result;

        Assert.NotNull(okResult.Value);
        Assert.Equal(1, okResult.Value.Id);
    }

    [Fact]
    public async Task CreateWork()
    {
        await using WorkDb context = new MockDB().CreateDbContext();
        Work newWork = new Work
        {
            Name = "Test Name",
            TimeStart = "Test TimeStart",
            TimeEnd = "Test TimeEnd",
            IsComplete = false
        };

        // The item is not added to the context beforehand, so the handler is expected to add and
        // save it itself.
        Created<Work> result = await WorkEndpointV1.CreateWork(newWork, context);

        Assert.IsType<Created<Work>>(result);
        Assert.NotNull(result);
        Assert.NotNull(result.Location);

        Assert.NotEmpty(context.Works);
        // Enumerating context.Works queries the in-memory store, which holds only saved rows, so
        // this confirms exactly one row was persisted with these fields and Id 1.
        Assert.Collection(context.Works, work =>
        {
            Assert.Equal(1, work.Id);
            Assert.Equal("Test Name", work.Name);
            Assert.Equal("Test TimeStart", work.TimeStart);
            Assert.Equal("Test TimeEnd", work.TimeEnd);
            Assert.False(work.IsComplete);
        });
    }

    [Fact]
    public async Task UpdateWork()
    {
        await using WorkDb context = new MockDB().CreateDbContext();
        context.Works.Add(new Work
        {
            Name = "Exiting test name",
            TimeStart = "Test TimeStart",
            TimeEnd = "Test TimeEnd",
            IsComplete = false
        });
        
        await context.SaveChangesAsync();

        Work updatedWork = new Work
        {
            Name = "Updated test name",
            TimeStart = "Updated Test TimeStart",
            TimeEnd = "Updated Test TimeEnd",
            IsComplete = true
        };

        // The replacement object has no Id set, so the row to update is chosen by the id argument
        // 1.
        Results<NoContent, NotFound> result = await WorkEndpointV1.UpdateWorkById(1, updatedWork, context);

        Assert.IsType<Results<NoContent, NotFound>>(result);
        NoContent noContentResult = (NoContent)result.Result;
        Assert.NotNull(noContentResult);

        // FindAsync checks the context's tracked entities first, so it returns the instance the
        // handler changed through this same context.
        Work workInDb = await context.Works.FindAsync(1);
        Assert.NotNull(workInDb);
        Assert.Equal("Updated test name", workInDb.Name);
        Assert.True(workInDb.IsComplete);
    }

    [Fact]
    public async Task UpdateWorkByPatch()
    {
        await using WorkDb context = new MockDB().CreateDbContext();
        context.Works.Add(new Work
        {
            Name = "Exiting test name",
            TimeStart = "Test TimeStart",
            TimeEnd = "Test TimeEnd",
            IsComplete = false
        });
        
        await context.SaveChangesAsync();

        WorkDto updatedWork = new WorkDto
        {
            Name = "Updated test name",
            TimeStart = "Updated Test TimeStart",
            TimeEnd = "Updated Test TimeEnd",
            IsComplete = true
        };

        // This handler takes a WorkDto rather than a Work, and its result is checked as a bare
        // NoContent instead of a Results union.
        var result = await WorkEndpointV1.UpdateWorkByIdWithPatch(1, updatedWork, context);

        Assert.IsType<NoContent>(result);
        NoContent noContentResult = (NoContent)result;
        Assert.NotNull(noContentResult);

        Work workInDb = await context.Works.FindAsync(1);
        Assert.NotNull(workInDb);
        Assert.Equal("Updated test name", workInDb.Name);
        Assert.True(workInDb.IsComplete);
    }

    [Fact]
    public async Task DeleteWork()
    {
        await using WorkDb context = new MockDB().CreateDbContext();
        
        // The Id is set explicitly, so the delete targets a known key rather than a generated one.
        Work existingWork = new Work
        {
            Id = 1,
            Name = "Existing test name",
            TimeStart = "Test TimeStart",
            TimeEnd = "Test TimeEnd",
            IsComplete = false
        };
        
        context.Works.Add(existingWork);
        
        await context.SaveChangesAsync();

        var result = await WorkEndpointV1.DeleteWorkById(existingWork.Id, context);

        Assert.IsType<Results<NoContent, NotFound>>(result);
        NoContent noContentResult = (NoContent)result.Result;
        Assert.NotNull(noContentResult);

        // An empty set shows that the handler both removed the row and saved the change.
        Assert.Empty(context.Works);
    }
}
