using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using GfiLogging;

namespace ESECCrmi
{
    /// <summary>
    /// Paths are set once, in the static constructor. Every file path is DataDir followed by a
    /// fixed file name.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The folder that contains CRMI
        /// </summary>
        static private String m_programFolder = "";

        /// <summary>
        /// Folder that contains Product data
        /// </summary>
        static private String m_dataFolder = "";

        /// <summary>
        /// Policy  folder (relative to DataFolder)
        /// </summary>
        static private String m_policyFolder = "";


        /// <summary>
        /// Path to deployment_history.xml.
        /// </summary>
        static private String m_deploymentXml = "";
        /// <summary>
        /// Path to toolcfg_devices.xml
        /// </summary>
        static private String m_devicesXml = "";
        /// <summary>
        /// Path to toolcfg_licensing.xml
        /// </summary>
        static private String m_licensingXml = "";
        /// <summary>
        /// Path to toolcfg_pendingalerts.xml
        /// </summary>
        static private String m_alertsXml = "";
        /// <summary>
        /// Path to toolcfg_policies.xml
        /// </summary>
         static private String m_policiesXml = "";
        /// <summary>
        /// Path to toolcfg_settings.xml
        /// </summary>
        static private String m_settingsXml = "";
        /// <summary>
        /// Path to toolcfg_updates.xml
        /// </summary>
        static private String m_updatesXml = "";
        /// <summary>
        /// Path to Branding.xml
        /// </summary>
         static private String m_brandingXml = "";
        /// <summary>
        /// Path to ModuleStrings.xml
        /// </summary>
        static private String m_moduleStringsXml = "";
        /// <summary>
        /// Path to toolcfg_dbConfig.xml
        /// </summary>
        static private String m_databaseSettingsXml = "";
        /// <summary>
        /// Path to shadowed_files.xml
        /// </summary>
        static private String m_shadowingXml = "";

        /// <summary>
        /// Path to toolcfg_beeping.xml
        /// </summary>
        static private string m_beepingXml = "";

        /// <summary>
        /// Path to toolcfg_gficomms.xml
        /// </summary>
        static private string m_gfiCommsXml = "";

        /// <summary>
        /// Path to toolcfg_alertingoptions.xml
        /// </summary>
        static private string m_alertingXml = "";

        /// <summary>
        /// Path to toolcfg_users.xml
        /// </summary>
        static private string m_usersXml = "";

         /// <summary>
        /// Path to toolcfg_groups.xml
        /// </summary>
        static private string m_groupsXml = "";


        /// <summary>
        /// Path to toolcfg_loggingSettings.xml
        /// </summary>
        static private string m_loggingSettingsXml = "";


        /// <summary>
        /// Path to toolcfg_customMessages.xml
        /// </summary>
        static private string m_customMessagesXml = "";


        /// <summary>
        /// Path to toolcfg_advancedSettings.xml
        /// </summary>
        static private string m_advancedSettingsXml = "";


        /// <summary>
        /// Path to toolcfg_generalSettings.xml
        /// </summary>
        static private string m_generalSettingsXml = "";

        /// <summary>
        /// Path to toolcfg_computers.xml
        /// </summary>
        static private string m_computersXml = "";

         /// <summary>
        /// Path to toolcfg_miscellaneous.xml
        /// </summary>
        static private string m_miscellaneousXml = "";

        /// <summary>
        /// Path to toolcfg_statusMonitorPanels.xml
        /// </summary>
        static private string m_statusmonitorXml = "";

        /// <summary>
        /// Path to toolcfg_notifyMsgs.xml
        /// </summary>
        static private string m_notifyXml = "";

        /// <summary>
        /// Path to toolcfg_accessCodes.xml
        /// </summary>
        static private string m_accessCodesXml = "";


        /// <summary>
        /// Path to the registry
        /// </summary>
        static private string m_regPath = "";

        /// <summary>
        /// Path to toolcfg_querybuilder.xml
        /// </summary>
        static private string m_queryBuilder = "";

        /// <summary>
        /// Path to toolcfg_filters.xml
        /// </summary>
        static private string m_queryFilters = "";

        /// <summary>
        /// Path to toolcfg_helptopics.xml
        /// </summary>
        static private string m_helpTopics = "";

        /// <summary>
        /// Path to toolcfg_detectedComputers.xml
        /// </summary>
        static private string m_detectedComputers = "";

        /// <summary>
        /// Path to Msgstorage.dat (file used to hold messages that the Agent could not write to the database)
        /// </summary>
        static private string m_agentLogsNotWritten = "";

        /// <summary>
        /// General mutex.
        /// </summary>
        static private MutexClass m_mutex;

        /// <summary>
        /// Path to deployment_history.xml.
        /// </summary>
        static public String DeploymentXml
        {
            get { return m_deploymentXml; }
        }

        /// <summary>
        /// Path to toolcfg_devices.xml
        /// </summary>
        static public String DevicesXml
        {
            get { return m_devicesXml; }
        }

        /// <summary>
        /// Path to toolcfg_licensing.xml
        /// </summary>
        static public String LicensingXml
        {
            get { return m_licensingXml; }
        }

        /// <summary>
        /// Path to toolcfg_pendingalerts.xml
        /// </summary>
        static public String AlertsXml
        {
            get { return m_alertsXml; }
        }

        /// <summary>
        /// Path to toolcfg_policies.xml
        /// </summary>
        static public String PoliciesXml
        {
            get { return m_policiesXml; }
        }

        /// <summary>
        /// Path to toolcfg_updates.xml
        /// </summary>
        static public String UpdatesXml
        {
            get { return m_updatesXml; }
        }

        /// <summary>
        /// Path to Branding.xml
        /// </summary>
        static public String BrandingXml
        {
            get { return m_brandingXml; }
        }

        /// <summary>
        /// Path to ModuleStrings.xml
        /// </summary>
        static public String ModuleStringsXml
        {
            get { return m_moduleStringsXml; }
        }

        /// <summary>
        /// The path to where we are installed/running.
        /// </summary>
        static public String ProgramFolder
        {
            get { return m_programFolder; }
        }

        /// <summary>
        /// The path where we keep our data
        /// </summary>
        static public String DataFolder
        {
            get { return m_dataFolder; }
        }

        /// <summary>
        /// The policy folder
        /// </summary>
        static public String PoliciesFolder
        {
            // DataDir plus "Policies\", e.g. "C:\Data\" gives "C:\Data\Policies\".
            get { return m_dataFolder + m_policyFolder; }
        }

        /// <summary>
        /// Path to toolcfg_dbConfig.xml
        /// </summary>
        static public String DbSettingsXml
        {
            get { return m_databaseSettingsXml; }
        }
        
        /// <summary>
        /// Path to shadowed_files.xml
        /// </summary>
        static public String ShadowingXml
        {
            get { return m_shadowingXml; }
        }

        /// <summary>
        /// Path to toolcfg_beeping.xml
        /// </summary>
        static public string BeepingXml
        {
            get { return m_beepingXml; }
        }

        /// <summary>
        /// Path to toolcfg_gficomms.xml
        /// </summary>
        static public string GfiCommsXml
        {
            get { return m_gfiCommsXml; }
        }

        /// <summary>
        /// Path to toolcfg_alertingoptions.xml
        /// </summary>
        static public string AlertingXml
        {
            get { return m_alertingXml; }
        }

        /// <summary>
        /// Path to toolcfg_users.xml
        /// </summary>
        static public string UsersXml
        {
            get { return m_usersXml; }
        }


        /// <summary>
        /// Path to toolcfg_groups.xml
        /// </summary>
        static public string GroupsXml
        {
            get { return m_groupsXml; }
        }

        /// <summary>
        /// Path to toolcfg_loggingSettings.xml
        /// </summary>
        static public string LoggingSettingsXml
        {
            get { return m_loggingSettingsXml; }
        }

        /// <summary>
        /// Path to toolcfg_customMessages.xml
        /// </summary>
        static public string CustomMessagesXml
        {
            get { return m_customMessagesXml; }
        }

        /// <summary>
        /// Path to toolcfg_advancedSettings.xml
        /// </summary>
        static public string AdvancedSettingsXml
        {
            get { return m_advancedSettingsXml; }
        }

        /// <summary>
        /// Path to toolcfg_generalSettings.xml
        /// </summary>
        static public string GeneralSettingsXml
        {
            get { return m_generalSettingsXml; }
        }

        /// <summary>
        /// Path to toolcfg_computers.xml
        /// </summary>
        static public string ComputersXml
        {
            get { return m_computersXml; }
        }

        /// <summary>
        /// Path to toolcfg_miscellaneous.xml
        /// </summary>
        static public string MiscellaneousXml
        {
            get { return m_miscellaneousXml; }
        }


        /// <summary>
        /// Path to toolcfg_statusMonitorPanels.xml
        /// </summary>
        static public string StatusMonitorXml
        {
            get { return m_statusmonitorXml; }
        }

        /// <summary>
        /// Path to toolcfg_notifyMsgs.xml
        /// </summary>
        static public string NotifyXml
        {
            get { return m_notifyXml; }
        }

        /// <summary>
        /// Path to toolcfg_accessCodes.xml
        /// </summary>
        static public string AccessCodesXml
        {
            get { return m_accessCodesXml; }
        }

        /// <summary>
        /// Path to the registry
        /// </summary>
        static public string RegistryPath
        {
            get { return m_regPath; }
        }

        /// <summary>
        /// Path to Query Builder xml
        /// </summary>
        static public string QueryBuilderXml
        {
            get { return m_queryBuilder; }
        }

        /// <summary>
        /// Path to the Query filters xml
        /// </summary>
        static public string QueryFiltersXml
        {
            get { return m_queryFilters; }
        }

        /// <summary>
        /// Path to toolcfg_helptopics.xml
        /// </summary>
        static public string HelpTopicsXml
        {
            get { return m_helpTopics; }
        }

        /// <summary>
        /// Path to detected computers xml
        /// </summary>
        static public string DetectedComputersXml
        {
            get { return m_detectedComputers; }
        }

        /// <summary>
        /// Path to Msgstorage.dat (file used to hold messages that the Agent could not write to the database)
        /// </summary>
        static public string MsgStorageXml
        {
            get { return m_agentLogsNotWritten; }
        }
 
        /// <summary>
        /// Reads the CRMI settings and 
        /// sets our folder paths.
        /// </summary>
        static Config()
        {
            try
            {   
                GFILog.LogEntry(GFILogType.Information, "Initializing CRMI... ");

                // Named lock "ESEC_CRMI_Main", reachable through the Mutex property.
                m_mutex = new MutexClass("ESEC_CRMI_Main");

                CRMIIni Cini = new CRMIIni();

                // Only Path gets a backslash added. DataDir is used as read, so it must already
                // end with a separator: "C:\Data\" + "toolcfg_devices.xml" gives
                // "C:\Data\toolcfg_devices.xml".
                m_programFolder = Cini.GetProperty("Path") + "\\";
                m_dataFolder = Cini.GetProperty("DataDir");

                // Relative to DataDir. PoliciesFolder joins the two.
                m_policyFolder = "Policies\\";

                m_deploymentXml = m_dataFolder + "deployment_history.xml";
                m_devicesXml = m_dataFolder + "toolcfg_devices.xml";
                m_licensingXml = m_dataFolder + "toolcfg_licensing.xml";
                m_alertsXml = m_dataFolder + "toolcfg_pendingalerts.xml";
                m_policiesXml = m_dataFolder + "toolcfg_policies.xml";
                m_settingsXml = m_dataFolder + "toolcfg_settings.xml";
                m_updatesXml = m_dataFolder + "toolcfg_updates.xml";
                m_brandingXml = m_dataFolder + "General\\branding.xml";
                m_moduleStringsXml = m_dataFolder + "General\\modulestrings.xml";
                m_databaseSettingsXml = m_dataFolder + "toolcfg_dbConfig.xml";
                m_shadowingXml = m_dataFolder + "Agent\\shadowed_files.xml";
                m_beepingXml = m_dataFolder + "toolcfg_beeping.xml";
                m_gfiCommsXml = m_dataFolder + "toolcfg_gficomms.xml";
                m_alertingXml = m_dataFolder + "toolcfg_alertingoptions.xml";
                m_usersXml = m_dataFolder + "toolcfg_users.xml";
                m_groupsXml = m_dataFolder + "toolcfg_groups.xml";
                m_loggingSettingsXml = m_dataFolder + "toolcfg_loggingSettings.xml";
                m_customMessagesXml = m_dataFolder + "toolcfg_customMessages.xml";
                m_advancedSettingsXml = m_dataFolder + "toolcfg_advancedSettings.xml";
                m_generalSettingsXml = m_dataFolder + "toolcfg_generalSettings.xml";
                m_computersXml = m_dataFolder + "toolcfg_computers.xml";
                m_miscellaneousXml = m_dataFolder + "toolcfg_miscellaneous.xml";
                m_statusmonitorXml = m_dataFolder + "toolcfg_statusMonitorPanels.xml";
                m_notifyXml = m_dataFolder + "toolcfg_notifyMsgs.xml";
                m_accessCodesXml = m_dataFolder + "toolcfg_accessCodes.xml";
                // UpdateRegistryValues appends "Config" with no separator, so this value must end
                // with a backslash.
                m_regPath = Cini.GetProperty("RegistryPath");

                m_queryFilters = m_dataFolder + "toolcfg_filters.xml";
                m_queryBuilder = m_dataFolder + "toolcfg_querybuilder.xml";
                m_helpTopics = m_dataFolder + "toolcfg_helptopics.xml";
                m_detectedComputers = m_dataFolder + "toolcfg_detectedComputers.xml";
                m_agentLogsNotWritten = m_dataFolder + "msgstorage.dat";

                // TrimEnd removes every trailing backslash, e.g. "C:\Logs\\" becomes "C:\Logs".
                UpdateRegistryValues(m_regPath, Cini.GetProperty("LogDir").TrimEnd(@"\".ToCharArray()), Cini.GetProperty("Debug"));

            }
            catch (Exception e)
            {
                // Exceptions are swallowed, so type initialisation never fails. Paths not yet
                // assigned stay "".
                GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + e.Message);
            }
        }

        /// <summary>
        /// Opens the key under HKLM for writing. If the key is missing, OpenSubKey returns null and
        /// the resulting exception is logged. Failure to write the values does not stop
        /// initialisation.
        /// </summary>
        private static void UpdateRegistryValues(string regPath, string logDir, string debugValue)
        {
            try
            {
                GFILog.LogInfo("Updating registry key");

                RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath + @"Config", true);
                key.SetValue("Debug", debugValue);
                key.SetValue("LogDir", logDir);
                key.Close();

                GFILog.LogInfo("Update finished");
            }
            catch (Exception e)
            {
                GFILog.LogError("Unexpected exception: {0}", e.Message);
            }

        }

        /// <summary>
        /// The setter lets callers replace the shared lock object for every later user of this
        /// property.
        /// </summary>
        static internal MutexClass Mutex
        {
            get { return m_mutex;}
            set { m_mutex = value;}
        }
    }
}
