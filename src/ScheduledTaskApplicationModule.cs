/*
 * Wires up storage, outgoing HTTP and the scheduler: a SQLite ScheduledTaskDbContext from the
 * ScheduledTask connection string, an HttpClient and TaskScheduleWorker as a hosted service. At
 * initialization it creates the database in a short-lived scope; EnsureCreated does nothing if the
 * database already exists.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.ScheduledTask
{
    [DependsOn(typeof(ScheduledTaskApplicationContractsModule))]
    public class ScheduledTaskApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSqlite<ScheduledTaskDbContext>(context.Services.GetConfiguration()["ConnectionStrings:ScheduledTask"]);
            context.Services.AddHttpClient();
            context.Services.AddHostedService<TaskScheduleWorker>();
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            using var scope = context.ServiceProvider.CreateScope();
            scope.ServiceProvider.GetRequiredService<ScheduledTaskDbContext>().Database.EnsureCreated();
        }
    }
}
