// Stand-ins, with only the members called, for what no registry here serves: ABP's Volo.Abp.AspNetCore.Mvc
// (with its permission policies), .Localization, .UI and .Ddd, and the sign-in server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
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

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (!context.ModelState.IsValid)
            {
                context.Result = new BadRequestObjectResult(context.ModelState);
                return;
            }
            var executed = await next().ConfigureAwait(false);
            // This stub answers a missing entity with 404 and the bare message as body, unlike
            // ABP, whose exception handling sends 404 with an error object.
            if (executed.Exception is EntityNotFoundException exception)
            {
                executed.Result = new NotFoundObjectResult(exception.Message);
                executed.ExceptionHandled = true;
            }
        }
    }

    public class AbpPermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public AbpPermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            return Task.FromResult(new AuthorizationPolicyBuilder().RequireClaim(PermissionsHeaderAuthenticationHandler.SchemeName, policyName).Build());
        }
    }

    public class PermissionsHeaderAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "Permissions";

        public PermissionsHeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var permissions = Request.Headers[SchemeName].ToString();
            if (permissions.Length == 0)
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            var identity = new ClaimsIdentity(permissions.Split(',').Select(p => new Claim(SchemeName, p)), SchemeName);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
        }
    }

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
            return this[typeof(TResource)] = new LocalizationResource();
        }

        public LocalizationResource Get<TResource>()
        {
            return this[typeof(TResource)];
        }
    }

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
    public class AbpUiResource { }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    /// <summary>
    /// This stub checks no ranges, unlike ABP's PagedResultRequestDto, which rejects a negative
    /// SkipCount and a MaxResultCount below 1 or above its maximum of 1000.
    /// </summary>
    public class PagedResultRequestDto
    {
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }

    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }
        public IReadOnlyList<T> Items { get; set; }
    }
}

namespace Volo.Abp.Domain.Entities
{
    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id) : base($"No {entityType.Name} {id}")
        {
        }
    }
}
