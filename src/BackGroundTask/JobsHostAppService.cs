using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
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
            await _dbContext.GetPageAsync<Jobs, JobsPageResponseDto>(_dbContext.Jobs.Where(j => input.Name == null || j.Name.Contains(input.Name)).OrderBy(j => j.Name), input).ConfigureAwait(false);

        public async Task<JobsCreateResponseDto> InsertAsync(JobsCreateRequestDto input) =>
            new JobsCreateResponseDto { Id = await _dbContext.SaveAsync(new Jobs(), input).ConfigureAwait(false) };

        public async Task<JobsCreateResponseDto> UpdateAsync(Guid id, JobsUpdateRequestDto input) =>
            new JobsCreateResponseDto { Id = await _dbContext.SaveAsync(await _dbContext.GetAsync<Jobs>(id).ConfigureAwait(false), input).ConfigureAwait(false) };

        public async Task<JobsDto> SelectAsync(Guid id) => await _dbContext.GetAsync<Jobs>(id).ConfigureAwait(false);

        public async Task DeleteAsync(Guid id) => await _dbContext.DeleteAsync<Jobs>(id).ConfigureAwait(false);
    }
}
