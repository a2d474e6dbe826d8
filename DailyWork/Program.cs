using System.Linq.Expressions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using DailyWork;

public class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The service is transient but receives the scoped WorkDb, so within a request it works on
        // the same tracked entities as any other user of the context.
        builder.Services.AddTransient<DailyWork.IWorkService, DailyWork.WorkService>();
        // Every context built with the same store name shares one in-memory store, so data lives
        // only as long as the process. The context is scoped, so one request gets one instance.
        builder.Services.AddDbContext<DailyWork.WorkDb>(
            opt => opt.UseInMemoryDatabase("WorkDatabase"),
            ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        var app = builder.Build();

        if (app.Environment.IsDevelopment()) { }

        // The root path returns a fixed plain-text greeting and never touches the store.
        app.MapGet("/", string () => "Welcome to Minimal API Project");
        // Both versions expose the same routes. Version one uses the context directly and version
        // two goes through IWorkService.
        app.MapGroup("/works/v1").WorkAPIV1();
        app.MapGroup("/works/v2").WorkAPIV2();

        app.Run();
    }
}

//==================== Dtos ========================
namespace DailyWork
{
    /// <summary>
    ///     Tool for data validation.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        ///     Check whether the work name is empty or shorter than three characters.
        /// </summary>
        public static Dictionary<string, string[]> IsValid(Work w)
        {
            var validationErrors = new Dictionary<string, string[]>();
            if (string.IsNullOrEmpty(w.Name))
                validationErrors.TryAdd("work.name.errors", ["Name is empty"]);
            // A null name gives a null comparison here, which is false, so a null name is reported
            // only by the check above. TryAdd keeps the first message, so an empty name yields
            // just "Name is empty", while "ab" yields "Name length < 3".
            if (w.Name?.Length < 3)
                validationErrors.TryAdd("work.name.errors", ["Name length < 3"]);
            return validationErrors;
        }
    }

    /// <summary>
    /// Work model
    /// </summary>
    public class Work
    {
        /// <summary>
        /// By EF Core convention a property named Id is the primary key, and the store generates it
        /// on insert when it is left at 0.
        /// </summary>
        public int      Id          { get; set; }
        public string   Name        { get; set; }
        public string   TimeStart   { get; set; }
        public string   TimeEnd     { get; set; }
        public bool     IsComplete  { get; set; }
        public string   Secret      { get; set; }
    }

    /// <summary>
    /// In-memory database context
    /// </summary>
    public class WorkDb : DbContext
    {
        /// <summary>
        /// Base construct
        /// </summary>
        /// <param name="options"></param>
        public WorkDb(DbContextOptions<WorkDb> options)
        : base(options) { }

        /// <summary>
        /// Access to the database
        /// </summary>
        public DbSet<Work> Works => Set<Work>();
    }

    /// <summary>
    /// A DTO to used as a parameter to the patch.
    /// </summary>
    public class WorkDto
    {
        /// <summary>
        /// A work assignment name
        /// </summary>
        public string?  Name        { get; set; }
        /// <summary>
        /// The start time of the assignment
        /// </summary>
        public string?  TimeStart   { get; set; }
        /// <summary>
        /// The finish time of the assignment
        /// </summary>
        public string?  TimeEnd     { get; set; }
        /// <summary>
        /// Checking if the assignment is completed
        /// </summary>
        public bool?    IsComplete  { get; set; }
    }

    //==================== Endpoints ========================
    public static class WorkEndpointV1
    {
        /// <summary>
        /// The route group builder extension.
        /// </summary>
        /// <param name="workGroup">Route path grouping.</param>
        public static RouteGroupBuilder WorkAPIV1(this RouteGroupBuilder workGroup)
        {
            workGroup.MapPost("/", CreateWork)
                .AddEndpointFilter(async (invocationContext, next) =>
                {
                    // Index 0 is the first parameter of CreateWork, so the Work parameter must
                    // stay first or this cast fails.
                    var w = invocationContext.GetArgument<Work>(0);

                    var validationErrors = Utilities.IsValid(w);
                    // Any error stops the request here with a validation problem response, and
                    // CreateWork never runs.
                    if (validationErrors.Any())
                        return Results.ValidationProblem(validationErrors);
                    return await next.Invoke(invocationContext);
                });
            workGroup.MapGet("/", GetAllWork);
            workGroup.MapGet("/complete", GetCompletedWork);
            workGroup.MapGet("/{id}", GetWorkById);
            workGroup.MapPut("/{id}", UpdateWorkById);
            workGroup.MapPatch("/{id}", UpdateWorkByIdWithPatch);
            workGroup.MapDelete("/{id}", DeleteWorkById);

            return workGroup;
        }

        /// <summary>
        /// Creation of a new work assignment.
        /// </summary>
        /// <param name="work">A work assignment.</param>
        /// <param name="db">Access to the database.</param>
        public static async Task<Created<Work>> CreateWork(Work work, WorkDb db)
        {
            db.Works.Add(work);
            await db.SaveChangesAsync();
            // The Location uses work.Id, which the store fills in during SaveChangesAsync, so
            // saving must come before building the result.
            return TypedResults.Created($"/works/v1/{work.Id}", work);
        }

        /// <summary>
        ///     Get a complete list of the work assignments.
        /// </summary>
        /// <param name="db">Access to the database.</param>
        public static async Task<Ok<Work[]>> GetAllWork(WorkDb db)
            => TypedResults.Ok((await db.Works.ToArrayAsync()).Select(WithoutSecret).ToArray());

        /// <summary>
        ///     Get a list of completed assignments.
        /// </summary>
        /// <param name="db">Access to the database.</param>
        public static async Task<Ok<Work[]>> GetCompletedWork(WorkDb db)
            => TypedResults.Ok((await db.Works
                .Where(t => t.IsComplete)
                .ToArrayAsync()).Select(WithoutSecret).ToArray());

        /// <summary>
        /// This builds a new instance rather than editing the tracked entity, so the stored row
        /// keeps Secret while the response leaves it out.
        /// </summary>
        private static Work WithoutSecret(Work w) => new()
        {
            Id = w.Id, Name = w.Name, TimeStart = w.TimeStart, TimeEnd = w.TimeEnd, IsComplete = w.IsComplete
        };

        /// <summary>
        ///     Get an assignment by its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="db">Access to the database.</param>
        public static async Task<Results<Ok<Work>, NotFound>> GetWorkById(int id, WorkDb db)
        {
            // FindAsync checks entities already tracked by this context before the store, and
            // returns null when the id is absent.
            var work = await db.Works.FindAsync(id);
            return work is not null ? TypedResults.Ok(WithoutSecret(work)) : TypedResults.NotFound();
        }

        /// <summary>
        ///     Change an existing assignment using its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="work">New assignment data</param>
        /// <param name="db">Access to the database.</param>
        public static async Task<Results<NoContent, NotFound>> UpdateWorkById(int id, Work work, WorkDb db)
        {
            var w = await db.Works.FindAsync(id);
            if (w is null) return TypedResults.NotFound();
            // A PUT copies all four fields as sent, including nulls, and leaves Id and Secret as
            // stored.
            w.Name = work.Name;
            w.TimeStart = work.TimeStart;
            w.TimeEnd = work.TimeEnd;
            w.IsComplete = work.IsComplete;
            // The entity came from FindAsync and is tracked, so saving is enough to persist the
            // changes.
            await db.SaveChangesAsync();
            return TypedResults.NoContent();
        }

        /// <summary>
        /// Change an existing assignment using its ID via a Patch request (Partial Patch).
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="workDto">New assignment data.</param>
        /// <param name="db">Access to the database.</param>
        public static async Task<IResult> UpdateWorkByIdWithPatch(int id, WorkDto workDto, WorkDb db)
        {
            var w = await db.Works.FindAsync(id);
            if (w is null) return TypedResults.NotFound();
            // Null means "leave unchanged", so a PATCH cannot set a field back to null.
            if (workDto.Name is not null) w.Name = workDto.Name;
            // The nullable bool separates a missing flag from an explicit false, so {"isComplete":
            // false} does clear it.
            if (workDto.IsComplete.HasValue) w.IsComplete = workDto.IsComplete.Value;
            if (workDto.TimeStart != null) w.TimeStart = workDto.TimeStart;
            if (workDto.TimeEnd != null) w.TimeEnd = workDto.TimeEnd;
            await db.SaveChangesAsync();
            return TypedResults.NoContent();
        }

        /// <summary>
        ///     Delete an existing assignment by its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="db">Access to the database.</param>
        public static async Task<Results<NoContent, NotFound>> DeleteWorkById(int id, WorkDb db)
        {
            // The pattern both tests for null and binds the found entity, so Remove only ever gets
            // an existing row.
            if (await db.Works.FindAsync(id) is Work work)
            {
                db.Works.Remove(work);
                await db.SaveChangesAsync();
                return TypedResults.NoContent();
            }
            return TypedResults.NotFound();
        }
    }

    /// <summary>
    /// Class for API work (version 2).
    /// </summary>
    public static class WorkEndpointV2
    {
        /// <summary>
        /// Extension method to group works together.
        /// </summary>
        /// <param name="workGroup">Route path grouping.</param>
        public static RouteGroupBuilder WorkAPIV2(this RouteGroupBuilder workGroup)
        {
            workGroup.MapPost("/", CreateWork)
                .AddEndpointFilter(async (invocationContext, next) =>
                {
                    // Index 0 is the first parameter of CreateWork, so the Work parameter must
                    // stay first or this cast fails.
                    var w = invocationContext.GetArgument<Work>(0);

                    var validationErrors = Utilities.IsValid(w);
                    if (validationErrors.Any())
                        return Results.ValidationProblem(validationErrors);
                    return await next.Invoke(invocationContext);
                });
            workGroup.MapGet("/", GetAllWork);
            workGroup.MapGet("/complete", GetCompletedWork);
            workGroup.MapGet("/{id}", GetWorkById);
            workGroup.MapPut("/{id}", UpdateWorkById);
            workGroup.MapPatch("/{id}", UpdateWorkByIdWithPatch);
            workGroup.MapDelete("/{id}", DeleteWorkById);

            return workGroup;
        }

        /// <summary>
        /// Creation of a new work assignment.
        /// </summary>
        /// <param name="work">A work assignment.</param>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Created<Work>> CreateWork(Work work, IWorkService workService)
        {
            await workService.Add(work);
            // The Location uses work.Id, which Add fills in when it saves, so the call must finish
            // before building the result.
            return TypedResults.Created($"/works/v2/{work.Id}", work);
        }

        /// <summary>
        ///     Get a complete list of the work assignments.
        /// </summary>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Ok<List<Work>>> GetAllWork(IWorkService workService)
            => TypedResults.Ok((await workService.GetAll()).Select(WithoutSecret).ToList());

        /// <summary>
        ///     Get a list of completed assignments.
        /// </summary>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Ok<List<Work>>> GetCompletedWork(IWorkService workService)
            => TypedResults.Ok((await workService.GetCompleteWork()).Select(WithoutSecret).ToList());

        /// <summary>
        /// This builds a new instance rather than editing the tracked entity, so the stored row
        /// keeps Secret while the response leaves it out.
        /// </summary>
        private static Work WithoutSecret(Work w) => new()
        {
            Id = w.Id, Name = w.Name, TimeStart = w.TimeStart, TimeEnd = w.TimeEnd, IsComplete = w.IsComplete
        };

        /// <summary>
        ///     Get an assignment by its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Results<Ok<Work>, NotFound>> GetWorkById(int id, IWorkService workService)
        {
            var work = await workService.Find(id);
            return work is not null ? TypedResults.Ok(WithoutSecret(work)) : TypedResults.NotFound();
        }

        /// <summary>
        /// Change an existing assignment using its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="work">A work assignment.</param>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Results<NoContent, NotFound>> UpdateWorkById(int id, Work work,
            IWorkService workService)
        {
            var w = await workService.Find(id);
            if (w is null) return TypedResults.NotFound();
            // A PUT copies all four fields as sent, including nulls, and leaves Id and Secret as
            // stored.
            w.Name = work.Name;
            w.TimeStart = work.TimeStart;
            w.TimeEnd = work.TimeEnd;
            w.IsComplete = work.IsComplete;
            // The entity is already tracked from Find, and Update marks every property as modified
            // before saving.
            await workService.Update(w);
            return TypedResults.NoContent();
        }

        /// <summary>
        /// Change an existing assignment using its ID via a Patch request (Partial Patch).
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="workDto">A work assignment DTO.</param>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<IResult> UpdateWorkByIdWithPatch(int id, WorkDto workDto,
            IWorkService workService)
        {
            var w = await workService.Find(id);
            if (w is null) return TypedResults.NotFound();
            // Null means "leave unchanged", so a PATCH cannot set a field back to null.
            if (workDto.Name is not null) w.Name = workDto.Name;
            // The nullable bool separates a missing flag from an explicit false, so {"isComplete":
            // false} does clear it.
            if (workDto.IsComplete.HasValue) w.IsComplete = workDto.IsComplete.Value;
            if (workDto.TimeStart != null) w.TimeStart = workDto.TimeStart;
            if (workDto.TimeEnd != null) w.TimeEnd = workDto.TimeEnd;
            await workService.Update(w);
            return TypedResults.NoContent();
        }

        /// <summary>
        /// Delete an existing assignment by its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        /// <param name="workService">Interface for implementing work methods.</param>
        public static async Task<Results<NoContent, NotFound>> DeleteWorkById(int id,
            IWorkService workService)
        {
            // The pattern both tests for null and binds the found entity, so Remove only ever gets
            // an existing row.
            if (await workService.Find(id) is Work work)
            {
                await workService.Remove(work);
                return TypedResults.NoContent();
            }
            return TypedResults.NotFound();
        }
    }

    /// <summary>
    /// The constructor copies every field except Secret.
    /// </summary>
    public class WorkItemDto
    {
        public int      Id          { get; set; }
        public string   Name        { get; set; }
        public string   TimeStart   { get; set; }
        public string   TimeEnd     { get; set; }
        public bool     IsComplete  { get; set; }

        public WorkItemDto() { }

        /// <summary>
        /// Tuple assignment copies the five values in the listed order, so both lists must stay
        /// aligned.
        /// </summary>
        public WorkItemDto(Work work) => 
            (Id, Name, TimeStart, TimeEnd, IsComplete) = (work.Id, work.Name, work.TimeStart, work.TimeEnd,
                work.IsComplete);
    }

    //==================== Interfaces ========================
    /// <summary>
    /// Interface for implementing work methods.
    /// </summary>
    public interface IWorkService
    {
        /// <summary>
        /// Receive a complete list of all assignments.
        /// </summary>
        Task<List<Work>> GetAll();
        /// <summary>
        /// Receive a list of all completed assignments.
        /// </summary>
        Task<List<Work>> GetCompleteWork();
        /// <summary>
        /// Get a single assignment by its ID.
        /// </summary>
        /// <param name="id">Assignment ID.</param>
        ValueTask<Work> Find(int id);
        /// <summary>
        /// Add an assignment to the database.
        /// </summary>
        /// <param name="w">A work assignment.</param>
        Task Add(Work w);
        /// <summary>
        /// Update the assignment.
        /// </summary>
        /// <param name="w">A work assignment.</param>
        Task Update(Work w);
        /// <summary>
        /// Partially update the assignment.
        /// </summary>
        /// <param name="w">A work assignment.</param>
        Task UpdatePatch(Work w);
        /// <summary>
        /// Remove the scheduled job.
        /// </summary>
        /// <param name="w">A work assignment.</param>
        Task Remove(Work w);
    }

    //==================== Services ========================
    public class WorkService : IWorkService
    {
        private readonly WorkDb _dbContext;
        public WorkService(WorkDb dbContext)
            => _dbContext = dbContext;
        /// <summary>
        /// Returns null when no row has this id, despite the non-nullable return type. Callers
        /// check for null.
        /// </summary>
        public async ValueTask<Work> Find(int id) 
            => await _dbContext.Works.FindAsync(id);
        public async Task<List<Work>> GetAll()
            => await _dbContext.Works.ToListAsync();
        public async Task Add(Work work)
        {
            await _dbContext.Works.AddAsync(work);
            await _dbContext.SaveChangesAsync();
        }
        public async Task Update(Work work)
        {
            _dbContext.Works.Update(work);
            await _dbContext.SaveChangesAsync();
        }
        public async Task UpdatePatch(Work work)
        {
            _dbContext.Works.Update(work);
            await _dbContext.SaveChangesAsync();
        }
        public async Task Remove(Work work)
        {
            _dbContext.Works.Remove(work);
            await _dbContext.SaveChangesAsync();
        }
        /// <summary>
        /// The filter runs inside the query, so only completed rows are loaded.
        /// </summary>
        public Task<List<Work>> GetCompleteWork()
            => _dbContext.Works.Where(w => w.IsComplete == true).ToListAsync();
    }
}
