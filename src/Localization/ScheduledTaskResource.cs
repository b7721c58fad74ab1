/*
 * Empty marker type naming the module's localization resource.
 */
namespace QuaviNia.TaldeTia.ScheduledTask.Localization
{
    public class ScheduledTaskResource { }
}
