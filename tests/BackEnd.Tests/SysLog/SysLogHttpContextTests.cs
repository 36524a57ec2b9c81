/*
 * Checks that loggers registered by AddSysLogInHttpContext add context taken from the HttpContext
 * found through IHttpContextAccessor. They also add process and host entries whether or not a
 * request is present.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;

namespace BackEnd.Tests.SysLog;

public class SysLogHttpContextTests
{
    private readonly SysLogTestServices _t = new();

    [Fact]
    public void EntriesCarryTheRequestContext()
    {
        var services = SysLogTestServices.Services();
        services.AddSysLogInHttpContext(o => o.UseInUnitTesting().Custom(_t.Collect));
        using var sp = services.BuildServiceProvider();
        var request = new DefaultHttpContext();
        request.Connection.RemoteIpAddress = IPAddress.Parse("10.1.2.3");
        request.Request.Headers.UserAgent = "curl/8.0";
        request.Request.Headers["X-Forwarded-For"] = "192.0.2.1";
        // The context is set through the accessor in the same container the logger comes from, so
        // the logger treats it as the current request.
        sp.GetRequiredService<IHttpContextAccessor>().HttpContext = request;

        sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").LogError("in a request");

        var context = Assert.Single(_t.Written).Context;
        // The remote address, user agent and X-Forwarded-For header map to '#'-prefixed keys, and
        // process, app domain, host and OS keys are present as well.
        Assert.Equal("10.1.2.3", context["#UserHostAddress"]);
        Assert.Equal("curl/8.0", context["#UserHostAgent"]);
        Assert.Equal("192.0.2.1", context["#UserProxyAddresses"]);
        Assert.Equal(Environment.ProcessId.ToString(), context["#PID"]);
        Assert.Contains("#AppDomain", context.Keys);
        Assert.Contains("#Host", context.Keys);
        Assert.Contains("#OSVersion", context.Keys);
    }

    [Fact]
    public void OutsideARequestOnlyTheBaseContextIsAdded()
    {
        var services = SysLogTestServices.Services();
        services.AddSysLogInHttpContext(o => o.UseInUnitTesting().Custom(_t.Collect));
        using var sp = services.BuildServiceProvider();

        // With no HttpContext set, base entries such as #PID still appear, but the request keys
        // are left out.
        sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").LogError("no request");

        var context = Assert.Single(_t.Written).Context;
        Assert.Contains("#PID", context.Keys);
        Assert.DoesNotContain("#UserHostAgent", context.Keys);
    }
}
