/*
 * Registers this assembly's controllers with MVC and makes the module's localization resource
 * extend the ABP UI texts.
 */
using Localization.Resources.AbpUi;
using QuaviNia.TaldeTia.ScheduledTask.Localization;
using Volo.Abp.Localization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.ScheduledTask
{
    [DependsOn(typeof(ScheduledTaskApplicationContractsModule),
        typeof(AbpAspNetCoreMvcModule))]
    public class ScheduledTaskHttpApiModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            PreConfigure<IMvcBuilder>(mvcBuilder =>
            {
                // Queued in the pre-configure phase so the MVC builder adds this assembly as an
                // application part and finds its controllers; the IfNotExists form keeps the same
                // part from being added twice.
                mvcBuilder.AddApplicationPartIfNotExists(typeof(ScheduledTaskHttpApiModule).Assembly);
            });
        }

        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            Configure<AbpLocalizationOptions>(options =>
            {
                options.Resources
                    .Get<ScheduledTaskResource>()
                    .AddBaseTypes(typeof(AbpUiResource));
            });
        }
    }
}
