using System;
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
