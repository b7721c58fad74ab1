// Stand-in for the sign-in server: the caller's granted permissions come from the comma-separated
// `Permissions` request header and become permission claims; no header, no sign-in.
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.AspNetCore.Mvc;

namespace Volo.Abp.AspNetCore.Authentication
{
    public class PermissionsHeaderAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "Permissions";

        public PermissionsHeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!Request.Headers.TryGetValue(SchemeName, out var header))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            var claims = header.ToString().Split(',').Select(p => new Claim(AbpPermissionPolicyProvider.PermissionClaimType, p.Trim()));
            var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
        }
    }
}
