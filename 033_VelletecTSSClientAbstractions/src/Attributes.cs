/*
 * Enumerations passed to and returned from the security service and object interfaces. Each
 * [Flags] enum gives every member its own bit, so callers combine members with |; for example
 * OpenAttribute.Read | OpenAttribute.Write is 0x3. The other enums are plain choices. Where a
 * value is not written out, it is the previous member's value plus one.
 */
using System;

namespace Velletec.TSS.Client.Abstractions
{
    [Flags]
    public enum DeleteAttribute
    {
        /// <summary>
        /// All has its own bit, 0x1, and is not the OR of the remaining members.
        /// </summary>
        All = 0x00000001,
        Object = 0x00000002,
        Containment = 0x00000004,
        Authority = 0x00000008,
        ObjectData = 0x00000010
    }

    [Flags]
    public enum EnumAttribute
    {
        Owner = 0x00000001,
        Descendent = 0x00000002,
        Deep = 0x00000004,
        SysObject = 0x00000008,
        ShowSys = 0x00000010,
        HideObject = 0x00000020
    }

    [Flags]
    public enum OpenAttribute
    {
        Read = 0x00000001,
        Write = 0x00000002,
        Authority = 0x00000004,
        Cache = 0x00000008,
        Clear = 0x00000010,
        Exclusive = 0x00000020
    }

    /// <summary>
    /// Private through Global use the same bits as in WriteAttribute, 0x1 to 0x10; Cache, Disk, Cd
    /// and Organization take the bits above them.
    /// </summary>
    [Flags]
    public enum ReadAttribute
    {
        Private = 0x00000001,
        Workstation = 0x00000002,
        Role = 0x00000004,
        Public = 0x00000008,
        Global = 0x00000010,
        Cache = 0x00000020,
        Disk = 0x00000040,
        Cd = 0x00000080,
        Organization = 0x00000100
    }

    public enum SecurityObjectAttribute
    {
        Any = -1,
        Normal = 0,
        System = 1,
        Macro = 2,
    }

    /// <summary>
    /// SecurityObjectStatus.All and SecurityObjectType.All are both 0, the default of their types,
    /// so an unassigned value of either type reads as All.
    /// </summary>
    public enum SecurityObjectStatus
    {
        All,
        Active,
        Inactive
    }

    /// <summary>
    /// Values run from All = 0 to FlowComponent = 19 with no explicit numbers, so inserting or
    /// moving a member shifts every later value.
    /// </summary>
    public enum SecurityObjectType
    {
        All,
        Configuration,
        User,
        Role,
        Service,
        Group,
        Workstation,
        Component,
        Module,
        External,
        Sql,
        Url,
        Server,
        Unknown,
        SystemComponent,
        ExternalRole,
        ServiceOperation,
        Organization,
        LinkedUser,
        FlowComponent
    }

    /// <summary>
    /// Unnumbered members count up from the one before: Ok is 1 and ServiceFailedNoPrincipal is 68,
    /// so TableNotOpened = 0x45 (69) continues that count. CreateTokenFailed is 76, then
    /// CreateTokenIdMissing = 0x4E (78) skips 77, and the members after it run from 79 to SqlError
    /// at 90.
    /// </summary>
    public enum StatusCode
    {
        Undefined = -1,
        Default = 0,
        Ok,
        ObjectNotExist,
        AddContainmentFailure,
        NoAuthority,
        RemoveContainmentFailure,
        InvalidType,
        CharInvalidObjectId,
        ObjectDisabled,
        ObjectInvalidTime,
        ObjectDeleteFailure,
        ObjectCreateFailure,
        ObjectCloseFailure,
        LogDeleteFailure,
        NoAuthorityCreate,
        NoAuthorityReadLog,
        NoAuthorityDeleteLog,
        AddAuthorityFailure,
        RemoveAuthorityFailure,
        LogonNoOldPsw,
        LogonBadAttempts,
        LogonNoValidPeriod,
        LogonInvalidPassword,
        LogonOkInfo,
        LogonPasswordMustChange,
        NewPasswordMinLengthNotValid,
        NewPasswordMaxLengthNotValid,
        NewPasswordMinAlphaNotValid,
        NewPasswordMinNumNotValid,
        NewPasswordMinDiffCharNotValid,
        NewPasswordSequenceNotValid,
        NewPasswordForbiddenNotValid,
        NewPasswordHistoryNotValid,
        ActivateRoleFailure,
        NotValidWorkstation,
        NotValidUser,
        NotValidRole,
        OpenRead,
        OpenWrite,
        OpenAuthority,
        System,
        AddContainmentCycle,
        ServerLockFailure,
        ServerCompressFailure,
        NotValidLicenseKey,
        MaxConnections,
        ObjectLocked,
        FailedOpenExclusive,
        ConnectFailureServerExclusive,
        HandledException,
        InvalidDomain,
        RequireAuthentication,
        NoAuthenticationRequired,
        WriteError,
        TooManyObjects,
        NoSingleSignOn,
        SspDisabled,
        SspiError,
        AuthenticatorError,
        ObjectNotExternal,
        ExternalRoleInvalidOp,
        NotMemberOfExternalRole,
        NotValidPrincipal,
        NotOpenExclusive,
        DatabaseBackupFailed,
        ConnectFailedLockedServer,
        ConnectFailedAlreadyConnected,
        ConnectFailedInvalidSid,
        ServiceFailedNoPrincipal,
        TableNotOpened = 0x45,
        NotEnoughFreeDisk,
        SignInvalidPassword,
        IdpNotInstalled,
        SithsNotInstalled,
        SsoNotInstalled,
        TokenNotInstalled,
        CreateTokenFailed,
        CreateTokenIdMissing = 0x4E,
        CreateTokenReadUserFailed,
        CreateTssIdNotFound,
        CreateTokenValidateUserFailed,
        LogonDomainMismatch,
        LogonInvalidMethod,
        LookupUserIdFailed,
        NewPasswordSuccess,
        DomainUpgradeFailure,
        UnknownError,
        NoNetworkUserFound,
        NoTssUserMappedToNetworkUser,
        SqlError,
        /// <summary>
        /// DoNotDisplay is int.MaxValue, apart from the counted range.
        /// </summary>
        DoNotDisplay = 0x7FFFFFFF
    }

    [Flags]
    public enum WriteAttribute
    {
        Private = 0x00000001,
        Workstation = 0x00000002,
        Role = 0x00000004,
        Public = 0x00000008,
        Global = 0x00000010
    }
}
