/*
 * Declares bit values used to filter which settings are imported, and a cursor-style interface
 * over a services settings file. Each filter value is its own bit, so filters combine with bitwise
 * OR and are tested with AND. The interface pairs bool-returning Move methods with Get and Set
 * methods that take no service or property name, so those reads and writes depend on a position
 * chosen by an earlier Move call.
 */
namespace ESECCrmi
{
    /// <summary>
    /// Filters when importing settings
    /// </summary>
    public enum SettingFilters
    {
        /// <summary>
        /// Each value is a distinct power of two, so several filters fit in one int without
        /// overlapping.
        /// </summary>
        PolicyComputers = 0x00000001,
        PolicySecuritySettings = 0x00000002,
        PolicyFileControl = 0x00000004,
        PolicyLoggingAlerting = 0x00000008,
        AlertingOptions = 0x00000010,
        LoggingOptions = 0x00000020,
        DatabaseOptions = 0x00000040,
        CustomMessages = 0x00000080,
        AdvancedOptions = 0x00000100,
        SqlFilters = 0x00000200,
        /// <summary>
        /// 0x0000400 has one digit fewer than its neighbours but still equals 0x400, the bit after
        /// SqlFilters.
        /// </summary>
        Devices = 0x0000400,
        NoFilter = 0x00000800,

        // Special flags
        NoData = 0x00001000,
        /// <summary>
        /// Licensing below is 16384, which is 0x4000, the next bit after Error.
        /// </summary>
        Error = 0x00002000,

        // Mapped flags
        Licensing = 16384,

    }

    /// <summary>
    /// Interface to service setting file
    /// </summary>
    public interface IGfiCommsServices
    {
        bool MoveFirstService();
        bool MoveNextService();
        bool MoveToServiceByName(string serviceName);
        void SetServiceAttribute(string attribute, string val);
        string GetServiceAttribute(string attribute);

        bool MoveFirstProperty(string serviceName);
        /// <summary>
        /// MoveNextProperty takes no service name, so it can only continue from a service chosen by
        /// an earlier MoveFirstProperty or MoveToProperty call.
        /// </summary>
        bool MoveNextProperty();
        bool MoveToPropertyByName(string serviceName, string propertyName);
        bool MoveToPropertyById(string serviceName, string propertyId);
        void SetPropertyAttribute(string attribute, string val);
        string GetPropertyAttribute(string attribute);

        void SetPropProperty(string property, string val);
        string GetPropProperty(string property);
    }
}
