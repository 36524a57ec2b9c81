/*
 * Gives the current request's user as the principal, and returns false when there is no accessor,
 * no HTTP context or no user.
 */
using Microsoft.AspNetCore.Http;
using Velletec.Security.Principal.Abstractions;
using System.Security.Claims;

namespace Velletec.Security.Principal.AspNetCore;

public class HttpContextPrincipalProvider : IPrincipalProvider
{
  private readonly IHttpContextAccessor _httpContextAccessor;

  public HttpContextPrincipalProvider(IHttpContextAccessor httpContextAccessor = null)
  {
    _httpContextAccessor = httpContextAccessor;
  }

  public bool TryGet(out ClaimsPrincipal principal)
  {
    // Null-conditional access stops a missing accessor or context from throwing outside a request.
    principal = _httpContextAccessor?.HttpContext?.User;
    return principal != null;
  }
}
