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
    public class ScheduledTaskTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Admin = "ScheduledTask.Host.Jobs,ScheduledTask.Host.Jobs.Create,ScheduledTask.Admin.Jobs,ScheduledTask.Admin.TaskGroups,"
            + "ScheduledTask.Admin.TaskGroups.Create,ScheduledTask.Admin.TaskGroups.Update,ScheduledTask.Admin.Tasks,ScheduledTask.Admin.Tasks.Create,"
            + "ScheduledTask.Admin.Tasks.Update,ScheduledTask.Admin.TaskLogs";
        private readonly HttpClient _client;
        public ScheduledTaskTests(WebApplicationFactory<Program> factory)
        {
            var database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            _client = factory.WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:ScheduledTask", "Data Source=" + database)).CreateClient();
        }

        /* Sends a request as a caller holding the given permissions; answers "status body". */
        private async Task<string> CallAsync(string route, object body = null, string method = null, string permissions = Admin)
        {
            var request = new HttpRequestMessage(new HttpMethod(method ?? (body == null ? "GET" : "POST")), "api/scheduled-task/" + route);
            request.Content = body == null ? null : JsonContent.Create(body);
            if (permissions != null)
            {
                request.Headers.Add("Permissions", permissions);
            }
            var response = await _client.SendAsync(request);
            return $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}";
        }

        private async Task<Guid> CreateAsync(string route, object body, string permissions = Admin)
        {
            var answer = await CallAsync(route, body, null, permissions);
            Assert.StartsWith("200", answer);
            return JsonDocument.Parse(answer.Substring(4)).RootElement.GetProperty("id").GetGuid();
        }

        private async Task<Guid> CreateTaskAsync(int port, string cron = "0 0 0 1 1 ?", Guid groupId = default)
        {
            var jobId = await CreateAsync("host/jobs", new { name = "job", url = $"http://127.0.0.1:{port}/" });
            return await CreateAsync("admin/tasks", new { name = "task", jobId, groupId, cron });
        }

        private static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task<int> CountLogsAsync(Guid taskId)
        {
            var answer = await CallAsync($"task-logs/page?TaskId={taskId}".Insert(0, "admin/"));
            return JsonDocument.Parse(answer.Substring(4)).RootElement.GetProperty("totalCount").GetInt32();
        }

        /* Polls the task's log count until it passes the given one, for at most a minute. */
        private async Task<int> WaitForRunsAsync(Guid taskId, int after)
        {
            var count = after;
            for (var tries = 0; count <= after && tries < 300; tries++)
            {
                await Task.Delay(200);
                count = await CountLogsAsync(taskId);
            }
            Assert.True(count > after, "no run within a minute");
            return count;
        }

        [Fact]
        public async Task HostManagesJobsThatAdminReads()
        {
            const string host = "ScheduledTask.Host.Jobs,ScheduledTask.Host.Jobs.Create,ScheduledTask.Host.Jobs.Update,ScheduledTask.Host.Jobs.Delete";
            await CreateAsync("host/jobs", new { name = "other", url = "u" }, host);
            var id = await CreateAsync("host/jobs", new { name = "nightly", url = "u" }, host);
            Assert.StartsWith("200 {\"totalCount\":1,", await CallAsync("host/jobs/page?Name=night", permissions: host));
            Assert.StartsWith("200", await CallAsync($"host/jobs/{id}", new { name = "weekly", url = "v" }, "PUT", host));
            Assert.Contains("\"url\":\"v\"", await CallAsync($"host/jobs/{id}", permissions: host));
            Assert.Contains("\"name\":\"weekly\"", await CallAsync($"admin/jobs/{id}"));
            Assert.Contains($"{id}", await CallAsync("admin/jobs/page?Name=week"));
            Assert.StartsWith("200", await CallAsync($"host/jobs/{id}", null, "DELETE", host));
            Assert.StartsWith("404", await CallAsync($"admin/jobs/{id}"));
        }

        [Fact]
        public async Task RejectsWhatThePoliciesAndInputRulesForbid()
        {
            Assert.StartsWith("401", await CallAsync("host/jobs/page", permissions: null));
            Assert.StartsWith("200", await CallAsync("host/jobs/page", permissions: "ScheduledTask.Host.Jobs"));
            Assert.StartsWith("403", await CallAsync("host/jobs", new { name = "x", url = "u" }, permissions: "ScheduledTask.Host.Jobs"));
            Assert.StartsWith("400", await CallAsync("host/jobs", new { name = "", url = "u" }));
            Assert.StartsWith("400", await CallAsync("admin/tasks", new { name = "x", cron = "0 0 0 * *" }));
        }

        [Fact]
        public async Task TaskGroupsRoundTripAndListTheirTasks()
        {
            var id = await CreateAsync("admin/task-groups", new { name = "reports" });
            Assert.StartsWith("200", await CallAsync($"admin/task-groups/{id}", new { name = "billing" }, "PUT"));
            Assert.StartsWith("200 {\"totalCount\":1,", await CallAsync("admin/task-groups/page?Name=bill"));
            var taskId = await CreateTaskAsync(1, groupId: id);
            await CreateTaskAsync(1);
            Assert.StartsWith($"200 {{\"totalCount\":1,\"items\":[{{\"id\":\"{taskId}\"", await CallAsync($"admin/tasks/page?GroupId={id}"));
            Assert.StartsWith("200", await CallAsync($"admin/task-groups/{id}", null, "DELETE", "ScheduledTask.Admin.TaskGroups,ScheduledTask.Admin.TaskGroups.Delete"));
            Assert.StartsWith("404", await CallAsync($"admin/task-groups/{id}"));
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
                Assert.StartsWith("200", await CallAsync($"admin/tasks/start/{taskId}"));
                var logs = await CallAsync($"admin/task-logs/page?TaskId={taskId}");
                Assert.StartsWith("200 {\"totalCount\":1,", logs);
                Assert.Contains("\"isSuccess\":" + log, logs);
            }
        }

        [Fact]
        public async Task ScheduleRunsTasksUntilPausedAndAgainOnceResumed()
        {
            var id = await CreateTaskAsync(ClosedPort(), "* * * * * ?");
            await WaitForRunsAsync(id, 1);
            Assert.StartsWith("200", await CallAsync($"admin/tasks/pause/{id}"));
            await Task.Delay(1500);
            var paused = await CountLogsAsync(id);
            await Task.Delay(2500);
            Assert.Equal(paused, await CountLogsAsync(id));
            Assert.StartsWith("200", await CallAsync($"admin/tasks/resume/{id}"));
            await WaitForRunsAsync(id, paused);
        }
    }
}
