using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    public interface IJobsAdminAppService
    {
        Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input);
        Task<JobsDto> SelectAsync(Guid id);
    }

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
}
