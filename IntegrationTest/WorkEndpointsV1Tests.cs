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
/// Tests in the "Sequential" collection never run in parallel, which matters because every class
/// shares one SQLite file on disk.
/// </summary>
[Collection("Sequential")]
public class WorkEndpointsV1Tests : IClassFixture<TestWebApplicationFactory<Program>>
{
    // Test instances are created/destroyed for each test, but the require a fixture instance overall
    // It each test takes too long to startup a web server instance, then the encompasing class should
    // only create one fixture instance, via IClassFixture<>.
    private readonly TestWebApplicationFactory<Program> _factory;
    private readonly HttpClient _httpClient;

    public WorkEndpointsV1Tests(TestWebApplicationFactory<Program> factory)
    {
        _factory = factory;
        // One client per test instance; it talks to the in-memory test server, so no real port is
        // opened.
        _httpClient = factory.CreateClient();
    }

    /// <summary>
    /// Each row pairs an invalid DTO with the single validation message the endpoint is expected to
    /// return for it.
    /// </summary>
    public static IEnumerable<object[]> InvalidWorks =>
        new List<object[]>
        {
            new object[]
            {
                new WorkDto
                {
                    // An empty name must trip the empty check, not the length check, so only one
                    // message comes back.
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
                    // Two characters is one below the minimum of three, so this hits the length
                    // rule alone.
                    Name = "no",
                    TimeStart = "Test Time Start",
                    TimeEnd = "Test Time End",
                    IsComplete = false
                },
                "Name length < 3"
            }
        };

    [Fact]
    public async Task GetRootReturnsGreeting()
    {
        Assert.Equal("Welcome to Minimal API Project", await _httpClient.GetStringAsync("/"));
    }

    [Theory]
    [MemberData(nameof(InvalidWorks))]
    public async Task PostWorkWithValidationProblems(WorkDto work, string errorMessage)
    {
        //* Act: Post a Item to the /works endpoint
        var response = await _httpClient.PostAsJsonAsync(requestUri: "/works/v1", value: work);

        //* Assert: Ensure the request failed and returned the correct validation error
        Assert.Equal(expected: HttpStatusCode.BadRequest, actual: response.StatusCode);
        HttpValidationProblemDetails? problemResult =
            await response.Content.ReadFromJsonAsync<HttpValidationProblemDetails>();
        // Also guards the next line, since Assert.Collection cannot take a null dictionary.
        Assert.NotNull(problemResult?.Errors);
        // Assert.Collection with one inspector fails unless exactly one field has errors; only
        // that field's first message is compared.
        Assert.Collection(problemResult.Errors, error => Assert.Equal(errorMessage, error.Value.First()));
    }

    [Fact]
    public async Task PostWorkWithValidParameters()
    {
        //* Arrange: Fetch the database context
        using (IServiceScope scope = _factory.Services.CreateScope())
        {
            // The context is resolved and released without use; the database was already reset
            // when the host was built.
            var db = scope.ServiceProvider.GetService<WorkDb>();
        }

        //* Act: Post a Item to the /works endpoint
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                                           requestUri: "/works/v1",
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

        var works = await _httpClient.GetFromJsonAsync<List<Work>>("/works/v1");
        Assert.NotNull(works);
        // Passes only while the table held nothing before this post; a second valid post in the
        // same database would make it fail.
        Assert.Single(works);
        Assert.Collection(works, work =>
        {
            // Read back through the API, so the stored values are checked after a full round trip.
            Assert.Equal("Test Name", work.Name);
            Assert.Equal("Test Time Start", work.TimeStart);
            Assert.Equal("Test Time End", work.TimeEnd);
            Assert.False(work.IsComplete);
        });
    }
}
