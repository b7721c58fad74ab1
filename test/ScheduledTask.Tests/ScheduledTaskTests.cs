/*
 * Runs the host in memory through WebApplicationFactory and drives its API over HTTP. CallAsync
 * sends each request with a Permissions header, every permission by default, and asserts the
 * status; CreateAsync and CreateTaskAsync return the new id. The tests cover jobs across host and
 * admin routes, name and group filters, cron validation, logged failed runs, manual runs, and the
 * schedule stopping and restarting with pause and resume.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace QuaviNia.TaldeTia.ScheduledTask.Tests
{
    public class ScheduledTaskTests
    {
        /// <summary>
        /// Joins to "ScheduledTask.Host.Jobs,ScheduledTask.Host.Jobs.Create,…": the first name gets
        /// its prefix from the concatenation, the rest from the separator.
        /// </summary>
        private static readonly string All = "ScheduledTask." + string.Join(",ScheduledTask.", "Host.Jobs", "Host.Jobs.Create", "Host.Jobs.Update",
            "Host.Jobs.Delete", "Admin.Jobs", "Admin.TaskGroups", "Admin.TaskGroups.Create", "Admin.Tasks", "Admin.Tasks.Create",
            "Admin.Tasks.Update", "Admin.TaskLogs");
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own host and a fresh
        /// temporary SQLite file.
        /// </summary>
        private readonly HttpClient _client = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:ScheduledTask", "Data Source=" + Path.GetTempFileName())).CreateClient();

        private async Task<string> CallAsync(string route, object body = null, string method = null, int status = 200, string permissions = null)
        {
            // With no method given, a body means POST and none means GET.
            var request = new HttpRequestMessage(new HttpMethod(method ?? (body == null ? "GET" : "POST")), "api/scheduled-task/" + route) { Content = JsonContent.Create(body) };
            // An empty permissions string sends an empty header, which the handler treats as no
            // sign-in, hence 401.
            request.Headers.Add("Permissions", permissions ?? All);
            var response = await _client.SendAsync(request);
            Assert.Equal(status, (int)response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        private async Task<string> CreateAsync(string route, object body)
        {
            return JsonDocument.Parse(await CallAsync(route, body)).RootElement.GetProperty("id").GetString();
        }

        /// <summary>
        /// "0 0 0 1 1 ?" fires only at midnight on 1 January, keeping the scheduler off these
        /// tasks; groupId falls back to the job's id, an arbitrary Guid.
        /// </summary>
        private async Task<string> CreateTaskAsync(string url, string cron = "0 0 0 1 1 ?", string groupId = null)
        {
            var jobId = await CreateAsync("host/jobs", new { name = "job", url });
            return await CreateAsync("admin/tasks", new { name = "task", jobId, groupId = groupId ?? jobId, cron });
        }

        [Fact]
        public async Task HostManagesJobsThatAdminReads()
        {
            await CallAsync("host/jobs/page", status: 401, permissions: "");
            // Signed in with only the read permission, the create call gets 403.
            await CallAsync("host/jobs", new { name = "x", url = "u" }, status: 403, permissions: "ScheduledTask.Host.Jobs");
            await CallAsync("host/jobs", new { name = "other", url = "u" });
            var id = await CreateAsync("host/jobs", new { name = "nightly", url = "u" });
            await CallAsync($"host/jobs/{id}", new { name = "weekly", url = "v" }, "PUT");
            Assert.Equal($"{{\"totalCount\":1,\"items\":[{{\"name\":\"weekly\",\"url\":\"v\",\"id\":\"{id}\"}}]}}", await CallAsync("admin/jobs/page?Name=week", permissions: "ScheduledTask.Admin.Jobs"));
            await CallAsync($"host/jobs/{id}", null, "DELETE");
            await CallAsync($"admin/jobs/{id}", status: 404);
        }

        [Fact]
        public async Task TaskGroupsListTheirTasksWhoseFailedRunsAreLogged()
        {
            await CreateAsync("admin/task-groups", new { name = "other" });
            var id = await CreateAsync("admin/task-groups", new { name = "billing" });
            Assert.Equal($"{{\"totalCount\":1,\"items\":[{{\"name\":\"billing\",\"id\":\"{id}\"}}]}}", await CallAsync("admin/task-groups/page?Name=bill"));
            // The five-field cron fails the seconds format, so the request gets 400.
            await CallAsync("admin/tasks", new { name = "x", cron = "0 0 0 * *" }, status: 400);
            // No listener is expected on port 1, so this run fails and is logged; the second
            // task's relative URL "u" fails too, but TaskId filters its log out.
            var taskId = await CreateTaskAsync("http://127.0.0.1:1/", groupId: id);
            var otherId = await CreateTaskAsync("u");
            Assert.Matches($"\"totalCount\":1,.*\"id\":\"{taskId}\"", await CallAsync($"admin/tasks/page?GroupId={id}"));
            await CallAsync($"admin/tasks/start/{taskId}", null, "POST");
            await CallAsync($"admin/tasks/start/{otherId}", null, "POST");
            Assert.StartsWith($"{{\"totalCount\":1,\"items\":[{{\"taskId\":\"{taskId}\",\"isSuccess\":false", await CallAsync($"admin/task-logs/page?TaskId={taskId}"));
        }

        [Fact]
        public async Task TasksRunNowAndOnScheduleUntilPausedNewestLogFirst()
        {
            var id = await CreateTaskAsync("http://127.0.0.1:5071/", "* * * * * ?");
            var logs = $"admin/task-logs/page?TaskId={id}";
            // Paused, the task is left alone by the scheduler, but a manual start still runs it
            // and, with nothing listening yet, logs a failure.
            await CallAsync($"admin/tasks/pause/{id}", null, "POST");
            await CallAsync($"admin/tasks/start/{id}", null, "POST");
            await Task.Delay(1500);
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:5071/");
            server.Start();
            // Answers every request with an empty 200.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    (await server.GetContextAsync()).Response.Close();
                }
            });
            await CallAsync($"admin/tasks/start/{id}", null, "POST");
            var started = await CallAsync(logs);
            // Newest first, the successful run comes before the earlier failure.
            Assert.Contains($"\"items\":[{{\"taskId\":\"{id}\",\"isSuccess\":true,\"message\":\"200 OK\"", started);
            await Task.Delay(2500);
            // While paused no run is logged, so the page is unchanged after 2.5 seconds.
            Assert.Equal(started, await CallAsync(logs));
            await CallAsync($"admin/tasks/resume/{id}", null, "POST");
            // After resume, polls every 200 ms for up to 300 tries, about a minute, until the
            // scheduler adds a log.
            for (var tries = 0; await CallAsync(logs) == started; tries++)
            {
                Assert.True(tries < 300);
                await Task.Delay(200);
            }
        }
    }
}
