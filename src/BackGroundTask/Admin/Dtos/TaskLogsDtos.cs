using System;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos
{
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
