using System;
using System.Xml.XPath;
using System.Security.Cryptography;

namespace ESECCrmi.DeploymentHistory
{
    /// <summary>
    /// Type of action
    /// </summary>
    public enum DeploymentType
    {
        /// <summary>
        /// Install is the first member and so the default value.
        /// </summary>
        Install,
        Uninstall,
        Update
    }

    /// <summary>
    /// Result of deployment
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// None is the first member and so the default value.
        /// </summary>
        None,
        Error,
        Warning,
        Information,
    }
}
