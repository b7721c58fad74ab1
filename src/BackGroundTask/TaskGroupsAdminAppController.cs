/*
 * Exposes admin task group management over HTTP: paged listing, create, update, detail and delete
 * under the admin task-groups route. Every action forwards its arguments to the injected task
 * groups application service and returns what it gives back, adding no logic of its own. The
 * class-level admin task groups policy applies to all actions, and the three write actions each
 * stack their own Create, Update or Delete policy on top, so a caller needs both to change data.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    [RemoteService(Name = "ScheduledTask")]//定义服务名称
    [Area("ScheduledTask")]
    [Authorize("ScheduledTask.Admin.TaskGroups")]
    [Route("api/scheduled-task/admin/task-groups")]
    public class TaskGroupsAdminAppController : ScheduledTaskController
    {
        private readonly ITaskGroupsAdminAppService _taskGroupsAdminAppService;
        public TaskGroupsAdminAppController(ITaskGroupsAdminAppService taskGroupsAdminAppService)
        {
            _taskGroupsAdminAppService = taskGroupsAdminAppService;
        }

        /// <summary>
        /// 分页信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("page")]
        public virtual async Task<PagedResultDto<TaskGroupsPageResponseDto>> GetPageAsync(TaskGroupsPageRequestDto input)
        {
            // GET on the page path lands here, not on SelectAsync, since the literal segment wins
            // over the {id} parameter when routes are ranked.
            return await _taskGroupsAdminAppService.GetPageAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 创建任务
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Authorize("ScheduledTask.Admin.TaskGroups.Create")]
        public virtual async Task<TaskGroupsCreateResponseDto> InsertAsync(TaskGroupsCreateRequestDto input)
        {
            // Requires the Create policy in addition to the class policy; the response DTO is
            // whatever the service builds for the new group.
            return await _taskGroupsAdminAppService.InsertAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("{id}")]
        [Authorize("ScheduledTask.Admin.TaskGroups.Update")]
        public virtual async Task<TaskGroupsCreateResponseDto> UpdateAsync(Guid id, TaskGroupsUpdateRequestDto input)
        {
            // The id is taken from the route and the changes from the request DTO, and both are
            // passed through; the reply uses the create response type.
            return await _taskGroupsAdminAppService.UpdateAsync(id, input).ConfigureAwait(false);
        }
        /// <summary>
        /// 详情
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}")]
        public virtual async Task<TaskGroupsDto> SelectAsync(Guid id)
        {
            return await _taskGroupsAdminAppService.SelectAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("{id}")]
        [Authorize("ScheduledTask.Admin.TaskGroups.Delete")]
        public virtual async Task DeleteAsync(Guid id)
        {
            // Guarded by the Delete policy as well as the class policy; the action returns no
            // body, only the status the framework sets after the awaited call completes.
            await _taskGroupsAdminAppService.DeleteAsync(id).ConfigureAwait(false);
        }
    }
}
