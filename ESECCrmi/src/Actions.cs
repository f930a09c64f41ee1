using System;
using System.Linq;

namespace ESECCrmi
{
    /// <summary>
    /// What action do we have to take with existing products
    /// </summary>
    public enum Action
    {
        /// <summary>
        /// Ignore is 0, so an uninitialised Action field means Ignore.
        /// </summary>
        Ignore = 0,
        Overwrite = 1,
        Create = 2
    }
    /// <summary>
    /// Which selections did the user make in what to import, return as struct from frm
    /// </summary>
    public struct PolicyChoices
    {
        public string PolicyName;
        public string PolicyGuid;
        /// <summary>
        /// Defaults to Ignore when the struct is left unset.
        /// </summary>
        public Action Action;
    }
}
