using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    [ExposeServices(typeof(IJobsHostAppService), typeof(IJobsAdminAppService))]
    public class JobsHostAppService : IJobsHostAppService, ITransientDependency
    {
        private readonly ScheduledTaskDbContext _dbContext;
        public JobsHostAppService(ScheduledTaskDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input) =>
            await _dbContext.GetPageAsync<Jobs, JobsPageResponseDto>(_dbContext.Jobs.Where(j => input.Name == null || j.Name.Contains(input.Name)), input).ConfigureAwait(false);

        public async Task<JobsCreateResponseDto> InsertAsync(JobsCreateRequestDto input) =>
            new JobsCreateResponseDto { Id = await _dbContext.SaveAsync<Jobs>(null, input).ConfigureAwait(false) };

        public async Task<JobsCreateResponseDto> UpdateAsync(Guid id, JobsUpdateRequestDto input) =>
            new JobsCreateResponseDto { Id = await _dbContext.SaveAsync<Jobs>(id, input).ConfigureAwait(false) };

        public async Task<JobsDto> SelectAsync(Guid id) => await _dbContext.GetAsync<Jobs>(id).ConfigureAwait(false);

        public async Task DeleteAsync(Guid id) => await _dbContext.DeleteAsync<Jobs>(id).ConfigureAwait(false);
    }

    public class TaskGroupsAdminAppService : ITaskGroupsAdminAppService, ITransientDependency
    {
        private readonly ScheduledTaskDbContext _dbContext;
        public TaskGroupsAdminAppService(ScheduledTaskDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<PagedResultDto<TaskGroupsPageResponseDto>> GetPageAsync(TaskGroupsPageRequestDto input) =>
            await _dbContext.GetPageAsync<TaskGroups, TaskGroupsPageResponseDto>(_dbContext.TaskGroups.Where(g => input.Name == null || g.Name.Contains(input.Name)), input).ConfigureAwait(false);

        public async Task<TaskGroupsCreateResponseDto> InsertAsync(TaskGroupsCreateRequestDto input) =>
            new TaskGroupsCreateResponseDto { Id = await _dbContext.SaveAsync<TaskGroups>(null, input).ConfigureAwait(false) };

        public async Task<TaskGroupsCreateResponseDto> UpdateAsync(Guid id, TaskGroupsUpdateRequestDto input) =>
            new TaskGroupsCreateResponseDto { Id = await _dbContext.SaveAsync<TaskGroups>(id, input).ConfigureAwait(false) };

        public async Task<TaskGroupsDto> SelectAsync(Guid id) => await _dbContext.GetAsync<TaskGroups>(id).ConfigureAwait(false);

        public async Task DeleteAsync(Guid id) => await _dbContext.DeleteAsync<TaskGroups>(id).ConfigureAwait(false);
    }

    public class TasksAdminAppService : ITasksAdminAppService, ITransientDependency
    {
        private readonly ScheduledTaskDbContext _dbContext;
        private readonly IHttpClientFactory _httpClientFactory;
        public TasksAdminAppService(ScheduledTaskDbContext dbContext, IHttpClientFactory httpClientFactory)
        {
            _dbContext = dbContext;
            _httpClientFactory = httpClientFactory;
        }

        public async Task<PagedResultDto<TasksPageResponseDto>> GetTaskPageAsync(TasksPageRequestDto input) =>
            await _dbContext.GetPageAsync<Tasks, TasksPageResponseDto>(_dbContext.Tasks.Where(t => input.GroupId == null || t.GroupId == input.GroupId), input).ConfigureAwait(false);

        public async Task<TasksDto> GetTaskAsync(Guid id) => await _dbContext.GetAsync<Tasks>(id).ConfigureAwait(false);

        public async Task<TasksCreateResponseDto> InsertTaskAsync(TasksCreateRequestDto input) =>
            new TasksCreateResponseDto { Id = await _dbContext.SaveAsync<Tasks>(null, input).ConfigureAwait(false) };

        public async Task<TasksCreateResponseDto> UpdateTaskAsync(Guid id, TasksUpdateRequestDto input) =>
            new TasksCreateResponseDto { Id = await _dbContext.SaveAsync<Tasks>(id, input).ConfigureAwait(false) };

        public async Task DeleteTaskAsync(Guid id) => await _dbContext.DeleteAsync<Tasks>(id).ConfigureAwait(false);

        /* Runs the task once: a GET of its job's URL, logged as one row whatever the answer. */
        public async Task ExecuteJobAsync(Guid id)
        {
            var job = await _dbContext.GetAsync<Jobs>((await _dbContext.GetAsync<Tasks>(id).ConfigureAwait(false)).JobId).ConfigureAwait(false);
            var log = new TaskLogs { TaskId = id };
            try
            {
                using (var response = await _httpClientFactory.CreateClient().GetAsync(job.Url).ConfigureAwait(false))
                {
                    log.IsSuccess = response.IsSuccessStatusCode;
                    log.Message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception exception)
            {
                log.Message = exception.Message;
            }
            log.CreationTime = DateTime.UtcNow;
            _dbContext.TaskLogs.Add(log);
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task ResumeTaskAsync(Guid id) => await _dbContext.SaveAsync<Tasks>(id, new { IsPaused = false }).ConfigureAwait(false);

        public async Task PauseTaskAsync(Guid id) => await _dbContext.SaveAsync<Tasks>(id, new { IsPaused = true }).ConfigureAwait(false);
    }

    public class TaskLogsAdminAppService : ITaskLogsAdminAppService, ITransientDependency
    {
        private readonly ScheduledTaskDbContext _dbContext;
        public TaskLogsAdminAppService(ScheduledTaskDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<PagedResultDto<TaskLogsPageResponseDto>> GetTaskLogsPageAsync(TaskLogsPageRequestDto input) =>
            await _dbContext.GetPageAsync<TaskLogs, TaskLogsPageResponseDto>(_dbContext.TaskLogs.Where(l => input.TaskId == null || l.TaskId == input.TaskId).OrderByDescending(l => l.CreationTime), input).ConfigureAwait(false);
    }
}
