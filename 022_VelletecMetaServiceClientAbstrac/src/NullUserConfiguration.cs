namespace Velletec.MetaService.Client.Abstractions
{
    using System.Threading.Tasks;

    /// <summary>
    /// An implementation of <see cref="IUserConfiguration"/> interface, doing literally nothing.
    /// </summary>
    public class NullUserConfiguration : IUserConfiguration
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The <see cref="IUserConfiguration"/> instance that does nothing.</value>
        public static IUserConfiguration Instance { get; } = new NullUserConfiguration();

        /// <summary>
        /// Initializes a new instance of the <see cref="NullUserConfiguration"/> class.
        /// </summary>
        private NullUserConfiguration()
        {
        }

        /// <summary>
        /// Gets the specified type of value stored in the configuration.
        /// </summary>
        /// <typeparam name="T">Specifies the type of the value to get.</typeparam>
        /// <param name="key">Specifies the key that indicates the desired configuration stored in the configuration.</param>
        /// <param name="serializer">Specifies the <see cref="IStringSerializer{T}"/> instance to serialize and deserialize this instance.</param>
        /// <returns>The <see cref="Task{TResult}"/> instance that will receive the <c>default(<typeparamref name="T"/>)</c>.</returns>
        public Task<T> GetAsync<T>(string key, IStringSerializer<T> serializer = null) => Task.FromResult(default(T));

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <typeparam name="T">Specifies the value type.</typeparam>
        /// <param name="key">Specifies the key to which to save the value.</param>
        /// <param name="value">Specifies the value to save.</param>
        /// <param name="serializer">Specifies the <see cref="IStringSerializer{T}"/> instance to serialize and deserialize this instance.</param>
        /// <returns>The <see cref="Task"/> instance.</returns>
        public Task SetAsync<T>(string key, T value, IStringSerializer<T> serializer = null) => Task.CompletedTask;
    }
}
