using System;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    public class JobsPageRequestDto : PagedResultRequestDto
    {
        public string Name { get; set; }
    }

    public class JobsDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class JobsPageResponseDto : JobsDto
    {
    }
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

    public class JobsUpdateRequestDto : JobsCreateRequestDto
    {
    }

    public class JobsCreateResponseDto
    {
        public Guid Id { get; set; }
    }
}
