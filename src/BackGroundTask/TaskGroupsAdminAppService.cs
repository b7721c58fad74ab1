using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    public class TaskGroupsAdminAppService : ITaskGroupsAdminAppService, ITransientDependency
    {
        private readonly ScheduledTaskDbContext _dbContext;
        public TaskGroupsAdminAppService(ScheduledTaskDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<PagedResultDto<TaskGroupsPageResponseDto>> GetPageAsync(TaskGroupsPageRequestDto input) =>
            await _dbContext.GetPageAsync<TaskGroups, TaskGroupsPageResponseDto>(_dbContext.TaskGroups.Where(g => input.Name == null || g.Name.Contains(input.Name)).OrderBy(g => g.Name), input).ConfigureAwait(false);

        public async Task<TaskGroupsCreateResponseDto> InsertAsync(TaskGroupsCreateRequestDto input) =>
            new TaskGroupsCreateResponseDto { Id = await _dbContext.SaveAsync(new TaskGroups(), input).ConfigureAwait(false) };

        public async Task<TaskGroupsCreateResponseDto> UpdateAsync(Guid id, TaskGroupsUpdateRequestDto input) =>
            new TaskGroupsCreateResponseDto { Id = await _dbContext.SaveAsync(await _dbContext.GetAsync<TaskGroups>(id).ConfigureAwait(false), input).ConfigureAwait(false) };

        public async Task<TaskGroupsDto> SelectAsync(Guid id) => await _dbContext.GetAsync<TaskGroups>(id).ConfigureAwait(false);

        public async Task DeleteAsync(Guid id) => await _dbContext.DeleteAsync<TaskGroups>(id).ConfigureAwait(false);
    }
}
