using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cronos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    /* Once a second, runs each task that is not paused and whose cron fell due since the last check. */
    public class TaskScheduleWorker : BackgroundService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<TaskScheduleWorker> _logger;
        public TaskScheduleWorker(IServiceScopeFactory serviceScopeFactory, ILogger<TaskScheduleWorker> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            for (var lastCheck = DateTime.UtcNow; !stoppingToken.IsCancellationRequested;)
            {
                await Task.Delay(1000, stoppingToken).ConfigureAwait(false);
                var now = DateTime.UtcNow;
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    foreach (var task in await scope.ServiceProvider.GetRequiredService<ScheduledTaskDbContext>().Tasks.Where(t => !t.IsPaused).ToListAsync().ConfigureAwait(false))
                    {
                        try
                        {
                            if (CronExpression.Parse(task.Cron, CronFormat.IncludeSeconds).GetNextOccurrence(lastCheck) <= now)
                            {
                                await scope.ServiceProvider.GetRequiredService<ITasksAdminAppService>().ExecuteJobAsync(task.Id).ConfigureAwait(false);
                            }
                        }
                        catch (Exception exception)
                        {
                            _logger.LogError(exception, "Task {Id} could not run.", task.Id);
                        }
                    }
                }
                lastCheck = now;
            }
        }
    }
}
