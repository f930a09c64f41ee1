/*
 * Turns each agent beep into updates of that computer's database record and a notification to the
 * consoles. AddBeep runs under one lock. It checks that the computer and its policy are known,
 * then compares the agent's policy checksum and the CRCs of the advanced, logging and licensing
 * settings files with values cached per computer guid in mainData. When they differ, it marks the
 * computer pending an update deployment. The cache entry is filled on the first beep after start
 * or after RemoveComputerFromBeeps, and changes reach the consoles through eventUIMessageSend.
 */
using System.Data.OleDb;
using ESECCrmi;
using GfiLogging;
using OpCommon;
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using ESECCrmi.NotifyMsgs;

namespace OpStatusMonitor
{
    //Put data that should be in database in seperate structure, to free up class from slow access to DB.
    internal struct PartialMainData
    {
        /// <summary>
        /// Values come from FileCrc, so 0 is also what a file that could not be read leaves here.
        /// </summary>
        internal uint AdvSettingsCRC;
        internal uint LicensingCRC;
        internal uint LoggingCRC;
    }
    /// <summary>
    /// Built fresh for each beep; a field left false can also mean its check was never reached, as
    /// when an unknown computer skips the policy checks.
    /// </summary>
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

    /// <summary>
    /// Works each beep out into a BeepResult, one field a check, and acts on it: an unknown
    /// computer goes to the detected computers, a computer whose policy or settings are not the
    /// ones its agent has is set pending an update, and the consoles are told of every change.
    /// </summary>
    public class BeeperHandler
    {
        public delegate void delegateUIMessageSend(string protocolName, object data);
        public event delegateUIMessageSend eventUIMessageSend;

        private const string ModuleName = "OpStatusMonitor";

        // Per computer guid: the CRCs of the settings files when its agent was last brought up to date.
        private Dictionary<string, PartialMainData> mainData = new Dictionary<string, PartialMainData>();
        /// <summary>
        /// Guards mainData and keeps AddBeep, AddInvalidLicenseNotification and
        /// RemoveComputerFromBeeps from running at once, so their database transactions do not
        /// interleave.
        /// </summary>
        private object syncObj = new object();

        /// <summary>
        /// Each path that does not throw closes the Computers transaction it began, with Cancel
        /// when nothing changed and Commit otherwise; exceptions are logged and not rethrown to the
        /// caller.
        /// </summary>
        public void AddBeep(BeeperData beep)
        {
            lock (syncObj)
            {
                try
                {
                    BeepResult result = new BeepResult();

                    Computers computers = new Computers();
                    computers.Begin();
                    // The instance of the list itself, so that every field changed below is saved.
                    Computer computer = computers.GetComputerByGuid(beep.ComputerGUID);

                    // An unknown guid goes to AddDetectedComputer and is reported as a warning;
                    // its beep time is not stored.
                    result.ComputerGuidExists = (computer != null);
                    if (!result.ComputerGuidExists)
                    {
                        computers.Cancel();
                        AddDetectedComputer(beep);
                        result.Failure = true;
                        result.FailureMessage = new ErrorMessage(ModuleName, MessageType.Warning, "idComputerNotManaged", beep.ComputerName);
                    }
                    else
                    {
                        // The beep time is saved in its own Beeping transaction before the policy
                        // check, so it is kept even when the policy turns out to be unknown.
                        StoreBeep(beep);

                        result.HasValidPolicy = PolicyExists(beep.PolicyGUID);
                        if (!result.HasValidPolicy)
                        {
                            computers.Cancel();
                            result.Failure = true;
                            result.FailureMessage = new ErrorMessage(ModuleName, MessageType.Warning, "idInvalidPolicy", beep.ComputerName);
                        }
                        else
                        {
                            // First beep since start or since RemoveComputerFromBeeps: the current
                            // CRCs become the recorded ones, so on this beep the advanced, logging
                            // and licensing comparisons match unless a file changes in between.
                            if (!mainData.ContainsKey(computer.ComputerGuid))
                                mainData[computer.ComputerGuid] = ReadMainData();
                            PartialMainData recorded = mainData[computer.ComputerGuid];

                            // Ordinal comparison, so a change only in letter case also counts as a
                            // rename and is saved.
                            result.ComputerNameChange = (computer.ComputerName != beep.ComputerName);
                            if (result.ComputerNameChange)
                                computer.ComputerName = beep.ComputerName;

                            // Dashes and case are ignored, so "A1-B2" and "a1b2" count as the same
                            // policy.
                            result.SamePolicy = (NormalizeGuid(computer.PolicyGuid) == NormalizeGuid(beep.PolicyGUID));

                            // The agent's checksum is compared with the file of the policy stored
                            // on the record, not the one the beep names; && stops at the first
                            // mismatch, so later files are not read.
                            result.SettingsCrcOk = beep.PolicyCheckSum == FileCrc(PolicyFile(computer.PolicyGuid))
                                && FileCrc(Config.AdvancedSettingsXml) == recorded.AdvSettingsCRC
                                && FileCrc(Config.LoggingSettingsXml) == recorded.LoggingCRC;

                            // A difference in either direction counts as a change and also lifts
                            // an invalid-license flag set by AddInvalidLicenseNotification.
                            result.LicensingChange = (FileCrc(Config.LicensingXml) != recorded.LicensingCRC);
                            bool licenseCleared = false;
                            if (result.LicensingChange && computer.InvalidLicense == "1")
                            {
                                computer.InvalidLicense = "0";
                                licenseCleared = true;
                            }

                            result.PendingDeploymentAlreadySet = computer.PendingDeployment;
                            bool pendingSet = false;
                            // Example: same policy and matching checksum, but an advanced settings
                            // CRC that differs from the recorded one and no pending deployment,
                            // sets an Update deployment; if one is already pending, nothing is
                            // set.
                            if ((!result.SamePolicy || !result.SettingsCrcOk || result.LicensingChange) && !result.PendingDeploymentAlreadySet)
                            {
                                computer.PendingDeployment = true;
                                computer.DeploymentType = (int)ESECCrmi.DeploymentHistory.DeploymentType.Update;
                                pendingSet = true;
                            }

                            // Only fields actually changed decide the save: a mismatch on a
                            // computer already pending counts as no change and the transaction is
                            // cancelled.
                            result.NoChange = !(result.ComputerNameChange || licenseCleared || pendingSet);
                            if (result.NoChange)
                            {
                                computers.Cancel();
                            }
                            else
                            {
                                computers.UpdateComputer(computer);
                                computers.Commit();
                                GFILog.LogInfo("Computer {0} updated: pending deployment={1}.", computer.ComputerName, computer.PendingDeployment);
                                SendToUIs("UpdateComputerEvent", computer);
                            }
                        }
                    }

                    if (result.Failure)
                    {
                        GFILog.LogWarning("Beep of computer {0} ({1}) failed: {2}", beep.ComputerName, beep.ComputerGUID, result.FailureMessage.MessageId);
                        new ESECCrmi.NotifyMsgs.NotifyMsgs().AddNewMessage(result.FailureMessage);
                    }
                }
                catch (Exception e)
                {
                    GFILog.LogError("Error handling beep of computer {0}: {1}", beep.ComputerGUID, e.Message);
                }
            }
        }

        /// <summary>
        /// Flags the license as invalid with the string "1", which AddBeep resets to "0" once the
        /// licensing file's CRC differs from the recorded one; an unknown guid is only logged.
        /// </summary>
        public void AddInvalidLicenseNotification(string computerGuid)
        {
            lock (syncObj)
            {
                Computers computers = new Computers();
                computers.Begin();
                Computer computer = computers.GetComputerByGuid(computerGuid);
                if (computer == null)
                {
                    computers.Cancel();
                    GFILog.LogError("Invalid license of unknown computer {0}.", computerGuid);
                    return;
                }

                computer.InvalidLicense = "1";
                computers.UpdateComputer(computer);
                computers.Commit();

                new ESECCrmi.NotifyMsgs.NotifyMsgs().AddNewMessage(new ErrorMessage(ModuleName, MessageType.Warning, "idInvalidLicense", computer.ComputerName));
                SendToUIs("UpdateComputerEvent", computer);
            }
        }

        /// <summary>
        /// A deployment to the computer finished: its next beep records the settings CRCs anew.
        /// </summary>
        public void RemoveComputerFromBeeps(string computerGuid)
        {
            lock (syncObj)
            {
                mainData.Remove(computerGuid);
            }
        }

        private void SendToUIs(string protocolName, object data)
        {
            // Copying the event first keeps the null check and the call on the same delegate even
            // if a subscriber is removed in between.
            delegateUIMessageSend handler = eventUIMessageSend;
            if (handler != null)
                handler(protocolName, data);
        }

        /// <summary>
        /// Adds the computer to the detected list at most once; a guid already there, or a failed
        /// AddComputer, ends with Cancel instead of Commit.
        /// </summary>
        private void AddDetectedComputer(BeeperData beep)
        {
            DetectedComputers detected = new DetectedComputers();
            detected.Begin();
            if (detected.ComputerGuidExists(beep.ComputerGUID))
            {
                detected.Cancel();
                return;
            }

            Computer computer = new Computer();
            computer.ComputerGuid = beep.ComputerGUID;
            computer.ComputerName = beep.ComputerName;
            computer.PolicyGuid = beep.PolicyGUID;
            if (detected.AddComputer(computer))
                detected.Commit();
            else
                detected.Cancel();
        }

        // Stored as the ComputerDeployedEvent branch of the plug-in does: en-US OLE date.
        private void StoreBeep(BeeperData beep)
        {
            Beeping beeping = new Beeping();
            beeping.Begin();
            if (beeping.SetBeep(beep.ComputerGUID, beep.LastUpdateTime.ToString(new CultureInfo("en-US"))))
                beeping.Commit();
            else
                beeping.Cancel();
        }

        /// <summary>
        /// Walks the policies in order and returns at the first whose normalized guid matches; with
        /// no policies or no match the result is false.
        /// </summary>
        private static bool PolicyExists(string policyGuid)
        {
            Policies policies = new Policies();
            bool has = policies.MoveFirstPolicy();
            while (has)
            {
                if (NormalizeGuid(policies.GetProperty("policyGUID")) == NormalizeGuid(policyGuid))
                    return true;
                has = policies.MoveNextPolicy();
            }
            return false;
        }

        private static string NormalizeGuid(string guid)
        {
            // Concatenating with "" turns null into an empty string; "AB-CD" becomes "abcd".
            return ("" + guid).Replace("-", "").ToLower();
        }

        // Named as PolicySettings names it: the guid without dashes.
        private static string PolicyFile(string policyGuid)
        {
            // Only dashes are removed; letter case is kept as stored on the computer record.
            return Config.PoliciesFolder + ("" + policyGuid).Replace("-", "") + ".xml";
        }

        /// <summary>
        /// The policy file is left out because its checksum arrives with every beep.
        /// </summary>
        private static PartialMainData ReadMainData()
        {
            PartialMainData data = new PartialMainData();
            data.AdvSettingsCRC = FileCrc(Config.AdvancedSettingsXml);
            data.LicensingCRC = FileCrc(Config.LicensingXml);
            data.LoggingCRC = FileCrc(Config.LoggingSettingsXml);
            return data;
        }

        /// <summary>
        /// CRC-32 (the zip polynomial) of the file's bytes; 0 when the file can't be read.
        /// </summary>
        private static uint FileCrc(string path)
        {
            byte[] bytes;
            try
            {
                // Any read failure, a missing file included, is logged and gives 0.
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                GFILog.LogWarning("Unable to read {0} for its CRC: {1}", path, e.Message);
                return 0;
            }

            return Crc32.HashToUInt32(bytes);
        }
    }
}
