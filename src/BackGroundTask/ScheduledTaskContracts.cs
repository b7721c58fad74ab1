using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Cronos;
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
}

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos
{
    public class JobsCreateRequestDto
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Url { get; set; }
    }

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

    public class TasksCreateRequestDto : IValidatableObject
    {
        [Required]
        public string Name { get; set; }
        public Guid JobId { get; set; }
        public Guid GroupId { get; set; }
        [Required]
        public string Cron { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!CronExpression.TryParse(Cron, CronFormat.IncludeSeconds, out _))
            {
                yield return new ValidationResult("Invalid cron expression.", new[] { nameof(Cron) });
            }
        }
    }

    public class TasksUpdateRequestDto : TasksCreateRequestDto { }

    public class TasksCreateResponseDto : EntityDto<Guid> { }

    public class TaskLogsPageRequestDto : PagedResultRequestDto
    {
        public Guid? TaskId { get; set; }
    }

    public class TaskLogsPageResponseDto : EntityDto<Guid>
    {
        public Guid TaskId { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
