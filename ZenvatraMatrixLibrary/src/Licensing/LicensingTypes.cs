/*
 * Declares the internal enums, delegates and interfaces that the licensing code shares: states,
 * categories, error and result codes, flag sets, and contracts for a license manager, its storage,
 * connection, settings and records. Nothing here has behavior, so the values mean something only
 * through code that compares them or combines flags. ILicenseManager is the central contract and
 * inherits ILicenseKeyed and ILicenseStorage, so one implementer supplies the key, the storage
 * location, and the activation, validation and seat operations. Many enums set explicit numbers,
 * and an unnumbered member takes the value before it plus one, so inserting a member shifts every
 * implicit value after it.
 */
using System;
using System.ComponentModel;

namespace Zenvatra.MatrixLibrary.Licensing
{
    /// <summary>
    /// Key and SetKey are a read/write pair written as methods rather than a property, so an
    /// implementer must supply both.
    /// </summary>
    internal interface ILicenseKeyed
    {
        [System.Runtime.CompilerServices.SpecialName]
        string Key();
        [System.Runtime.CompilerServices.SpecialName]
        void SetKey(string value);
    }

    internal enum LicenseLevel
    {
        Basic,
        Advanced
    }

    internal enum LicenseState
    {
        Inactive,
        Active
    }

    internal enum LicenseScope
    {
        Machine,
        User,
        Process
    }

    /// <summary>
    /// Each member is a distinct bit, so Basic | Advanced gives 3 and None (0) means no feature is
    /// set.
    /// </summary>
    [Flags]
    internal enum LicenseFeatures
    {
        None = 0,
        Basic = 1,
        Advanced = 2
    }

    internal enum ActivationMode
    {
        Online,
        Offline
    }

    internal interface ILicenseTypeResolver
    {
        string[] ResolveTypes(LicenseCategory type);
    }

    /// <summary>
    /// Members count up from None = 0 to Server = 9, and the custom members continue from 100 to
    /// 103.
    /// </summary>
    internal enum LicenseCategory
    {
        None,
        Trial,
        Personal,
        Standard,
        Professional,
        Enterprise,
        Academic,
        Developer,
        Site,
        Server,
        CustomFirst = 100,
        CustomSecond,
        CustomThird,
        CustomFourth,
        /// <summary>
        /// AllMask is 2^28 − 1, so it covers bits 0 to 27, while Reserved (2^30) lies outside it.
        /// </summary>
        AllMask = 268435455,
        Reserved = 1073741824
    }

    /// <summary>
    /// Because it inherits ILicenseKeyed and ILicenseStorage, an implementer must also provide Key,
    /// SetKey and Location.
    /// </summary>
    internal interface ILicenseManager : ILicenseKeyed, ILicenseStorage
    {
        [System.Runtime.CompilerServices.SpecialName]
        bool IsTrialAllowed();
        [System.Runtime.CompilerServices.SpecialName]
        LicenseMode Mode();
        [System.Runtime.CompilerServices.SpecialName]
        bool IsRegistered();
        [System.Runtime.CompilerServices.SpecialName]
        void SetOfflineMode(bool value);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsActivated();
        [System.Runtime.CompilerServices.SpecialName]
        void SetAutoRenew(bool value);
        [System.Runtime.CompilerServices.SpecialName]
        string ProductName();
        [System.Runtime.CompilerServices.SpecialName]
        void SetProductName(string value);
        [System.Runtime.CompilerServices.SpecialName]
        LicenseErrorCode Policy();
        [System.Runtime.CompilerServices.SpecialName]
        void SetPolicy(LicenseErrorCode value);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsExpired();
        [System.Runtime.CompilerServices.SpecialName]
        void SetLogging(bool value);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsLoggingEnabled();
        [System.Runtime.CompilerServices.SpecialName]
        void SetStrictMode(bool value);
        [System.Runtime.CompilerServices.SpecialName]
        int MaxSeats();
        [System.Runtime.CompilerServices.SpecialName]
        void SetMaxSeats(int value);
        [System.Runtime.CompilerServices.SpecialName]
        int UsedSeats();
        [System.Runtime.CompilerServices.SpecialName]
        void SetUsedSeats(int value);
        [System.Runtime.CompilerServices.SpecialName]
        int GracePeriodDays();
        [System.Runtime.CompilerServices.SpecialName]
        int Revision();
        bool TryActivate(LicenseContext context, string serialNumber, int index);
        bool TryDeactivate(LicenseContext context, string code);
        KeyFormat CreateSession(LicenseContext context, bool reportError);
        LicenseSession BeginValidation(LicenseContext context, bool reportError, EventHandler completedHandler);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ApplyValues(LicenseValues values, int extensionAmount);
        string GetStatusText(LicenseContext context);
        /// <summary>
        /// Returns three seat figures at once through out parameters, so the caller reads min, max
        /// and current after the call.
        /// </summary>
        void GetSeatInfo(LicenseContext context, out int min, out int max, out int current);
        int GetVersion();
    }

    /// <summary>
    /// Unnumbered members continue from the one before, so Expired is 4 and NetworkError through
    /// Unknown are 65 to 68.
    /// </summary>
    internal enum LicenseValidation
    {
        None,
        Valid = 1,
        ValidWithWarning = 3,
        Expired,
        Invalid = 7,
        Tampered = 8,
        ServerError = 64,
        NetworkError,
        Timeout,
        Cancelled,
        Unknown
    }

    internal interface IPageLoader
    {
        LicenseResult LoadPage(LicenseContext context, LicenseLimit limit, string pageId);
    }

    /// <summary>
    /// Members are declared from high to low, but the values rise from Low = 0 to High = 2, so
    /// ordered comparisons treat High as the greatest.
    /// </summary>
    internal enum LicenseTier
    {
        High = 2,
        Medium = 1,
        Low = 0
    }

    internal enum LicenseEvent
    {
        Created,
        Updated,
        Removed,
        Expired
    }

    internal enum LicenseStatus
    {
        Unknown,
        Valid,
        Invalid
    }

    internal delegate KeyFormat LicenseCheckHandler(LicenseContext context, bool reportError, object[] args);
    internal delegate void LicenseEventHandler(object sender, CollectionChangeInfo e);

    internal enum ActivationPhase
    {
        NotStarted,
        InProgress,
        Completed
    }

    /// <summary>
    /// After None and Checksum = 1, each member is a single distinct bit, so members combine with
    /// bitwise OR; for example, Encryption | HardwareLock is 260.
    /// </summary>
    internal enum ProtectionFlags
    {
        None,
        Checksum,
        Signature,
        Encryption = 4,
        Obfuscation = 8,
        AntiDebug = 16,
        AntiTamper = 32,
        Watermark = 64,
        Timestamp = 128,
        HardwareLock = 256
    }

    /// <summary>
    /// Unnumbered members follow the one before, so NotFound is 65 and Unavailable is 81, and
    /// Pending = 16 is declared out of numeric order.
    /// </summary>
    internal enum ServerResponseCode
    {
        Ok,
        Redirect = 48,
        ClientError = 64,
        NotFound,
        ServerError = 80,
        Unavailable,
        Timeout = 82,
        Refused = 96,
        Pending = 16,
        Unknown = 4096
    }

    internal enum LicenseSource
    {
        Embedded,
        File,
        Registry
    }

    internal enum ResponseKind
    {
        None,
        Text,
        Xml,
        Binary = 4,
        Html = 5,
        Redirect = 16
    }

    internal delegate void LicenseChangedHandler(object sender, LicenseErrorArgs e);

    internal enum LicenseErrorCode
    {
        None,
        InvalidKey,
        Expired,
        WrongProduct,
        WrongVersion,
        WrongMachine,
        SeatsExceeded,
        ServerUnavailable,
        Revoked,
        Unknown,
    }

    [Flags]
    internal enum LicenseOptions
    {
        None = 0,
        ShowNotice = 1,
        CheckOnline = 2,
        CheckOffline = 4,
        AllowTrial = 8,
        Silent = 16,
        /// <summary>
        /// CheckAny = 6 equals CheckOnline | CheckOffline, and Default = 14 adds AllowTrial (8);
        /// neither one includes ShowNotice or Silent.
        /// </summary>
        CheckAny = 6,
        Default = 14
    }

    internal delegate void LicenseResultHandler(LicenseResult result);

    internal enum LicenseRenewal
    {
        None,
        Monthly,
        Yearly,
        /// <summary>
        /// Unlimited is 3, the same value it would take implicitly after Yearly.
        /// </summary>
        Unlimited = 3
    }

    internal interface ILicenseStorage
    {
        [System.Runtime.CompilerServices.SpecialName]
        UriCollection Location();
    }

    internal enum ServerMode
    {
        Primary,
        Secondary,
        Disabled
    }

    [Flags]
    internal enum LicenseAccess
    {
        None = 0,
        Read = 1,
        Write = 2,
        Delete = 4
    }

    internal delegate void LicenseNoticeHandler(object sender, LicenseNoticeArgs e);

    internal interface ILicenseConnection
    {
        [System.Runtime.CompilerServices.SpecialName]
        bool IsOnline();
        [System.Runtime.CompilerServices.SpecialName]
        string ServerAddress();
        bool Ping(Uri uri);
        System.IO.Stream OpenStream(Uri uri);
    }

    internal enum TrialMode
    {
        None,
        TimeLimited,
        UsageLimited
    }

    internal enum LicenseAction
    {
        None,
        Activate,
        Deactivate,
        Renew,
        Validate,
        Upgrade,
        Transfer
    }

    internal delegate void LicenseUpdateHandler(object sender, LicenseUpdateArgs e);
    /// <summary>
    /// Success through NotFound run from 0 to 6, while Unknown = 524288 (2^19) sits far above them.
    /// </summary>
    internal enum LicenseResult
    {
        Success,
        Failed = 1,
        Cancelled = 2,
        Retry = 3,
        Expired = 4,
        Invalid = 5,
        NotFound = 6,
        Unknown = 524288
    }

    internal enum LicenseStage
    {
        Initial,
        Loading = 1,
        Validating = 2,
        Finished = 3
    }

    [Flags]
    internal enum LicenseFeatureFlags
    {
        None = 0,
        Feature1 = 1,
        Feature2 = 2,
        Feature3 = 4,
        Feature4 = 8,
        Feature5 = 16,
        Feature6 = 32,
        Feature7 = 64,
        Feature8 = 128
    }

    /// <summary>
    /// The values skip 1, so Never is 0 and the others are the single bits 2, 4 and 8.
    /// </summary>
    internal enum UpdatePolicy
    {
        Never,
        OnStartup = 2,
        Daily = 4,
        Weekly = 8
    }

    /// <summary>
    /// Extended = 4 skips 3, so None, Short, Long and Extended are 0, 1, 2 and 4.
    /// </summary>
    internal enum KeyFormat
    {
        None,
        Short,
        Long,
        Extended = 4
    }

    [Flags]
    internal enum ProtectionOptions
    {
        None = 0,
        VerifySignature = 1,
        VerifyChecksum = 2,
        VerifyMachine = 4,
        VerifyDate = 8,
        VerifyServer = 32,
        /// <summary>
        /// Standard = 14 is VerifyChecksum | VerifyMachine | VerifyDate and leaves out
        /// VerifySignature, VerifyServer and Strict; Default is an alias for it, so both names give
        /// the same value.
        /// </summary>
        Standard = 14,
        Strict = 256,
        Default = Standard
    }

    internal enum LicenseSupport
    {
        None,
        Basic,
        Priority
    }

    [Flags]
    internal enum ActivationFlags
    {
        None = 0,
        Silent = 1,
        Force = 2,
        NoUi = 4,
        Retry = 8,
        Offline = 16,
        /// <summary>
        /// Debug (2^17) and Test (2^16) appear out of numeric order, and this order does not change
        /// their values.
        /// </summary>
        Debug = 131072,
        Test = 65536,
        ReservedFirst = 1048576,
        ReservedSecond = 2097152
    }

    /// <summary>
    /// Unknown = -1 is below Untrusted, so a numeric comparison such as trust &gt;= Low treats
    /// Unknown as less than every named level.
    /// </summary>
    [Serializable]
    internal enum LicenseTrust
    {
        Untrusted = 0,
        Low = 1,
        Medium = 2,
        Full = 3,
        Unknown = -1
    }

    /// <summary>
    /// It extends IComponent and IDisposable, so an implementer can be sited in a component
    /// container and must release its resources in Dispose.
    /// </summary>
    internal interface ILicenseSettings : System.ComponentModel.IComponent, IDisposable
    {
        bool HasField(string field);
        void LoadValues(string prefix, LicenseValues values);
        void SaveValues(string prefix, LicenseValues values);
    }

    internal delegate void LicenseStoreHandler(object sender, LicenseChangeArgs e);
    internal interface ILicenseRecord
    {
        [System.Runtime.CompilerServices.SpecialName]
        string RecordName();
        [System.Runtime.CompilerServices.SpecialName]
        void SetRecordName(string value);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsValid();
        LicenseRecordSet LoadDocument(string pageId, LicenseContext context);
    }
}
