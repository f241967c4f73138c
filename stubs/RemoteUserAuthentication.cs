using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// Stand-in for the Windows domain sign-in, which cannot be had here: the login name comes from the
// request header X-Remote-User; a request without it is refused. The base controller refuses a login
// name that USERMNG does not hold.
namespace Stubs
{
    public class RemoteUserAuthentication : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string Scheme = "RemoteUser";

        public RemoteUserAuthentication(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string name = Request.Headers["X-Remote-User"].ToString().Trim();
            if (name == "")
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            ClaimsIdentity identity = new ClaimsIdentity(new Claim[] { new Claim(ClaimTypes.Name, name) }, Scheme);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
        }
    }
}
