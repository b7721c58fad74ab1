using QuaviNia.TaldeTia.ScheduledTask.Localization;
using Volo.Abp.AspNetCore.Mvc;

namespace QuaviNia.TaldeTia.ScheduledTask
{
    /* All http of the ScheduledTask module must inherit from this class. */
    public abstract class ScheduledTaskController : AbpControllerBase
    {
        protected ScheduledTaskController()
        {
            // Resolves localized text for these controllers from the module's own resource rather
            // than the application default.
            LocalizationResource = typeof(ScheduledTaskResource);
        }
    }
}
