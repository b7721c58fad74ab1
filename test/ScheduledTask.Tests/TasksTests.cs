using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace QuaviNia.TaldeTia.ScheduledTask.Tests
{
    public class TasksTests : IClassFixture<ScheduledTaskFactory>
    {
        private readonly HttpClient _admin;
        public TasksTests(ScheduledTaskFactory factory)
        {
            _admin = factory.Client("Host.Jobs", "Host.Jobs.Create", "Admin.TaskGroups", "Admin.TaskGroups.Create", "Admin.TaskGroups.Update",
                "Admin.TaskGroups.Delete", "Admin.Tasks", "Admin.Tasks.Create", "Admin.Tasks.Update", "Admin.TaskLogs");
        }

        private static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task<Guid> CreateTaskAsync(string url, string cron, Guid groupId = default)
        {
            var jobId = await _admin.CreateAsync("host/jobs", new { name = "job", url });
            return await _admin.CreateAsync("admin/tasks", new { name = "task", jobId, groupId, cron });
        }

        private async Task WaitForLogsAsync(Guid taskId, int moreThan)
        {
            for (var tries = 0; await _admin.CountAsync($"admin/task-logs/page?TaskId={taskId}") <= moreThan; tries++)
            {
                Assert.True(tries < 300, "no new log row within a minute");
                await Task.Delay(200);
            }
        }

        [Fact]
        public async Task TaskGroupsRoundTrip()
        {
            var id = await _admin.CreateAsync("admin/task-groups", new { name = "reports" });
            Assert.Equal(1, await _admin.CountAsync("admin/task-groups/page?Name=report"));
            (await _admin.PutAsJsonAsync($"admin/task-groups/{id}", new { name = "billing" })).EnsureSuccessStatusCode();
            Assert.Contains("\"name\":\"billing\"", await _admin.GetStringAsync($"admin/task-groups/{id}"));
            (await _admin.DeleteAsync($"admin/task-groups/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync($"admin/task-groups/{id}")).StatusCode);
        }

        [Fact]
        public async Task TaskNeedsAValidCronAndIsListedUnderItsGroup()
        {
            var groupId = Guid.NewGuid();
            var response = await _admin.PostAsJsonAsync("admin/tasks", new { name = "task", jobId = Guid.NewGuid(), groupId, cron = "0 0 0 * *" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var id = await CreateTaskAsync("http://127.0.0.1:1/", "0 0 0 1 1 ?", groupId);
            await CreateTaskAsync("http://127.0.0.1:1/", "0 0 0 1 1 ?");
            Assert.Contains(id.ToString(), await _admin.GetStringAsync($"admin/tasks/page?GroupId={groupId}"));
            Assert.Equal(1, await _admin.CountAsync($"admin/tasks/page?GroupId={groupId}"));
        }

        [Fact]
        public async Task RunNowLogsTheAnswerOrTheError()
        {
            var port = ClosedPort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    (await listener.GetContextAsync()).Response.Close();
                }
            });
            var ok = await CreateTaskAsync($"http://127.0.0.1:{port}/", "0 0 0 1 1 ?");
            var failing = await CreateTaskAsync($"http://127.0.0.1:{ClosedPort()}/", "0 0 0 1 1 ?");

            (await _admin.GetAsync($"admin/tasks/start/{ok}")).EnsureSuccessStatusCode();
            (await _admin.GetAsync($"admin/tasks/start/{failing}")).EnsureSuccessStatusCode();
            listener.Stop();

            var okLogs = await _admin.GetStringAsync($"admin/task-logs/page?TaskId={ok}");
            Assert.Contains("\"totalCount\":1,", okLogs);
            Assert.Contains("\"isSuccess\":true,\"message\":\"200 OK\"", okLogs);
            var failingLogs = await _admin.GetStringAsync($"admin/task-logs/page?TaskId={failing}");
            Assert.Contains("\"totalCount\":1,", failingLogs);
            Assert.Contains("\"isSuccess\":false", failingLogs);
        }

        [Fact]
        public async Task ScheduleRunsUnpausedTasks()
        {
            var id = await CreateTaskAsync($"http://127.0.0.1:{ClosedPort()}/", "* * * * * ?");
            await WaitForLogsAsync(id, 0);

            (await _admin.GetAsync($"admin/tasks/pause/{id}")).EnsureSuccessStatusCode();
            await Task.Delay(1500);
            var paused = await _admin.CountAsync($"admin/task-logs/page?TaskId={id}");
            await Task.Delay(2500);
            Assert.Equal(paused, await _admin.CountAsync($"admin/task-logs/page?TaskId={id}"));

            (await _admin.GetAsync($"admin/tasks/resume/{id}")).EnsureSuccessStatusCode();
            await WaitForLogsAsync(id, paused);
        }
    }
}
