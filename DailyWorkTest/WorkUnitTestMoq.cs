/*
 * Tests each static WorkEndpointV2 handler by calling it directly with a Moq mock of IWorkService
 * and checking the typed result it returns. Setups decide what the service answers for a given id.
 * Callbacks capture the Work handed to Add, Update or Remove so the test can inspect it
 * afterwards. Verify calls then pin how many times the handler reached Find, Update or Remove.
 * Each test builds its own mock, so no state is shared between tests.
 */
using DailyWork;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Moq;
using Xunit;

namespace DailyWorkTest;

public class WorkUnitTestMoq
{
    [Fact]
    public async Task GetWorkByIdIfNotExists()
    {
        var mock = new Mock<IWorkService>();

        // Setup with no Returns makes Moq return a default value for the call, so Find(3)
        // yields no item and the endpoint is expected to answer NotFound.
        mock.Setup(m => m.Find(3));

        // GetWorkById returns a Results union whose Result property holds the branch the handler
        // chose, which is why the assertion inspects Result and not the response itself.
        Results<Ok<Work>, NotFound> response = await WorkEndpointV2.GetWorkById(3, mock.Object);

        Assert.IsType<NotFound>(response.Result);
    }

    [Fact]
    public async Task GetAllWork()
    {
        var mock = new Mock<IWorkService>();

        // ReturnsAsync wraps the list in a completed task; the two items differ in Id and
        // IsComplete so the ordered checks below can tell them apart.
        mock.Setup(m => m.GetAll())
            .ReturnsAsync(
            [
            new Work { Id = 1, Name = "Test Name 1", TimeStart = "Test TimeStart 1", TimeEnd = "Test TimeEnd 1", IsComplete = false },
            new Work { Id = 2, Name = "Test Name 2", TimeStart = "Test TimeStart 2", TimeEnd = "Test TimeEnd 2", IsComplete = true },
            ]);

        Ok<List<Work>> result = await WorkEndpointV2.GetAllWork(mock.Object);

        Assert.IsType<Ok<List<Work>>>(result);

        Assert.NotNull(result.Value);

        Assert.NotEmpty(result.Value);

        // Assert.Collection requires exactly two elements and checks them in order, so the test
        // expects the handler to pass the service list through without dropping or reordering
        // items.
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
        var mock = new Mock<IWorkService>();

        // The service answer already holds only a completed item, so this checks that the handler
        // returns that list in an Ok result, not any filtering of its own.
        mock.Setup(m => m.GetCompleteWork())
            .ReturnsAsync(
            [
            new Work {Id = 2, Name = "Test Name 2", TimeStart = "Test TimeStart 2", TimeEnd = "Test TimeEnd 2", IsComplete = true },
            ]);

        Ok<List<Work>> result = await WorkEndpointV2.GetCompletedWork(mock.Object);

        Assert.IsType<Ok<List<Work>>>(result);

        Assert.NotNull(result.Value);

        Assert.NotEmpty(result.Value);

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

        var mock = new Mock<IWorkService>();

        var existingWork = new Work() { Id = 1, Name = "Test Name", TimeStart = "Test TimeStart", TimeEnd = "Test TimeEnd", IsComplete = false };

        mock.Setup(m => m.Find(1))
             .ReturnsAsync(existingWork);

        Results<Ok<Work>, NotFound> response = await WorkEndpointV2.GetWorkById(1, mock.Object);

        var okResult = Assert.IsType<Ok<Work>>(response.Result);

        // Assert.Equivalent compares public property values, so the test passes whether the
        // handler returns this same instance or a copy with equal fields.
        Assert.Equivalent(existingWork, okResult.Value);
    }

    [Fact]
    public async Task CreateWork()
    {
        var mock = new Mock<IWorkService>();

        var works = new List<Work>();

        // Add has no return setup; the callback records each item passed in, so the test can
        // check exactly one item reached the service unchanged.
        mock.Setup(m => m.Add(It.IsAny<Work>()))
             .Callback<Work>(a => works.Add(a));

        var newWork = new Work() { Id = 1, Name = "Test Name", TimeStart = "Test TimeStart", TimeEnd = "Test TimeEnd", IsComplete = false };

        // Only the existence of the Created result is checked below, not its location or body; the
        // real check is what reached the service.
        Created<Work> response = await WorkEndpointV2.CreateWork(newWork, mock.Object);

        Assert.NotNull(response);

        Assert.Single(works);

        Assert.Collection(works,
        work =>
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
        var mock = new Mock<IWorkService>();

        // Starts as an empty Work, so if Update is never called the equivalence check below fails
        // on the four fields set on work.
        var updatedWork = new Work();

        // The stored Work carries Id 1, since PUT keeps the stored Id and copies only the four
        // fields from the body; Find must also find something so the endpoint goes on to Update.
        mock.Setup(m => m.Find(1)).ReturnsAsync(new Work() { Id = 1 });

        mock.Setup(m => m.Update(It.IsAny<Work>()))
             .Callback<Work>(w => updatedWork = w);

        var work = new Work() { Id = 1, Name = "Test Name", TimeStart = "Test TimeStart", TimeEnd = "Test TimeEnd", IsComplete = false };

        Results<NoContent, NotFound> response = await WorkEndpointV2.UpdateWorkById(1, work, mock.Object);

        Assert.NotNull(response);

        // Both work and the stored item carry Id 1, so all five properties must match the request
        // body for this to pass.
        Assert.Equivalent(work, updatedWork);

        mock.Verify(m => m.Find(1), Times.Once);
        mock.Verify(m => m.Update(It.IsAny<Work>()), Times.Once);
    }

    [Fact]
    public async Task UpdateWorkByPatch()
    {
        var mock = new Mock<IWorkService>();

        // This one WorkDto is both the PATCH body and the capture target: it starts with no fields
        // set, and the Update callback then overwrites it with the Work the handler saved.
        var updatedWork = new WorkDto();

        var existingWork = new Work() { Id = 2, Name = "Test Name 2", TimeStart = "Test TimeStart 2", TimeEnd = "Test TimeEnd 2", IsComplete = false };

        mock.Setup(m => m.Find(2)).ReturnsAsync(existingWork);

        mock.Setup(m => m.Update(It.IsAny<Work>()))
             .Callback<Work>(w =>
             {
                 updatedWork.Name = w.Name;
                 updatedWork.TimeStart = w.TimeStart;
                 updatedWork.TimeEnd = w.TimeEnd;
                 updatedWork.IsComplete = w.IsComplete;
             });

        IResult response = await WorkEndpointV2.UpdateWorkByIdWithPatch(2, updatedWork, mock.Object);

        Assert.NotNull(response);

        Assert.IsType<NoContent>(response);

        Assert.NotNull(updatedWork);
        // The expected values are exactly those of existingWork, so the test expects fields left
        // unset in the patch body to keep their stored values.
        Assert.Equal("Test Name 2", updatedWork.Name);
        Assert.Equal("Test TimeStart 2", updatedWork.TimeStart);
        Assert.Equal("Test TimeEnd 2", updatedWork.TimeEnd);
        Assert.False(updatedWork.IsComplete);

        // Times.Once confirms the handler looked the item up once and saved it once.
        mock.Verify(m => m.Find(2), Times.Once);
        mock.Verify(m => m.Update(It.IsAny<Work>()), Times.Once);

    }

    [Fact]
    public async Task DeleteWork()
    {
        var mock = new Mock<IWorkService>();

        var works = new List<Work>();

        var existingWork = new Work() { Id = 1, Name = "Test Name", TimeStart = "Test TimeStart", TimeEnd = "Test TimeEnd", IsComplete = false };

        // Find must return an item here, or the handler would answer NotFound and never reach
        // Remove.
        mock.Setup(m => m.Find(1)).ReturnsAsync(existingWork);

        // The list starts empty, so Remove finds nothing; the real checks are the NoContent result
        // and the single Remove call.
        mock.Setup(m => m.Remove(It.IsAny<Work>()))
             .Callback<Work>(w => works.Remove(w));

        Results<NoContent, NotFound> response = await WorkEndpointV2.DeleteWorkById(1, mock.Object);

        Assert.NotNull(response);

        Assert.Equal(typeof(NoContent), response.Result.GetType());

        Assert.Empty(works);
        mock.Verify(m => m.Find(1), Times.Once);
        mock.Verify(m => m.Remove(It.IsAny<Work>()), Times.Once);
    }

}
