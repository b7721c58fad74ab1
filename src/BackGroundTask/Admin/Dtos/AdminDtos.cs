using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Cronos;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos
{
    public class TaskGroupsPageRequestDto : PagedResultRequestDto
    {
        public string Name { get; set; }
    }

    public class TaskGroupsDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class TaskGroupsPageResponseDto : TaskGroupsDto
    {
    }

    public class TaskGroupsCreateRequestDto
    {
        [Required]
        public string Name { get; set; }
    }

    public class TaskGroupsUpdateRequestDto : TaskGroupsCreateRequestDto
    {
    }

    public class TaskGroupsCreateResponseDto
    {
        public Guid Id { get; set; }
    }

    public class TasksPageRequestDto : PagedResultRequestDto
    {
        public Guid? GroupId { get; set; }
    }

    public class TasksDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid JobId { get; set; }
        public Guid GroupId { get; set; }
        public string Cron { get; set; }
        public bool IsPaused { get; set; }
    }

    public class TasksPageResponseDto : TasksDto
    {
    }

    public class TasksCreateRequestDto : IValidatableObject
    {
        [Required]
        public string Name { get; set; }
        public Guid JobId { get; set; }
        public Guid GroupId { get; set; }
        [Required]
        public string Cron { get; set; }

        /* Six fields with seconds, such as 0/5 * * * * ?, in UTC. */
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!CronExpression.TryParse(Cron, CronFormat.IncludeSeconds, out _))
            {
                yield return new ValidationResult("Invalid cron expression.", new[] { nameof(Cron) });
            }
        }
    }

    public class TasksUpdateRequestDto : TasksCreateRequestDto
    {
    }

    public class TasksCreateResponseDto
    {
        public Guid Id { get; set; }
    }

    public class TaskLogsPageRequestDto : PagedResultRequestDto
    {
        public Guid? TaskId { get; set; }
    }

    public class TaskLogsPageResponseDto
    {
        public Guid Id { get; set; }
        public Guid TaskId { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
