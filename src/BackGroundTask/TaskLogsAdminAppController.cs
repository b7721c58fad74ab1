/*
 * Serves the paged task log list over HTTP under the admin task-logs route, handing the request
 * DTO to the injected log service and returning its page untouched. The controller also implements
 * ITaskLogsAdminAppService itself, so its action signature must stay in step with that interface.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    [RemoteService(Name = "ScheduledTask")]//定义服务名称
    [Area("ScheduledTask")]
    [Authorize("ScheduledTask.Admin.TaskLogs")]
    [Route("api/scheduled-task/admin/task-logs")]
    public class TaskLogsAdminAppController : ScheduledTaskController, ITaskLogsAdminAppService
    {
        private readonly ITaskLogsAdminAppService _taskLogsAdminAppService;
        public TaskLogsAdminAppController(ITaskLogsAdminAppService taskLogsAdminAppService)
        {
            _taskLogsAdminAppService = taskLogsAdminAppService;
        }

        /// <summary>
        /// 获取任务日志
        /// </summary>
        /// <returns></returns>
        [HttpGet("page")]
        public virtual async Task<PagedResultDto<TaskLogsPageResponseDto>> GetTaskLogsPageAsync(TaskLogsPageRequestDto input)
        {
            // Only the class-level admin task-logs policy guards this read.
            return await _taskLogsAdminAppService.GetTaskLogsPageAsync(input).ConfigureAwait(false);
        }
    }
}
