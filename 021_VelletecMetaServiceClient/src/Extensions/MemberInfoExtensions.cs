/*
 * Resolves the configuration key for a reflected member: a non-empty Key on its
 * ConfigurationKeyAttribute wins, otherwise the member's own name is used.
 */
using System;
using System.Reflection;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class MemberInfoExtensions
{
    public static string GetConfigurationKey(this MemberInfo memberInfo)
    {
        memberInfo.TryGetCustomAttribute<ConfigurationKeyAttribute>(out var attribute);

        if (!string.IsNullOrEmpty(attribute?.Key))
        {
            return attribute.Key;
        }

        return memberInfo.Name;
    }

    public static bool TryGetCustomAttribute<T>(this MemberInfo memberInfo, out T? attribute)
        where T : Attribute
    {
        // Attribute.GetCustomAttribute also searches inherited attributes, and throws
        // AmbiguousMatchException when the attribute is applied more than once.
        attribute = Attribute.GetCustomAttribute(memberInfo, typeof(T)) as T;
        return attribute != null;
    }
}
