using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace QuaviNia.TaldeTia.ScheduledTask.Tests
{
    public class ScheduledTaskFactory : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:ScheduledTask", $"Data Source={Path.GetTempPath()}{Guid.NewGuid()}.db");
        }
    }

    public class ScheduledTaskTests : IClassFixture<ScheduledTaskFactory>
    {
        private readonly ScheduledTaskFactory _factory;
        private readonly HttpClient _admin;
        public ScheduledTaskTests(ScheduledTaskFactory factory)
        {
            _factory = factory;
            _admin = Client("Host.Jobs,Host.Jobs.Create,Admin.Jobs,Admin.TaskGroups,Admin.TaskGroups.Create,Admin.TaskGroups.Update,Admin.Tasks,Admin.Tasks.Create,Admin.Tasks.Update,Admin.TaskLogs");
        }

        private HttpClient Client(string permissions)
        {
            var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("http://localhost/api/scheduled-task/") });
            client.DefaultRequestHeaders.Add("Permissions", "ScheduledTask." + permissions.Replace(",", ",ScheduledTask."));
            return client;
        }

        private static async Task<Guid> CreateAsync(HttpClient client, string route, object body)
        {
            var response = await client.PostAsJsonAsync(route, body);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
        }

        private async Task<int> CountAsync(string route)
        {
            return (await _admin.GetFromJsonAsync<JsonElement>(route)).GetProperty("totalCount").GetInt32();
        }

        private async Task<Guid> CreateTaskAsync(int port, string cron = "0 0 0 1 1 ?", Guid groupId = default)
        {
            var jobId = await CreateAsync(_admin, "host/jobs", new { name = "job", url = $"http://127.0.0.1:{port}/" });
            return await CreateAsync(_admin, "admin/tasks", new { name = "task", jobId, groupId, cron });
        }

        private static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /* Polls a task's log count until it passes the given one, for at most a minute. */
        private async Task<int> WaitForRunsAsync(Guid taskId, int after)
        {
            var count = after;
            for (var tries = 0; count <= after && tries < 300; tries++)
            {
                await Task.Delay(200);
                count = await CountAsync($"admin/task-logs/page?TaskId={taskId}");
            }
            Assert.True(count > after, "no run within a minute");
            return count;
        }

        [Fact]
        public async Task HostManagesJobsThatAdminReads()
        {
            var host = Client("Host.Jobs,Host.Jobs.Create,Host.Jobs.Update,Host.Jobs.Delete");
            await CreateAsync(host, "host/jobs", new { name = "other", url = "u" });
            var id = await CreateAsync(host, "host/jobs", new { name = "nightly", url = "u" });
            Assert.Equal(1, await CountAsync("host/jobs/page?Name=night"));
            (await host.PutAsJsonAsync($"host/jobs/{id}", new { name = "weekly", url = "v" })).EnsureSuccessStatusCode();
            Assert.Contains("\"url\":\"v\"", await host.GetStringAsync($"host/jobs/{id}"));
            Assert.Contains("\"name\":\"weekly\"", await _admin.GetStringAsync($"admin/jobs/{id}"));
            Assert.Contains($"{id}", await _admin.GetStringAsync("admin/jobs/page?Name=week"));
            (await host.DeleteAsync($"host/jobs/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync($"admin/jobs/{id}")).StatusCode);
        }

        [Fact]
        public async Task RejectsWhatThePoliciesAndInputRulesForbid()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().GetAsync("api/scheduled-task/host/jobs/page")).StatusCode);
            var reader = Client("Host.Jobs");
            Assert.Equal(HttpStatusCode.OK, (await reader.GetAsync("host/jobs/page")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await reader.PostAsJsonAsync("host/jobs", new { name = "x", url = "u" })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _admin.PostAsJsonAsync("host/jobs", new { name = "", url = "u" })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _admin.PostAsJsonAsync("admin/tasks", new { name = "x", cron = "0 0 0 * *" })).StatusCode);
        }

        [Fact]
        public async Task TaskGroupsRoundTripAndListTheirTasks()
        {
            var id = await CreateAsync(_admin, "admin/task-groups", new { name = "reports" });
            (await _admin.PutAsJsonAsync($"admin/task-groups/{id}", new { name = "billing" })).EnsureSuccessStatusCode();
            Assert.Equal(1, await CountAsync("admin/task-groups/page?Name=bill"));
            var taskId = await CreateTaskAsync(1, groupId: id);
            await CreateTaskAsync(1);
            Assert.Equal(1, await CountAsync($"admin/tasks/page?GroupId={id}"));
            Assert.Contains($"{taskId}", await _admin.GetStringAsync($"admin/tasks/page?GroupId={id}"));
            (await Client("Admin.TaskGroups,Admin.TaskGroups.Delete").DeleteAsync($"admin/task-groups/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync($"admin/task-groups/{id}")).StatusCode);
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
            foreach (var (taskId, log) in new[] { (await CreateTaskAsync(port), "true,\"message\":\"200 OK\""), (await CreateTaskAsync(ClosedPort()), "false") })
            {
                (await _admin.GetAsync($"admin/tasks/start/{taskId}")).EnsureSuccessStatusCode();
                var logs = await _admin.GetStringAsync($"admin/task-logs/page?TaskId={taskId}");
                Assert.StartsWith("{\"totalCount\":1,", logs);
                Assert.Contains("\"isSuccess\":" + log, logs);
            }
        }

        [Fact]
        public async Task ScheduleRunsTasksUntilPausedAndAgainOnceResumed()
        {
            var id = await CreateTaskAsync(ClosedPort(), "* * * * * ?");
            await WaitForRunsAsync(id, 1);
            (await _admin.GetAsync($"admin/tasks/pause/{id}")).EnsureSuccessStatusCode();
            await Task.Delay(1500);
            var paused = await CountAsync($"admin/task-logs/page?TaskId={id}");
            await Task.Delay(2500);
            Assert.Equal(paused, await CountAsync($"admin/task-logs/page?TaskId={id}"));
            (await _admin.GetAsync($"admin/tasks/resume/{id}")).EnsureSuccessStatusCode();
            await WaitForRunsAsync(id, paused);
        }
    }
}
