using System.Collections;
using System.Net;
using System.Net.Http.Json;
using DailyWork;
using IntegrationTests.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IntegrationTest;

/// <summary>
/// Shares the "Sequential" collection with the v1 tests so both never touch the same SQLite file at
/// once.
/// </summary>
[Collection("Sequential")]
public class WorkEndpointsV2Tests : IClassFixture<TestWebApplicationFactory<Program>>
{
    // Test instances are created/destroyed for each test, but the require a fixture instance overall
    // It each test takes too long to startup a web server instance, then the encompasing class should
    // only create one fixture instance, via IClassFixture<>.
    private readonly TestWebApplicationFactory<Program> _factory;
    private readonly HttpClient _httpClient;

    public WorkEndpointsV2Tests(TestWebApplicationFactory<Program> factory)
    {
        _factory = factory;
        // One client per test instance, bound to the in-memory test server from the shared
        // fixture.
        _httpClient = factory.CreateClient();
    }

    /// <summary>
    /// Same cases as the v1 tests, so both API versions must enforce identical rules and messages.
    /// </summary>
    public static IEnumerable<object[]> InvalidWorks =>
        new List<object[]>
        {
            new object[]
            {
                new WorkDto
                {
                    // Empty name should yield only "Name is empty", not also the length message.
                    Name = "",
                    TimeStart = "Test Time Start",
                    TimeEnd = "Test Time End",
                    IsComplete = false
                },
                "Name is empty"
            },
            new object[]
            {
                new WorkDto
                {
                    // Length 2 is just below the minimum of 3.
                    Name = "no",
                    TimeStart = "Test Time Start",
                    TimeEnd = "Test Time End",
                    IsComplete = false
                },
                "Name length < 3"
            }
        };

    [Theory]
    [MemberData(nameof(InvalidWorks))]
    public async Task PostWorkWithValidationProblems(WorkDto work, string errorMessage)
    {
        //* Act: Post a Item to the /works endpoint
        var response = await _httpClient.PostAsJsonAsync(requestUri: "/works/v2", value: work);

        //* Assert: Ensure the request failed and returned the correct validation error
        Assert.Equal(expected: HttpStatusCode.BadRequest, actual: response.StatusCode);
        HttpValidationProblemDetails? problemResult =
            await response.Content.ReadFromJsonAsync<HttpValidationProblemDetails>();
        Assert.NotNull(problemResult?.Errors);
        // Fails unless there is exactly one error entry, and only its first message is compared.
        Assert.Collection(problemResult.Errors, error => Assert.Equal(errorMessage, error.Value.First()));
    }

    [Fact]
    public async Task PostWorkWithValidParameters()
    {
        //* Arrange: Fetch the database context
        using (IServiceScope scope = _factory.Services.CreateScope())
        {
            // Resolved and disposed without use; the reset happens when the factory builds the
            // host.
            var db = scope.ServiceProvider.GetService<WorkDb>();
        }

        //* Act: Post a Item to the /works endpoint
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                                           requestUri: "/works/v2",
                                           value: new WorkDto
                                           {
                                               Name = "Test Name",
                                               TimeStart = "Test Time Start",
                                               TimeEnd = "Test Time End",
                                               IsComplete = false
                                           });
        //* Assert: Ensure the request was successful and mutated the database as expected
        Assert.Equal(expected: HttpStatusCode.Created, actual: response.StatusCode);
        // The Location must lead back to the created work through the group's own route.
        Assert.Equal(HttpStatusCode.OK, (await _httpClient.GetAsync(response.Headers.Location)).StatusCode);

        // Depends on the v2 list reading the same table the v2 post wrote to.
        var works = await _httpClient.GetFromJsonAsync<List<Work>>("/works/v2");
        Assert.NotNull(works);
        // Holds only if no other test stored a valid task in this database before it.
        Assert.Single(works);
        Assert.Collection(works, work =>
        {
            Assert.Equal("Test Name", work.Name);
            Assert.Equal("Test Time Start", work.TimeStart);
            Assert.Equal("Test Time End", work.TimeEnd);
            Assert.False(work.IsComplete);
        });
    }
}
