namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Indicates that the property is the key of the model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ItemIdentityAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemIdentityAttribute"/> class.
        /// </summary>
        public ItemIdentityAttribute()
        {
        }
    }
}
