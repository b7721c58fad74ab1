using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace QuaviNia.TaldeTia.ScheduledTask.Tests
{
    public class JobsTests : IClassFixture<ScheduledTaskFactory>
    {
        private readonly ScheduledTaskFactory _factory;
        public JobsTests(ScheduledTaskFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task HostManagesJobsThatAdminReads()
        {
            var host = _factory.Client("Host.Jobs", "Host.Jobs.Create", "Host.Jobs.Update", "Host.Jobs.Delete");
            var admin = _factory.Client("Admin.Jobs");
            await host.CreateAsync("host/jobs", new { name = "other", url = "http://127.0.0.1:1/" });
            var id = await host.CreateAsync("host/jobs", new { name = "nightly", url = "http://127.0.0.1:1/" });
            Assert.Equal(1, await host.CountAsync("host/jobs/page?Name=night"));

            (await host.PutAsJsonAsync($"host/jobs/{id}", new { name = "weekly", url = "http://127.0.0.1:2/" })).EnsureSuccessStatusCode();
            Assert.Contains("\"url\":\"http://127.0.0.1:2/\"", await host.GetStringAsync($"host/jobs/{id}"));
            Assert.Contains("\"name\":\"weekly\"", await admin.GetStringAsync($"admin/jobs/{id}"));
            Assert.Contains(id.ToString(), await admin.GetStringAsync("admin/jobs/page?Name=week"));

            (await host.DeleteAsync($"host/jobs/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"admin/jobs/{id}")).StatusCode);
        }

        [Fact]
        public async Task RejectsWhatTheRulesForbid()
        {
            var reader = _factory.Client("Host.Jobs");
            reader.DefaultRequestHeaders.Remove("Permissions");
            Assert.Equal(HttpStatusCode.Unauthorized, (await reader.GetAsync("host/jobs/page")).StatusCode);

            reader = _factory.Client("Host.Jobs");
            Assert.Equal(HttpStatusCode.OK, (await reader.GetAsync("host/jobs/page")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await reader.PostAsJsonAsync("host/jobs", new { name = "x", url = "http://127.0.0.1:1/" })).StatusCode);

            var writer = _factory.Client("Host.Jobs", "Host.Jobs.Create");
            Assert.Equal(HttpStatusCode.BadRequest, (await writer.PostAsJsonAsync("host/jobs", new { name = "", url = "http://127.0.0.1:1/" })).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await writer.GetAsync($"host/jobs/{Guid.NewGuid()}")).StatusCode);
        }
    }
}
