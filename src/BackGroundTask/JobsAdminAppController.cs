/*
 * Exposes read-only job queries over HTTP under the admin jobs route: a paged list and a single
 * job by id. Each action passes its input unchanged to the injected admin jobs application service
 * and returns that result as-is. Every action needs the class-level admin jobs policy, and there
 * are no write endpoints here.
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
    [Authorize("ScheduledTask.Admin.Jobs")]
    [Route("api/scheduled-task/admin/jobs")]
    public class JobsAdminAppController : ScheduledTaskController
    {
        private readonly IJobsAdminAppService _jobsAdminAppService;
        public JobsAdminAppController(IJobsAdminAppService jobsAdminAppService)
        {
            _jobsAdminAppService = jobsAdminAppService;
        }

        /// <summary>
        /// 分页信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("page")]
        public virtual async Task<PagedResultDto<JobsPageResponseDto>> GetPageAsync(JobsPageRequestDto input)
        {
            // A GET to the literal path page reaches this action rather than SelectAsync, because
            // routing ranks a literal segment above the {id} parameter.
            return await _jobsAdminAppService.GetPageAsync(input).ConfigureAwait(false);
        }
        /// <summary>
        /// 详情
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}")]
        public virtual async Task<JobsDto> SelectAsync(Guid id)
        {
            return await _jobsAdminAppService.SelectAsync(id).ConfigureAwait(false);
        }
    }
}
