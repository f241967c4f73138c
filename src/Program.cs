/*
 * Boots the web app. Controllers are routed by {controller}/{action}, and a fallback policy
 * requires an authenticated user, from the RemoteUser header scheme, for any endpoint without its
 * own authorization rules. Settings are handed to GetSetting and both provider factories are
 * registered before the database is prepared.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using DBUtility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddAuthentication(Stubs.RemoteUserAuthentication.Scheme)
    .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, Stubs.RemoteUserAuthentication>(Stubs.RemoteUserAuthentication.Scheme, null);
builder.Services.AddAuthorization(o => o.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

WebApplication app = builder.Build();
GetSetting.Configuration = app.Configuration;
GetSetting.ContentRoot = app.Environment.ContentRootPath;
DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
DbProviderFactories.RegisterFactory("SqlServerStandIn", Stubs.SqlServerStandIn.Instance);
// Runs before app.Run, so a missing database file is built before the first request.
Stubs.SqlServerStandIn.CreateIfMissing(SQL.strConn, System.IO.Path.Combine(AppContext.BaseDirectory, "App_Data"));

app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("default", "{controller}/{action}");
app.Run();

public partial class Program
{
}
