/*
 * Registers ScheduledTaskResource as a localization resource, keyed by its type, while services
 * are configured; nothing else is set up.
 */
using QuaviNia.TaldeTia.ScheduledTask.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.ScheduledTask
{
    public class ScheduledTaskApplicationContractsModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            Configure<AbpLocalizationOptions>(options => options.Resources.Add<ScheduledTaskResource>());
        }
    }
}
