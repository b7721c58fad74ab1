using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace QuaviNia.TaldeTia.ScheduledTask.Tests
{
    /* The host on a SQLite file of its own; callers hold the given ScheduledTask permissions. */
    public class ScheduledTaskFactory : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:ScheduledTask", "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        }

        public HttpClient Client(params string[] permissions)
        {
            var client = CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("http://localhost/api/scheduled-task/") });
            client.DefaultRequestHeaders.Add("Permissions", string.Join(",", Array.ConvertAll(permissions, p => "ScheduledTask." + p)));
            return client;
        }
    }

    public static class ApiExtensions
    {
        public static async Task<Guid> CreateAsync(this HttpClient client, string route, object body)
        {
            var response = await client.PostAsJsonAsync(route, body);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
        }

        public static async Task<int> CountAsync(this HttpClient client, string route)
        {
            return (await client.GetFromJsonAsync<JsonElement>(route)).GetProperty("totalCount").GetInt32();
        }
    }
}
