/*
 * Holds three boolean flags that report licence and computer-count problems found while parsing.
 */
namespace ESECCrmi
{
    /// <summary>
    /// Parsing errors
    /// </summary>
    public struct ErrorDetails
    {
        public bool LicenseInvalid;
        public bool ExcessiveComputerNumber;
        public bool SkippedComputers;


    }
}
