/*
 * Defines a settings base type that carries a version string, and a derived type that holds a list
 * of XML file records. The XmlInclude attributes let an XmlSerializer built for the base type read
 * or write either derived type.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using GfiLogging;

namespace ESECCrmi
{
    [Serializable()]
    [XmlInclude(typeof (ESECSettings_400))]
    [XmlInclude(typeof (ESECSettings_300))]
    public class ESECSettingsBase
    {
        private string m_version;

        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }
    }

    [Serializable()]
    public class ESECSettings_400 : ESECSettingsBase
    {
        private List<XMLFileInfo> m_xmlFiles;

        public ESECSettings_400()
        {
            m_xmlFiles = new List<XMLFileInfo>();
            // The constructor stamps the version, so a new instance reports "4.0" until Version is
            // assigned again.
            this.Version = "4.0";
        }

        public List<XMLFileInfo> XmlFiles
        {
            get { return m_xmlFiles; }
            set { m_xmlFiles = value; }
        }
    }
}
