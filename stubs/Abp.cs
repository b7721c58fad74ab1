// Stand-ins for the ABP packages that no registry here serves (Volo.Abp.AspNetCore.Mvc with ABP's
// permission policies, Volo.Abp.Localization, Volo.Abp.UI, Volo.Abp.Ddd): only the members this module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc
{
    public abstract class AbpControllerBase : ControllerBase
    {
        protected Type LocalizationResource { get; set; }
    }

    public class AbpAspNetCoreMvcModule : AbpModule, IActionModelConvention, IAsyncActionFilter
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.ExecutePreConfiguredActions(context.Services.AddControllers(options =>
            {
                options.Conventions.Add(this);
                options.Filters.Add(this);
            }));
            context.Services.AddSingleton<IAuthorizationPolicyProvider, AbpPermissionPolicyProvider>();
        }

        /* Complex parameters of POST and PUT actions are read from the JSON body. */
        public void Apply(ActionModel action)
        {
            if (action.Attributes.OfType<IActionHttpMethodProvider>().SelectMany(a => a.HttpMethods).Any(m => m == "POST" || m == "PUT"))
            {
                foreach (var parameter in action.Parameters.Where(p => p.BindingInfo == null && p.ParameterType.IsClass))
                {
                    parameter.BindingInfo = BindingInfo.GetBindingInfo(new[] { new FromBodyAttribute() });
                }
            }
        }

        /* Invalid input is a 400; an entity that is not found, a 404. */
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (!context.ModelState.IsValid)
            {
                context.Result = new BadRequestObjectResult(context.ModelState);
                return;
            }
            var executed = await next().ConfigureAwait(false);
            if (executed.Exception is EntityNotFoundException exception)
            {
                executed.Result = new NotFoundObjectResult(exception.Message);
                executed.ExceptionHandled = true;
            }
        }
    }

    /* A policy name is a permission that the caller must hold as a claim. */
    public class AbpPermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public const string PermissionClaimType = "Permission";

        public AbpPermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            return await base.GetPolicyAsync(policyName).ConfigureAwait(false)
                ?? new AuthorizationPolicyBuilder().RequireClaim(PermissionClaimType, policyName).Build();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMvcBuilderExtensions
    {
        public static void AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
        {
            if (!mvcBuilder.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
            {
                mvcBuilder.AddApplicationPart(assembly);
            }
        }
    }
}

namespace Volo.Abp.Localization
{
    public class AbpLocalizationOptions
    {
        public LocalizationResourceDictionary Resources { get; } = new LocalizationResourceDictionary();
    }

    public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
    {
        public LocalizationResource Add<TResource>()
        {
            Add(typeof(TResource), new LocalizationResource());
            return this[typeof(TResource)];
        }

        public LocalizationResource Get<TResource>()
        {
            return TryGetValue(typeof(TResource), out var resource) ? resource : throw new AbpException("No localization resource " + typeof(TResource));
        }
    }

    /* The base resource types whose texts this resource falls back to. */
    public class LocalizationResource : List<Type>
    {
        public LocalizationResource AddBaseTypes(params Type[] types)
        {
            AddRange(types);
            return this;
        }
    }
}

namespace Localization.Resources.AbpUi
{
    public class AbpUiResource
    {
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }
        public IReadOnlyList<T> Items { get; set; }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }
    }

    public class PagedResultRequestDto
    {
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }
}

namespace Volo.Abp.Domain.Entities
{
    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id) : base($"There is no {entityType.Name} with id {id}.")
        {
        }
    }
}
