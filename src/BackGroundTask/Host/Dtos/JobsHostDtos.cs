using System;
using System.ComponentModel.DataAnnotations;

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
