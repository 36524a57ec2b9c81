namespace Cosmos.Authorization.TSS.Client.Entities;

/// <summary>
/// One object data entry of a TSS object, addressed by section and key (see ObjectSections and
/// ObjectKeys), e.g. Section "Object", Key "Name". Any member may be missing from the reply.
/// </summary>
public class ResultObjectData
{
    public string? Section { get; set; }

    public string? Key { get; set; }

    public string? Value { get; set; }
}
