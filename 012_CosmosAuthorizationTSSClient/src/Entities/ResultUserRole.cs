/*
 * Wraps a string list result, and Empty builds a new empty instance on each access.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;
    
public class ResultUserRole
{
    public List<string> Result { get; set; } = [];

    public static ResultUserRole Empty => new();
}
