using Cosmos.Authorization.AspNetCore.MessageHandlers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Cosmos.DependencyInjection;

/// <summary>
/// 访问令牌 <see cref="IHttpClientBuilder"/> 扩展方法
/// </summary>
public static class AccessTokenHttpClientBuilderExtensions
{
    /// <summary>
    /// 为客户端添加作访问令牌处理程序
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IHttpClientBuilder AddAccessTokenHandler(this IHttpClientBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // Registers the store the handler reads first.
        builder.Services.AddAccessTokenAccessor();
        // The handler reads the current request through the context accessor.
        builder.Services.AddHttpContextAccessor();
        // Each pipeline gets a new instance; the accessor still reaches the current request.
        return builder.AddHttpMessageHandler(services => new AccessTokenHandler(services.GetRequiredService<IHttpContextAccessor>()));
    }
}
