namespace Velletec.MetaService.Client.Extensions
{
    using System;

    /// <summary>
    /// The type extensions.
    /// </summary>
    internal static class TypeExtensions
    {
        /// <summary>
        /// <para>
        /// The method returns compatible base class type for <paramref name="baseType"/>.
        /// </para>
        /// <para>
        /// For example, for the following class:
        /// </para>
        /// <para>
        /// <c>public class Document : Collection&lt;Page&gt; {}</c>
        /// </para>
        /// <para>
        /// The called method <c>typeof(Document).GetCompatibleGenericBaseClass(typeof(Collection&lt;&gt;))</c>
        /// will return <c>typeof(Collection&lt;Page&gt;)</c>.
        /// </para>
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="baseType">The base type.</param>
        /// <returns>A type that is compatible with the <paramref name="baseType"/> or <c>null</c>.</returns>
        public static Type GetCompatibleGenericBaseClass(this Type type, Type baseType)
        {
            // Walks the class chain only, never interfaces, and stops before object, so a null
            // type or object itself returns null without error.
            for (var currentType = type; currentType != null && currentType != typeof(object); currentType = currentType.BaseType)
            {
                // The match is on the open generic definition, so baseType must be an open type
                // such as Collection<>; a closed type like Collection<Page> never matches.
                if (currentType.IsGenericType && currentType.GetGenericTypeDefinition() == baseType)
                {
                    // Returns the closed base type nearest the starting type, so for Document :
                    // Collection<Page> the result carries Page as its argument.
                    return currentType;
                }
            }

            return null;
        }

        /// <summary>
        /// <para>
        /// The method checks if the <paramref name="type"/> is compatible with the grneric <paramref name="interfaceType"/>.
        /// </para>
        /// <para>
        /// For example, for the following class:
        /// </para>
        /// <para>
        /// <c>public class Result : IReadOnlyList&lt;string&gt; {}</c>
        /// </para>
        /// <para>
        /// The called method <c>typeof(Result).GetCompatibleGenericInterface(typeof(IReadOnlyList&lt;&gt;))</c>
        /// will return <c>typeof(IReadOnlyList&lt;string&gt;)</c>.
        /// </para>
        /// </summary>
        /// <param name="type">The <see cref="System.Type"/> to check.</param>
        /// <param name="interfaceType">The type of generic interface.</param>
        /// <returns>A type that is compatible with the <paramref name="interfaceType"/> or <c>null</c>.</returns>
        internal static Type GetCompatibleGenericInterface(this Type type, Type interfaceType)
        {
            // A generic type is first reduced to its open definition so that the type itself can
            // match interfaceType before its interfaces are searched.
            var checkingType = type;

            if (checkingType.IsGenericType)
            {
                checkingType = checkingType.GetGenericTypeDefinition();
            }

            if (checkingType == interfaceType)
            {
                // The closed type passed in is returned, not the open definition, so
                // IReadOnlyList<string> given directly yields IReadOnlyList<string>.
                return type;
            }

            // GetInterfaces gives no fixed order, so if several closed forms of the interface are
            // implemented the one returned is not predictable.
            foreach (var iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == interfaceType)
                {
                    return iface;
                }
            }

            return null;
        }
    }
}
