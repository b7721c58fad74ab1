using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Cronos;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos
{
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

        /// <summary>
        /// Six fields with seconds, in UTC, such as <c>0/5 * * * * ?</c>.
        /// </summary>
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

    public class TasksUpdateRequestDto : TasksCreateRequestDto
    {
    }

    public class TasksCreateResponseDto
    {
        public Guid Id { get; set; }
    }
}
