using System;
using System.ComponentModel.DataAnnotations;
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
}
