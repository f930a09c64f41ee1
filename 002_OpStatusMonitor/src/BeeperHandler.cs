using System.Data.OleDb;
using ESECCrmi;
using LandetroLogging;
using OpCommon;
using System.Net.NetworkInformation;

namespace OpStatusMonitor
{
    //Put data that should be in database in seperate structure, to free up class from slow access to DB.
    internal struct PartialMainData
    {
        internal uint AdvSettingsCRC;
        internal uint LicensingCRC;
        internal uint LoggingCRC;
    }
    internal struct BeepResult
    {
        internal bool Failure;
        internal bool NoChange;
        internal bool ComputerGuidExists;
        internal bool ComputerNameChange;
        internal bool HasValidPolicy;
        internal bool SamePolicy;
        internal bool SettingsCrcOk;
        internal bool PendingDeploymentAlreadySet;
        internal bool LicensingChange;
        internal ESECCrmi.NotifyMsgs.ErrorMessage FailureMessage;
    }
}
