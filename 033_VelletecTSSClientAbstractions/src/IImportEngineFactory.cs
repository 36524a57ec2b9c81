namespace Velletec.TSS.Client.Abstractions;

/// <summary>
/// Factory for creating different types of import engines.
/// </summary>
public interface IImportEngineFactory
{
    /// <summary>
    /// Create an import engine of the specified type.
    /// </summary>
    /// <param name="type">The type of import engine to create</param>
    /// <param name="writeReturnItem">Optional callback for handling return data</param>
    /// <returns>An import engine instance</returns>
    IImportEngine CreateImportEngine(ImportEngineType type, WriteReturnItem? writeReturnItem = null);
}

/// <summary>
/// Types of import engines available.
/// </summary>
public enum ImportEngineType
{
    /// <summary>
    /// Standard import engine.
    /// </summary>
    Standard,
    
    /// <summary>
    /// Direct database import engine.
    /// </summary>
    DbDirect
}
