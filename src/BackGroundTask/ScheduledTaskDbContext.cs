using Microsoft.EntityFrameworkCore;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    /* An entity has its DTOs' fields, so a read hands it on as its DTO. */
    public class Jobs : JobsPageResponseDto { }

    public class TaskGroups : TaskGroupsPageResponseDto { }

    public class Tasks : TasksPageResponseDto { }

    public class TaskLogs : TaskLogsPageResponseDto { }

    public class ScheduledTaskDbContext : DbContext
    {
        public DbSet<Jobs> Jobs { get; set; }
        public DbSet<TaskGroups> TaskGroups { get; set; }
        public DbSet<Tasks> Tasks { get; set; }
        public DbSet<TaskLogs> TaskLogs { get; set; }

        public ScheduledTaskDbContext(DbContextOptions<ScheduledTaskDbContext> options) : base(options)
        {
        }
    }
}
