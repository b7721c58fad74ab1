using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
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
