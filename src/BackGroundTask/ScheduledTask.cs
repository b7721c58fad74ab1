/*
 * Stores jobs (a named URL), task groups, tasks (a job run on a six-field cron with seconds, which
 * can be paused) and a log of each run in one EF Core context, and serves them through application
 * services. Each entity derives from its page DTO, and a generic base service finds, pages, saves
 * and deletes entities, copying request fields onto them by property name. Running a task sends a
 * GET to its job's URL and writes one TaskLogs row with the outcome. TaskScheduleWorker polls
 * about once a second in a fresh DI scope and runs, through the tasks service, each unpaused task
 * whose cron had an occurrence since the previous poll.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cronos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos
{
    /// <summary>
    /// SaveAsync copies these onto a Jobs entity by property name, so a renamed property would no
    /// longer reach the entity.
    /// </summary>
    public class JobsCreateRequestDto
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Url { get; set; }
    }

    /// <summary>
    /// An update needs the same fields as a create, so every update rewrites both Name and Url.
    /// </summary>
    public class JobsUpdateRequestDto : JobsCreateRequestDto { }

    public class JobsCreateResponseDto : EntityDto<Guid> { }
}

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos
{
    public class TaskGroupsPageRequestDto : PagedResultRequestDto
    {
        public string Name { get; set; }
    }

    public class TaskGroupsDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }

    public class TaskGroupsPageResponseDto : TaskGroupsDto { }

    public class TaskGroupsCreateRequestDto
    {
        [Required]
        public string Name { get; set; }
    }

    public class TaskGroupsUpdateRequestDto : TaskGroupsCreateRequestDto { }

    public class TaskGroupsCreateResponseDto : EntityDto<Guid> { }

    public class TasksPageRequestDto : PagedResultRequestDto
    {
        public Guid? GroupId { get; set; }
    }

    public class TasksDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public Guid JobId { get; set; }
        public Guid GroupId { get; set; }
        public string Cron { get; set; }
        public bool IsPaused { get; set; }
    }

    public class TasksPageResponseDto : TasksDto { }

    public class TasksCreateRequestDto
    {
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// JobId is looked up only when the task runs, so one that names no job shows up then as a
        /// failed log row.
        /// </summary>
        public Guid JobId { get; set; }
        public Guid GroupId { get; set; }
        [Cron]
        public string Cron { get; set; }
    }

    public class CronAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            // Null or a non-string fails, so Cron is in effect required. IncludeSeconds wants six
            // fields with seconds first: "0 0 0 1 1 ?" parses, while the five-field "0 0 0 * *"
            // does not, and the request is rejected.
            return value is string cron && CronExpression.TryParse(cron, CronFormat.IncludeSeconds, out _);
        }
    }

    public class TasksUpdateRequestDto : TasksCreateRequestDto { }

    public class TasksCreateResponseDto : EntityDto<Guid> { }

    public class TaskLogsPageRequestDto : PagedResultRequestDto
    {
        public Guid? TaskId { get; set; }
    }

    /// <summary>
    /// CreationTime is set in UTC as a run starts and is the sort key for newest-first log pages.
    /// </summary>
    public class TaskLogsPageResponseDto : EntityDto<Guid>
    {
        public Guid TaskId { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public DateTime CreationTime { get; set; }
    }
}

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    public interface IJobsAdminAppService
    {
        Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input);
        Task<JobsDto> SelectAsync(Guid id);
    }

    /// <summary>
    /// Adds the writes to the read-only job API; JobsHostAppService is registered under both
    /// interfaces.
    /// </summary>
    public interface IJobsHostAppService : IJobsAdminAppService
    {
        Task<JobsCreateResponseDto> InsertAsync(JobsCreateRequestDto input);
        Task<JobsCreateResponseDto> UpdateAsync(Guid id, JobsUpdateRequestDto input);
        Task DeleteAsync(Guid id);
    }

    public interface ITaskGroupsAdminAppService
    {
        Task<PagedResultDto<TaskGroupsPageResponseDto>> GetPageAsync(TaskGroupsPageRequestDto input);
        Task<TaskGroupsCreateResponseDto> InsertAsync(TaskGroupsCreateRequestDto input);
        Task<TaskGroupsCreateResponseDto> UpdateAsync(Guid id, TaskGroupsUpdateRequestDto input);
        Task<TaskGroupsDto> SelectAsync(Guid id);
        Task DeleteAsync(Guid id);
    }

    public interface ITasksAdminAppService
    {
        Task<PagedResultDto<TasksPageResponseDto>> GetTaskPageAsync(TasksPageRequestDto input);
        Task<TasksDto> GetTaskAsync(Guid id);
        Task<TasksCreateResponseDto> InsertTaskAsync(TasksCreateRequestDto input);
        Task<TasksCreateResponseDto> UpdateTaskAsync(Guid id, TasksUpdateRequestDto input);
        Task DeleteTaskAsync(Guid id);
        Task ExecuteJobAsync(Guid id);
        Task ResumeTaskAsync(Guid id);
        Task PauseTaskAsync(Guid id);
    }

    public interface ITaskLogsAdminAppService
    {
        Task<PagedResultDto<TaskLogsPageResponseDto>> GetTaskLogsPageAsync(TaskLogsPageRequestDto input);
    }

    public class JobsPageRequestDto : PagedResultRequestDto
    {
        public string Name { get; set; }
    }

    public class JobsDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class JobsPageResponseDto : JobsDto { }

    /* An entity is its page DTO, so a read hands it on as is. */
    public class Jobs : JobsPageResponseDto { }

    public class TaskGroups : TaskGroupsPageResponseDto { }

    public class Tasks : TasksPageResponseDto { }

    public class TaskLogs : TaskLogsPageResponseDto { }

    /// <summary>
    /// Each entity's Id, inherited from EntityDto&lt;Guid&gt;, is its key by EF Core convention,
    /// and a Guid key gets its value as the entity is added, so SaveAsync can return the new Id.
    /// </summary>
    public class ScheduledTaskDbContext : DbContext
    {
        public DbSet<Jobs> Jobs { get; set; }
        public DbSet<TaskGroups> TaskGroups { get; set; }
        public DbSet<Tasks> Tasks { get; set; }
        public DbSet<TaskLogs> TaskLogs { get; set; }

        public ScheduledTaskDbContext(DbContextOptions<ScheduledTaskDbContext> options) : base(options)
        {
        }
    }

    /// <summary>
    /// The constraints make every entity a TPageResponseDto and so a TDto, letting reads return
    /// entities without mapping; new() lets SaveAsync build both the entity and the response.
    /// </summary>
    public abstract class ScheduledTaskAppService<TEntity, TDto, TPageResponseDto, TCreateResponseDto> : ITransientDependency
        where TEntity : class, TPageResponseDto, new() where TPageResponseDto : TDto where TCreateResponseDto : EntityDto<Guid>, new()
    {
        /// <summary>
        /// The context is scoped, so services resolved in one scope share it and its tracked
        /// entities, and a SaveChangesAsync from any of them saves every pending change.
        /// </summary>
        protected readonly ScheduledTaskDbContext DbContext;
        protected ScheduledTaskAppService(ScheduledTaskDbContext dbContext)
        {
            DbContext = dbContext;
        }

        /// <summary>
        /// FindAsync returns an already tracked entity without a query, else loads it by key; a
        /// missing one becomes EntityNotFoundException, which the MVC filter turns into 404.
        /// </summary>
        protected async Task<T> GetAsync<T>(Guid id) where T : class
        {
            return await DbContext.FindAsync<T>(id).ConfigureAwait(false) ?? throw new EntityNotFoundException(typeof(T), id);
        }

        /// <summary>
        /// Counts the whole filtered query, then fetches one page of it. For 25 matching rows with
        /// SkipCount 20 and MaxResultCount 10, TotalCount is 25 and Items holds 5. Callers pass
        /// ordered queries so pages follow a fixed order.
        /// </summary>
        protected async Task<PagedResultDto<TPageResponseDto>> GetPageAsync(IQueryable<TEntity> query, PagedResultRequestDto input)
        {
            return new PagedResultDto<TPageResponseDto>
            {
                TotalCount = await query.LongCountAsync().ConfigureAwait(false),
                Items = await query.Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync().ConfigureAwait(false)
            };
        }

        /* Adds an entity, or updates the one with the id, from the input's fields of those names. */
        protected async Task<TCreateResponseDto> SaveAsync(Guid? id, object input)
        {
            // With no id a new entity is added and gets its generated key; with an id the stored
            // one is loaded, and a missing one throws before anything changes.
            var entry = id == null ? DbContext.Add(new TEntity()) : DbContext.Entry(await GetAsync<TEntity>(id.Value).ConfigureAwait(false));
            // Copies each input property whose name matches an entity property and leaves the rest
            // alone, so an anonymous { IsPaused = true } changes only IsPaused. Request DTOs have
            // no Id, so the key stays as generated or loaded.
            entry.CurrentValues.SetValues(input);
            await DbContext.SaveChangesAsync().ConfigureAwait(false);
            // The constraints don't expose Id on TEntity, so it is read through the entry by name.
            return new TCreateResponseDto { Id = (Guid)entry.Property("Id").CurrentValue };
        }

        public async Task<TDto> SelectAsync(Guid id)
        {
            return await GetAsync<TEntity>(id).ConfigureAwait(false);
        }

        /// <summary>
        /// An unknown id throws before anything is removed.
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            DbContext.Remove(await GetAsync<TEntity>(id).ConfigureAwait(false));
            await DbContext.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    [ExposeServices(typeof(IJobsHostAppService), typeof(IJobsAdminAppService))]
    public class JobsHostAppService : ScheduledTaskAppService<Jobs, JobsDto, JobsPageResponseDto, JobsCreateResponseDto>, IJobsHostAppService
    {
        public JobsHostAppService(ScheduledTaskDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// A null Name lists all jobs, otherwise those whose name contains it, as "week" matches
        /// "weekly"; sorting by name fixes the page order.
        /// </summary>
        public Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input) =>
            GetPageAsync(DbContext.Jobs.Where(j => input.Name == null || j.Name.Contains(input.Name)).OrderBy(j => j.Name), input);

        public Task<JobsCreateResponseDto> InsertAsync(JobsCreateRequestDto input) => SaveAsync(null, input);

        public Task<JobsCreateResponseDto> UpdateAsync(Guid id, JobsUpdateRequestDto input) => SaveAsync(id, input);
    }

    public class TaskGroupsAdminAppService : ScheduledTaskAppService<TaskGroups, TaskGroupsDto, TaskGroupsPageResponseDto, TaskGroupsCreateResponseDto>, ITaskGroupsAdminAppService
    {
        public TaskGroupsAdminAppService(ScheduledTaskDbContext dbContext) : base(dbContext)
        {
        }

        public Task<PagedResultDto<TaskGroupsPageResponseDto>> GetPageAsync(TaskGroupsPageRequestDto input) =>
            GetPageAsync(DbContext.TaskGroups.Where(g => input.Name == null || g.Name.Contains(input.Name)).OrderBy(g => g.Name), input);

        public Task<TaskGroupsCreateResponseDto> InsertAsync(TaskGroupsCreateRequestDto input) => SaveAsync(null, input);

        public Task<TaskGroupsCreateResponseDto> UpdateAsync(Guid id, TaskGroupsUpdateRequestDto input) => SaveAsync(id, input);
    }

    public class TasksAdminAppService : ScheduledTaskAppService<Tasks, TasksDto, TasksPageResponseDto, TasksCreateResponseDto>, ITasksAdminAppService
    {
        private readonly HttpClient _httpClient;
        public TasksAdminAppService(ScheduledTaskDbContext dbContext, HttpClient httpClient) : base(dbContext)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// A null GroupId lists all tasks, otherwise only that group's.
        /// </summary>
        public Task<PagedResultDto<TasksPageResponseDto>> GetTaskPageAsync(TasksPageRequestDto input) =>
            GetPageAsync(DbContext.Tasks.Where(t => input.GroupId == null || t.GroupId == input.GroupId).OrderBy(t => t.Name), input);

        public Task<TasksDto> GetTaskAsync(Guid id) => SelectAsync(id);

        public Task<TasksCreateResponseDto> InsertTaskAsync(TasksCreateRequestDto input) => SaveAsync(null, input);

        public Task<TasksCreateResponseDto> UpdateTaskAsync(Guid id, TasksUpdateRequestDto input) => SaveAsync(id, input);

        public Task DeleteTaskAsync(Guid id) => DeleteAsync(id);

        /// <summary>
        /// An unknown task id throws before the try, so no log is written. After it, a missing job,
        /// a bad URL or a failed connection all end as a row with IsSuccess false and the
        /// exception's message.
        /// </summary>
        public async Task ExecuteJobAsync(Guid id)
        {
            var task = await GetAsync<Tasks>(id).ConfigureAwait(false);
            // The timestamp marks the start of the run, taken before the request is sent.
            var log = new TaskLogs { TaskId = id, CreationTime = DateTime.UtcNow };
            try
            {
                var job = await GetAsync<Jobs>(task.JobId).ConfigureAwait(false);
                var response = await _httpClient.GetAsync(job.Url).ConfigureAwait(false);
                // A non-2xx answer is also logged as a failure, as "404 Not Found"; a success
                // reads "200 OK".
                log.IsSuccess = response.IsSuccessStatusCode;
                log.Message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception exception)
            {
                log.Message = exception.Message;
            }
            // Saving here also commits any other pending change on the shared context.
            DbContext.Add(log);
            await DbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Pause and resume only flip IsPaused through SaveAsync, so an unknown id gives 404;
        /// ExecuteJobAsync ignores the flag, and only the worker skips paused tasks.
        /// </summary>
        public Task ResumeTaskAsync(Guid id) => SaveAsync(id, new { IsPaused = false });

        public Task PauseTaskAsync(Guid id) => SaveAsync(id, new { IsPaused = true });
    }

    /// <summary>
    /// Logs are only read here; the DTO and page types are one type, and the plain
    /// EntityDto&lt;Guid&gt; response only satisfies the base class.
    /// </summary>
    public class TaskLogsAdminAppService : ScheduledTaskAppService<TaskLogs, TaskLogsPageResponseDto, TaskLogsPageResponseDto, EntityDto<Guid>>, ITaskLogsAdminAppService
    {
        public TaskLogsAdminAppService(ScheduledTaskDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Newest first; a null TaskId lists the logs of every task.
        /// </summary>
        public Task<PagedResultDto<TaskLogsPageResponseDto>> GetTaskLogsPageAsync(TaskLogsPageRequestDto input) =>
            GetPageAsync(DbContext.TaskLogs.Where(l => input.TaskId == null || l.TaskId == input.TaskId).OrderByDescending(l => l.CreationTime), input);
    }

    /* Once a second, runs each unpaused task whose cron fell due since the last check. */
    public class TaskScheduleWorker : BackgroundService
    {
        /// <summary>
        /// The worker lives as long as the host while the context and services are scoped, so each
        /// poll opens and disposes its own scope.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        public TaskScheduleWorker(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Starting from now, occurrences that fell before the host started are not caught up.
            for (var lastCheck = DateTime.UtcNow; ;)
            {
                // Cancellation at shutdown makes Delay throw, which ends the loop.
                await Task.Delay(1000, stoppingToken).ConfigureAwait(false);
                // Read before the query and kept as the next lastCheck, so the windows of
                // successive polls meet without gap or overlap.
                var now = DateTime.UtcNow;
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    // Tracked by the scope's DbContext, a task deleted meanwhile still runs instead of throwing.
                    foreach (var task in await scope.ServiceProvider.GetRequiredService<ScheduledTaskDbContext>().Tasks.Where(t => !t.IsPaused).ToListAsync().ConfigureAwait(false))
                    {
                        // Cronos takes UTC times and returns the first occurrence after lastCheck;
                        // the task runs if that is no later than now. With lastCheck 12:00:00.2
                        // and now 12:00:01.3, a cron firing every second yields 12:00:01 and runs;
                        // however many occurrences fall in one window, a task runs at most once
                        // per poll.
                        if (CronExpression.Parse(task.Cron, CronFormat.IncludeSeconds).GetNextOccurrence(lastCheck) <= now)
                        {
                            // Tasks run one after another in this scope, so a slow URL delays
                            // later tasks and the next poll.
                            await scope.ServiceProvider.GetRequiredService<ITasksAdminAppService>().ExecuteJobAsync(task.Id).ConfigureAwait(false);
                        }
                    }
                }
                lastCheck = now;
            }
        }
    }
}
