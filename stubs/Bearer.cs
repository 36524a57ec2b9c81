// The bearer JWT of a request, as the stand-ins that need one read it (the signature is the IdP's business,
// not checked here).
using System.Text;
using System.Text.Json;

namespace Stubs;

internal static class Bearer
{
    /// <summary>The payload of the request's bearer JWT; null without one or when it can't be read.</summary>
    public static JsonElement? Payload(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var parts = header["Bearer ".Length..].Trim().Split('.');
        if (parts.Length < 2) return null;
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            return JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64))).RootElement.Clone();
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }

    /// <summary>A bearer JWT whose payload names the audience.</summary>
    public static bool IsFor(HttpRequest request, string audience)
    {
        var payload = Payload(request);
        if (payload is null || !payload.Value.TryGetProperty("aud", out var aud)) return false;
        return aud.ValueKind == JsonValueKind.Array
            ? aud.EnumerateArray().Any(a => a.GetString() == audience)
            : aud.GetString() == audience;
    }
}
