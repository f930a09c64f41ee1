/*
 * Reads an XML settings file named crmiini.xml from the running assembly's folder. It returns the
 * inner text of elements under its Initialization root, with %HOME_FOLDER% replaced by that
 * folder.
 */
#region / Using Directives /

using System;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.IO;

#endregion

namespace ESECCrmi
{
	public class CRMIIni  
	{
		#region / Private Data /

		private System.Xml.XmlDocument m_xmlDoc;

		#endregion

		private string crmiIniXml = "crmiini.xml";

		public CRMIIni()
		{
			try
			{
				m_xmlDoc = new XmlDocument();
				string strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) 
					+ "\\"
					+ crmiIniXml;
				// A failure here is only logged, so the document stays empty and every later
				// GetProperty call returns an empty string.
				m_xmlDoc.Load(strPath);
			}
			catch (Exception e) 
			{
				GfiLogging.GFILog.LogError("Error initializing CRMI: " + e.Message);
			}
		}

		public string GetProperty(string nodeName)
		{
			try
			{
				// A missing element makes SelectSingleNode return null, so InnerText throws and
				// the catch returns an empty string.
				string strReturn = m_xmlDoc.SelectSingleNode("Initialization/" + nodeName).InnerText;

                if (strReturn.Contains("%HOME_FOLDER%"))
                {
                    string executablePath =Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);                    
                    strReturn = strReturn.Replace("%HOME_FOLDER%", executablePath);
                }
                return strReturn;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting property: " + e.Message);
				return "";
			}			
		}
	}
}
