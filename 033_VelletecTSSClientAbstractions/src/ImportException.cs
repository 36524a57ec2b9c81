/*
 * TssException for an import command that cannot be handled. The message is "Invalid {name}
 * command: {command}" and the command text is kept in Command. Status stays the base default: Code
 * Default with an empty Description.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class ImportException : TssException
    {
        public ImportException(string name, string command)
            : base($"Invalid {name} command: {command}")
        {
            Command = command;
        }

        public ImportException(string name, string command, Exception innerException)
            : base($"Invalid {name} command: {command}", innerException)
        {
            Command = command;
        }

        public string Command { get; set; }
    }
}
