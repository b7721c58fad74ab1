/*
 * Exposes admin task control over HTTP: paged listing, detail, create, update and delete, plus
 * running, resuming and pausing a task by id. Each action awaits the matching method on the
 * injected tasks service and returns its result unchanged. The class-level admin tasks policy
 * covers everything, and each write action adds a Create, Update or Delete policy. The run, resume
 * and pause actions all reuse the Update policy rather than having their own.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;
using Volo.Abp.Content;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    [RemoteService(Name = "ScheduledTask")]//定义服务名称
    [Area("ScheduledTask")]
    [Authorize("ScheduledTask.Admin.Tasks")]
    [Route("api/scheduled-task/admin/tasks")]
    public class TasksAdminAppController : ScheduledTaskController, ITasksAdminAppService
    {
        /// <summary>
        /// The controller both implements ITasksAdminAppService and wraps an injected instance of
        /// it; every action delegates here, so any change to the interface needs a matching action
        /// in this class.
        /// </summary>
        private readonly ITasksAdminAppService _tasksAdminAppService;
        public TasksAdminAppController(ITasksAdminAppService tasksAdminAppService)
        {
            _tasksAdminAppService = tasksAdminAppService;
        }

        /// <summary>
        /// 获取任务分页
        /// </summary>
        /// <returns></returns>
        [HttpGet("page")]
        public virtual async Task<PagedResultDto<TasksPageResponseDto>> GetTaskPageAsync(TasksPageRequestDto input)
        {
            // GET on the page path matches this action ahead of GetTaskAsync, because the literal
            // segment outranks the {id} parameter.
            return await _tasksAdminAppService.GetTaskPageAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 获取任务详情
        /// </summary>
        /// <returns></returns>
        [HttpGet("{id}")]
        public async Task<TasksDto> GetTaskAsync(Guid id)
        {
            return await _tasksAdminAppService.GetTaskAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 创建任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Create")]
        [HttpPost]
        public async Task<TasksCreateResponseDto> InsertTaskAsync(TasksCreateRequestDto input)
        {
            return await _tasksAdminAppService.InsertTaskAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 修改任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Update")]
        [HttpPut("{id}")]
        public async Task<TasksCreateResponseDto> UpdateTaskAsync(Guid id, TasksUpdateRequestDto input)
        {
            // The id comes from the route and the changes from the request DTO; the reply reuses
            // the create response type.
            return await _tasksAdminAppService.UpdateTaskAsync(id, input).ConfigureAwait(false);
        }
        /// <summary>
        /// 移除任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Delete")]
        [HttpDelete("{id}")]
        public async Task DeleteTaskAsync(Guid id)
        {
            await _tasksAdminAppService.DeleteTaskAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 执行任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Update")]
        [HttpPost("start/{id}")]
        public async Task ExecuteJobAsync(Guid id)
        {
            // POST to start/{id} runs the task immediately through the service; it is gated by the
            // Update policy, the same as resume and pause.
            await _tasksAdminAppService.ExecuteJobAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 启动任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Update")]
        [HttpPost("resume/{id}")]
        public async Task ResumeTaskAsync(Guid id)
        {
            // Resume and pause differ only in their route segment, resume/{id} versus pause/{id},
            // both POST; the state change itself happens in the service.
            await _tasksAdminAppService.ResumeTaskAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 暂停任务
        /// </summary>
        /// <returns></returns>
        [Authorize("ScheduledTask.Admin.Tasks.Update")]
        [HttpPost("pause/{id}")]
        public async Task PauseTaskAsync(Guid id)
        {
            await _tasksAdminAppService.PauseTaskAsync(id).ConfigureAwait(false);
        }
    }
}
