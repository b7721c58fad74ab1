using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    /* The entities carry exactly the fields of their DTOs, so a read hands the entity on as its DTO. */
    public class Jobs : JobsPageResponseDto
    {
    }

    public class TaskGroups : TaskGroupsPageResponseDto
    {
    }

    public class Tasks : TasksPageResponseDto
    {
    }

    public class TaskLogs : TaskLogsPageResponseDto
    {
    }
}
