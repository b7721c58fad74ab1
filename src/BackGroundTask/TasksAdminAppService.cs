using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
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
            await _dbContext.GetPageAsync<Tasks, TasksPageResponseDto>(_dbContext.Tasks.Where(t => input.GroupId == null || t.GroupId == input.GroupId).OrderBy(t => t.Name), input).ConfigureAwait(false);

        public async Task<TasksDto> GetTaskAsync(Guid id) => await _dbContext.GetAsync<Tasks>(id).ConfigureAwait(false);

        public async Task<TasksCreateResponseDto> InsertTaskAsync(TasksCreateRequestDto input) =>
            new TasksCreateResponseDto { Id = await _dbContext.SaveAsync(new Tasks(), input).ConfigureAwait(false) };

        public async Task<TasksCreateResponseDto> UpdateTaskAsync(Guid id, TasksUpdateRequestDto input) =>
            new TasksCreateResponseDto { Id = await _dbContext.SaveAsync(await _dbContext.GetAsync<Tasks>(id).ConfigureAwait(false), input).ConfigureAwait(false) };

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
            await _dbContext.SaveAsync(log, log).ConfigureAwait(false);
        }

        public async Task ResumeTaskAsync(Guid id) => await SetPausedAsync(id, false).ConfigureAwait(false);

        public async Task PauseTaskAsync(Guid id) => await SetPausedAsync(id, true).ConfigureAwait(false);

        private async Task SetPausedAsync(Guid id, bool isPaused) =>
            await _dbContext.SaveAsync(await _dbContext.GetAsync<Tasks>(id).ConfigureAwait(false), new { IsPaused = isPaused }).ConfigureAwait(false);
    }
}
