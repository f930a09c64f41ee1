/*
 * Checks a license key through the native plmodlop.dll and exposes the outcome as read-only
 * properties. The constructor fills the private ExData struct with defaults that read as invalid,
 * expired and evaluation, with counts of -1. ProcessDataEx then overwrites that struct by
 * reference. If the call throws, the error is logged and the defaults remain. InitializeEx passes
 * EvaluationDays to the native Initialize only when the result is valid.
 */
using System;
using System.Runtime.InteropServices;

namespace General
{
    class LicenseValidator
    {
        #region DLL Imports
        /// <summary>
        /// Writes its answer into the struct passed by reference; ValidateLicense reads only that
        /// struct, not the int this returns.
        /// </summary>
        [DllImport("plmodlop.dll")]
        private static extern int ProcessDataEx([MarshalAs(UnmanagedType.LPStr)] string p_strSerial, ref ExData exData);

        [DllImport("plmodlop.dll")]
        public static extern int Initialize([MarshalAs(UnmanagedType.I4)] int dwevalperiod);

        [DllImport("plmodlop.dll")]
        public static extern void Uninitialize(int p_handle);
        #endregion

        #region Structures
        /// <summary>
        /// Marshalled by reference to native code with the default sequential layout, so field
        /// order and types must match what the DLL writes.
        /// </summary>
        private struct ExData
        {
            public bool IsValid;
            public bool IsExpired;
            public bool IsEvaluation;
            public bool IsUnlimited;
            public int EvaluationDays;
            public int ComputersAllowed;
            public int DaysPassed;
            public bool HasReportPack;
        };
        #endregion

        #region Private fields
        private ExData exData;
        #endregion

        #region Exposed Methods

        /// <summary>
        /// Returns the native Initialize result, or 0 without calling it when IsValid is false.
        /// This includes the case where the defaults survived a failed ProcessDataEx.
        /// </summary>
        public int InitializeEx()
        {
            if (IsValid)
                return Initialize(EvaluationDays);
            else
                return 0;
        }
        #endregion

        #region cTors
        public LicenseValidator(string key)
        {            
            ValidateLicense(key);           
        }
        #endregion

        #region Private methods
        private void InitializeResult(ref ExData data)
        {
            // Replacing the whole struct first drops any earlier result. The explicit values make
            // an unprocessed key read as invalid and expired rather than as all-zero.
            data = new ExData();
            data.IsValid = false;
            data.IsExpired = true;
            data.IsEvaluation = true;
            data.IsUnlimited = false;
            data.EvaluationDays = -1;
            data.ComputersAllowed = -1;
            data.DaysPassed = -1;
            data.HasReportPack = false;
             
        }

        private void ValidateLicense(string key)
        {
            InitializeResult(ref exData);
            // Managed-side failures, such as a missing DLL or entry point, surface as exceptions
            // here; they are logged and the defaults stay in exData.
            try
            {
                ProcessDataEx(key, ref exData);
            }
            catch (Exception e)
            {
                GfiLogging.GFILog.LogError(e.Message);
            }
        }

        #endregion

        #region Public Properties

        public int EvaluationDays
        {
            get
            {
                return exData.EvaluationDays;
            }
        }

        public bool IsExpired
        {
            get
            {
                return exData.IsExpired;
            }
        }

        public bool IsValid
        {
            get
            {
                return exData.IsValid;
            }
        }

        public bool IsEvaluation
        {
            get
            {
                return exData.IsEvaluation;
            }
        }

        public bool IsUnlimited
        {
            get
            {
                return exData.IsUnlimited;
            }
        }

        public int ComputersAllowed
        {
            get
            {
                return exData.ComputersAllowed;
            }
        }

        public int DaysPassed
        {
            get
            {
                return exData.DaysPassed;
            }
        }

        public bool HasReportPack
        {
            get
            {
                return exData.HasReportPack;
            }
        }
        #endregion
    }
}
