/*
 * Exposes host-side job management over HTTP: paged listing, create, update, detail and delete.
 * Each action forwards its arguments to the injected host jobs application service and returns its
 * result unchanged. The class-level host jobs policy guards every action, and create, update and
 * delete each add a narrower policy that must also pass, while the two reads need only the class
 * policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Host.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    [RemoteService(Name = "ScheduledTask")]//定义服务名称
    [Area("ScheduledTask")]
    [Authorize("ScheduledTask.Host.Jobs")]
    [Route("api/scheduled-task/host/jobs")]
    public class JobsHostAppController : ScheduledTaskController
    {
        private readonly IJobsHostAppService _jobsHostAppService;
        public JobsHostAppController(IJobsHostAppService jobsHostAppService)
        {
            _jobsHostAppService = jobsHostAppService;
        }

        /// <summary>
        /// 分页信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("page")]
        public virtual async Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input)
        {
            // Matched by GET on the page path; the literal page segment outranks the {id} template
            // of SelectAsync, so page is never bound as an id.
            return await _jobsHostAppService.GetPageAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 创建任务
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Authorize("ScheduledTask.Host.Jobs.Create")]
        public virtual async Task<JobsCreateResponseDto> InsertAsync(JobsCreateRequestDto input)
        {
            // Both the host jobs policy and the Create policy must succeed before this runs;
            // otherwise the request is refused before the service is called.
            return await _jobsHostAppService.InsertAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("{id}")]
        [Authorize("ScheduledTask.Host.Jobs.Update")]
        public virtual async Task<JobsCreateResponseDto> UpdateAsync(Guid id, JobsUpdateRequestDto input)
        {
            // The id comes from the route and the changes from the request DTO, and both go to the
            // service; the reply reuses the create response type.
            return await _jobsHostAppService.UpdateAsync(id, input).ConfigureAwait(false);
        }
        /// <summary>
        /// 详情
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}")]
        public virtual async Task<JobsDto> SelectAsync(Guid id)
        {
            return await _jobsHostAppService.SelectAsync(id).ConfigureAwait(false);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("{id}")]
        [Authorize("ScheduledTask.Host.Jobs.Delete")]
        public virtual async Task DeleteAsync(Guid id)
        {
            await _jobsHostAppService.DeleteAsync(id).ConfigureAwait(false);
        }
    }
}
