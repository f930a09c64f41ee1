/// <summary>
/// Interface for working with the crm settings
/// </summary>
namespace ESECCrmi
{
    /// <summary>
    /// An interface that communicates with the service configuration 
    /// </summary>
    public interface IGfiCommsConfig
    {
        /// <summary>
        /// The attribute accessors take no option name, so they act on the option positioned by the
        /// last Move call.
        /// </summary>
        bool MoveFirstOption();
        bool MoveNextOption();
        bool MoveToOptionByName(string optionName);
        void SetOptionAttribute(string attribute, string val);
        string GetOptionAttribute(string attribute);
    }
}
