using System;
using System.IO;
using System.Xml.Serialization;
using GfiLogging;

namespace ESECCrmi
{
	/// <summary>
	/// Thin wrapper over XmlSerializer. Errors are logged and reported by the return value, never
	/// thrown.
	/// </summary>
	public class Serializer
	{
		#region Variables
		private XmlSerializer m_serializer = null;
		#endregion Variables

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the Serializer class
		/// </summary>
		public Serializer()
		{
		}
		#endregion Constructor
		#region Methods
		/// <summary>
		/// Serializes the object to xml file
		/// </summary>
		/// <param name="xmlPath"></param>
		/// <returns>1 for success, -1 for failure</returns>
		public int Serialize(object obj, string xmlPath)
		{
			StreamWriter sw = null;
			try
			{
				// Built per call for the runtime type of obj. A null obj lands in the catch and
				// returns -1.
				m_serializer = new XmlSerializer(obj.GetType());
				sw = new StreamWriter(xmlPath);
				m_serializer.Serialize(sw, obj);
				return 1;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error serializing object to xml {0}: " + ex.Message, xmlPath);
				return -1;
			}
			finally
			{
				// Closed on every path, so the file is released before Devices.Save moves it.
				if (sw != null)
				{
					sw.Close();
				}
			}
		}


		/// <summary>
		/// Deserializes the xml into a object
		/// </summary>
		/// <param name="type"></param>
		/// <param name="xmlPath"></param>
		/// <returns>the deserialized object, null if the deserialization failed</returns>
		public object DeSerialize(Type type, string xmlPath)
		{
			FileStream fileStream = null;
			try
			{
				// Failures, including a missing file, give null instead of an exception.
				m_serializer = new XmlSerializer(type);
				fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
				object returnObject = m_serializer.Deserialize(fileStream);
				return returnObject;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error deserializing object from xml {0}: " + ex.Message, xmlPath);
				return null;
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
		}
		#endregion Methods
	}
}
