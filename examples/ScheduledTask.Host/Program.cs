/*
 * Builds the web host, loads the ABP module tree rooted at ScheduledTaskHostModule, and serves its
 * controllers behind authentication by a Permissions header, which is made the default scheme.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.TaldeTia.ScheduledTask;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<ScheduledTaskHostModule>();
var app = builder.Build();
// Initialize needs the built provider and runs each module's start-up, which creates the database,
// before app.Run starts taking requests.
application.Initialize(app.Services);
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

namespace QuaviNia.TaldeTia.ScheduledTask
{
    [DependsOn(typeof(ScheduledTaskApplicationModule), typeof(ScheduledTaskHttpApiModule))]
    public class ScheduledTaskHostModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddAuthentication(PermissionsHeaderAuthenticationHandler.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, PermissionsHeaderAuthenticationHandler>(PermissionsHeaderAuthenticationHandler.SchemeName, null);
        }
    }
}
