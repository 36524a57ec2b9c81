/*
 * Pair of id and type strings, stored as given without checks.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public class IdAndType
    {
        public IdAndType(string id, string type)
        {
            Id = id;
            Type = type;
        }

        /// <summary>
        /// True when either part is null or empty, e.g. ("u1", "") is Empty.
        /// </summary>
        public bool Empty => string.IsNullOrEmpty(Id) || string.IsNullOrEmpty(Type);

        public string Id { get; }
        public string Type { get; }
    }
}
