/*
 * Has the same shape as the 4.0 settings type, but its constructor stamps Version as "3.0". The
 * base type's XmlInclude lets the serializer handle it through the base type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ESECCrmi
{
    [Serializable()]
    public class ESECSettings_300 : ESECSettingsBase
    {
        private List<XMLFileInfo> m_xmlFiles;

        public ESECSettings_300()
        {
            m_xmlFiles = new List<XMLFileInfo>();
            this.Version = "3.0";
        }

        public List<XMLFileInfo> XmlFiles
        {
            get { return m_xmlFiles; }
            set { m_xmlFiles = value; }
        }
    }
}
