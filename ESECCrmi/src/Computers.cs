using System;

using System.IO;

using System.Xml.Serialization;
using System.Threading;
using System.Globalization;



using GfiLogging;

namespace ESECCrmi {
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Holds the computers read from Config.ComputersXml in a list, plus two dictionaries keyed by
	/// guid and by lower-cased name for lookups. Access within the process is serialized by
	/// listLockObject. Access to the file across processes is serialized by the named mutex.
	/// </summary>
	public class Computers {
		#region Members
		/// <summary>
		/// Static, so every instance in the process shares one wrapper around the same named mutex.
		/// </summary>
		private static MutexClass mutex;
		private CultureInfo cultinf;
		private int m_currComputerIndex;
		private double m_lastRead;
		private bool m_havingMutex;
		private List<Computer> m_computers;

		private Dictionary<string, Computer> m_compGuids;
		private Dictionary<string, Computer> m_compNames;
		
		private bool hashtablesFilled;

		private object listLockObject;

		#endregion

		#region Constructors

		public Computers()
		{
			try
			{
				hashtablesFilled = false;

				if (mutex == null)
				{
					mutex = new MutexClass("ESEC_CRMI_Computers");
				}
                cultinf = new CultureInfo("en-US", false);
				m_havingMutex = false;
				listLockObject = new object();
				m_computers = new List<Computer>();

				
				m_compGuids = new Dictionary<string, Computer>();
				m_compNames = new Dictionary<string, Computer>();

				// The mutex is held while loading so the file is not read while another holder is
				// in the middle of replacing it in SaveXml.
				if (!m_havingMutex)
				{
					mutex.WaitOne();
					m_havingMutex = true;
				}

				List<Computer> compList = LoadXml();

				lock(listLockObject)
				{
					m_computers = compList;
				
					if (!hashtablesFilled)
						FillHashTables();
				}

				// The mutex is released here on success and again in finally on failure.
				// m_havingMutex keeps it from being released twice.
				if (m_havingMutex)
				{
					mutex.ReleaseMutex();
					m_havingMutex = false;
				}
				
			}
			catch(Exception ex)
			{
				// Construction never throws. On a load failure the instance is left with an empty
				// list and empty dictionaries.
				GFILog.LogEntry(GFILogType.Error, "Error in Computers constructor: " + ex.Message);
			}
			finally
			{
				if (m_havingMutex)
				{
					mutex.ReleaseMutex();
					m_havingMutex = false;
				}
			}

		}
		#endregion

		#region Memory

		internal void FillHashTables()
		{
			m_compGuids.Clear();
			m_compNames.Clear();

			foreach(Computer c in m_computers)
			{
				// When entries repeat a guid or a name, the first one wins in both dictionaries.
				// The later ones stay in m_computers but cannot be found by guid or name.
				if(m_compGuids.ContainsKey(c.ComputerGuid) || m_compNames.ContainsKey(c.ComputerName.ToLower()))
				{
					GFILog.LogWarning("Computer with guid={0}, name={1} was tried to be added twice in list, ignoring it.", c.ComputerGuid, c.ComputerName.ToLower());
				}
				else 
				{
					m_compGuids.Add(c.ComputerGuid, c);
					m_compNames.Add(c.ComputerName.ToLower(), c);
				}
			}

			// From here on, AddComputer, RemoveComputer and UpdateComputer keep the dictionaries
			// in step with the list.
			hashtablesFilled = true;
		}

		/// <summary>
		/// Change the computer in the list. This function will only change the computer guid. could be usefull if a remote
		/// computer is being deployed to following an email result from SecureCI where the SecureCI computer id must be changed for the remote
		/// refrence in the CRMI computer table
		/// </summary>
		/// <param name="oldGuid">
		/// Current Guid of the computer specified by the remote CRMI
		/// </param>
		/// <param name="newComputer">
		/// Object with the expected new computer guid
		/// </param>
		/// <returns>
		/// True if the object is updated
		/// </returns>
		public bool ComputerGuidChange(string oldGuid, Computer newComputer) 
		{
			try
			{
				Computer currComputer;
				bool modify;

				lock(listLockObject)
				{
					currComputer = this.FindComputer(oldGuid);

					if (currComputer == null)
					{
						GFILog.LogError("Unable to find computer with guid {0}.", oldGuid);
						return false;
					}
					
					/// determine which hash table contains the refrence to this object 
					/// this will be guid belonging to the referenced object
					/// we have to remove the refrence to the old object based on the old guid even if the user
					/// passes in a new guid in the refrenced object
					modify = m_compGuids.Remove(oldGuid);

					if (!modify)
					{
						GFILog.LogError("Unable to remove key with guid {0} from the computer guids!", oldGuid);
						return false;
					}

					/// after removing the referenced object under the old guid, check if the new guid is available to create a
					/// new hash table refrence for the new guid; if it is not, the computer stays under its old guid
					if (m_compGuids.ContainsKey(newComputer.ComputerGuid))
					{
						GFILog.LogError("The new guid {0} is already contained in the computer guids!", newComputer.ComputerGuid);
						m_compGuids.Add(oldGuid, currComputer);
						return false;
					}

					/// the new computer takes the stored one's place, in the list and in both hash tables
					m_compNames.Remove(currComputer.ComputerName.ToLower());
					m_compNames.Add(newComputer.ComputerName.ToLower(), newComputer);
					m_computers[m_computers.IndexOf(currComputer)] = newComputer;
					m_compGuids.Add(newComputer.ComputerGuid, newComputer);
				}

				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error updating computer guid: {0}", ex.Message);
				return false;
			}
		}

		public int GetComputerCount()
		{
			try
			{
				// -1 is returned only when an exception occurs.
				int count = -1;
				lock(listLockObject)
				{
					count = m_computers.Count;
				}

				return count;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while trying to get computer count: " + ex.Message);
				return -1;
			}
		}

		public Computer GetComputerAt(int computerIndex)
		{
			try
			{
				Computer resultComp = null;
				lock(listLockObject)
				{
					// An index at or above Count yields null. A negative index throws, which is
					// caught and also yields null.
					if (computerIndex < m_computers.Count)
						resultComp = m_computers[computerIndex];
				}

				return resultComp;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while trying to get computer count: " + ex.Message);
				return null;
			}
		}
		#endregion

		#region Exists
		/// <summary>
		/// This function determines if a specific computer is already in the list of computers.
		/// </summary>
		/// <param name="computerGuid">The guid of the computer.</param>
		/// <returns>true if it exists and false otherwise.</returns>
		public bool ComputerIdExists(string computerGuid)
		{
			try
			{
				lock(listLockObject)
				{
					if (m_compGuids.ContainsKey(computerGuid))
						return true;
				}

				return false;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while trying to determine whether computer exists: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// This function determines if a specific computer with name 'computerName' is already in the list of computers.
		/// </summary>
		/// <param name="computerName">The name of the computer.</param>
		/// <returns>true if it exists and false otherwise.</returns>
		public bool ComputerNameExists(string computerName)
		{
			try
			{
				GFILog.LogInfo("Determine if computer {0} exists.", computerName);
				
				lock(listLockObject)
				{
					// Names match case-insensitively, because all name keys are stored
					// lower-cased.
					if (m_compNames.ContainsKey(computerName.ToLower()))
						return true;
				}

				return false;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while trying to determine whether computer exists: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// This function determines if a specific computer is already in the list of computers.
		/// </summary>
		/// <param name="computerGuid">The guid of the computer.</param>
		/// <returns>A refference to the computer object that has been found and null otherwise.</returns>
		private Computer FindComputer(string computerGuid)
		{
			try
			{
				// Takes no lock itself. Callers in this class call it while holding
				// listLockObject.
				if (m_compGuids.ContainsKey(computerGuid))
					return m_compGuids[computerGuid];

				return null;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error determining whether the computer with id {0} exists: " + ex.Message, computerGuid);
				return null;
			}
		}

		/// <summary>
		/// This function determines if a specific computer is already in the list of computers.
		/// </summary>
		/// <param name="computerName">The name of the computer.</param>
		/// <returns>A refference to the computer object that has been found and null otherwise.</returns>
		private Computer FindComputerByName(string computerName)
		{
			try
			{
				// A null name throws inside ToLower, which is caught here and yields null.
				if (m_compNames.ContainsKey(computerName.ToLower()))
					return m_compNames[computerName.ToLower()];

				return null;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error determining whether the computer with name {0} exists: " + ex.Message, computerName);
				return null;
			}
		}




		#endregion

		#region Iterate

		public Computer GetFirstComputer(string policyGuid)
		{
			try
			{
				lock(listLockObject)
				{
					if (m_computers.Count == 0)
						return null;

					// A null or empty policy guid means no filter. The cursor m_currComputerIndex
					// belongs to the instance, so two iterations on the same object move the same
					// position.
					if (policyGuid == null || policyGuid == "")
					{
						m_currComputerIndex = 0;
						return m_computers[0];
					}
					else 
					{
						for(int i=0;i<m_computers.Count;i++)
						{
							if (m_computers[i].PolicyGuid == policyGuid)
							{
								m_currComputerIndex = i;
								return m_computers[i];
							}
						}

						return null;
					}

				}
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to get the first computer: " + ex.Message);
				return null;
			}
		}

		public Computer GetNextComputer(string policyGuid)
		{
			try
			{
				lock(listLockObject)
				{
					// The pre-increment steps past the computer returned last. For example, with 3
					// computers and index 2 returned, the index becomes 3 and the call returns null.
					if ( (++m_currComputerIndex) < m_computers.Count )
					{
						if (policyGuid == null || policyGuid == "")
						{
							return m_computers[m_currComputerIndex];
						}
						else 
						{
							for(int i=m_currComputerIndex;i<m_computers.Count;i++)
							{
								if (m_computers[i].PolicyGuid == policyGuid)
								{
									m_currComputerIndex = i;
									return m_computers[i];
								}
							}
						}
					}

					return null;
				}
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to get the next computer: " + ex.Message);
				return null;
			}
		}

		#endregion

		#region Search

		public Computer GetComputerByGuid(string computerGuid)
		{
			try
			{
				lock(listLockObject)
				{
					if (m_compGuids.ContainsKey(computerGuid))
						return m_compGuids[computerGuid];
				}


				return null;

			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to get the computer with id {0}: " + ex.Message, computerGuid);
				return null;
			}
		}

		public Computer GetComputerByName(string computerName)
		{
			try
			{
				lock(listLockObject)
				{
					if (m_compNames.ContainsKey(computerName.ToLower()))
						return m_compNames[computerName.ToLower()];
				}

				return null;

			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to get the computer with name {0}: " + ex.Message, computerName);
				return null;
			}
		}

		
		#endregion

		#region Add/Remove Commands



		/// <summary>
		/// Returns 1 on success and -1 on an error, such as a guid or name already used as a
		/// dictionary key.
		/// </summary>
		public int AddComputer(Computer newComputer)
		{
			try
			{
				lock(listLockObject)
				{
					// a computer whose guid or name is taken is refused and does not join the list
					if (hashtablesFilled && (m_compGuids.ContainsKey(newComputer.ComputerGuid) || m_compNames.ContainsKey(newComputer.ComputerName.ToLower())))
					{
						GFILog.LogError("Computer with guid={0}, name={1} already exists, not added.", newComputer.ComputerGuid, newComputer.ComputerName);
						return -1;
					}

					m_computers.Add(newComputer);
					
					// if hash tables were filled, we are in runtime, also add it to the hash list
					// of computer guids...
					if (hashtablesFilled)
					{
						m_compGuids.Add(newComputer.ComputerGuid, newComputer);
						m_compNames.Add(newComputer.ComputerName.ToLower(), newComputer);
					}
				}

				return 1;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while adding new computer: " + ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// Returns 1 when removed, -2 when the guid is unknown and -3 on an error.
		/// </summary>
		public int RemoveComputer(string computerGuid)
		{
			try
			{
				Computer currComp;

				lock(listLockObject)
				{
					currComp = FindComputer(computerGuid);

					if (currComp == null)
						return -2;

					m_computers.Remove(currComp);

					if(hashtablesFilled)
					{
						m_compGuids.Remove(computerGuid);
						m_compNames.Remove(currComp.ComputerName.ToLower());
					}
				}

				return 1;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to remove computer: " + ex.Message);
				return -3;
			}
		}

		/// <summary>
		/// Returns 1 on success and -3 when nothing matched or an error occurred.
		/// </summary>
		public int UpdateComputer(Computer computer)
		{
			try
			{
			    Computer currComp;
				lock(listLockObject)
				{


					// A guid miss falls back to a name match, so a computer whose guid changed can
					// still be found and updated.
					currComp = FindComputer(computer.ComputerGuid);

					// try to find the computer by name...
					if (currComp == null)
					{
						currComp = FindComputerByName(computer.ComputerName);

						// if after this we still havent found it. then exit because nothing needs
						// to be done....
						if (currComp == null)
						{
							GFILog.LogError("Unable to find computer based on its guid or its name. Computer will not be updated!");
							return -3;
						}
					}

					// Dictionary keys are changed before the fields are copied below, because the
					// old keys are read from currComp. The new keys point at currComp, the stored
					// computer the list holds, as in AddComputer.
					if (currComp.ComputerName != computer.ComputerName && hashtablesFilled)
					{
						// then we have to change the key...
						m_compNames.Remove(currComp.ComputerName.ToLower());
						m_compNames.Add(computer.ComputerName.ToLower(), currComp);
					}

					if (currComp.ComputerGuid != computer.ComputerGuid && hashtablesFilled)
					{
						// change the key....
						m_compGuids.Remove(currComp.ComputerGuid);
						m_compGuids.Add(computer.ComputerGuid, currComp);
					}

					// Fields are copied into the existing instance, so the object in m_computers
					// stays the same one the list refers to.
					currComp.ComputerGuid = computer.ComputerGuid;
					currComp.ComputerName = computer.ComputerName;
					currComp.PolicyGuid = computer.PolicyGuid;
					currComp.DeploymentType = computer.DeploymentType;

                    currComp.LastDeployment = computer.LastDeployment;
                    currComp.PendingDeployment = computer.PendingDeployment;

                    currComp.ScheduleDeployment = computer.ScheduleDeployment;

				}

				return 1;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error updating computer: " + ex.Message);
				return -3;
			}
		}
		#endregion


		#region Mutex Locking infrastructure
		/// <summary>
		/// Begin holds the mutex until Commit or Cancel, so a reload, the edits and the save happen
		/// as one step that other processes cannot interleave with. Only Commit writes the file,
		/// and only while the mutex is held.
		/// </summary>
		public void Begin()
		{
			if (!m_havingMutex)
			{
				mutex.WaitOne();
				m_havingMutex = true;
			}

			ReloadWithoutMutex();
		}

		public void Commit()
		{
			if (m_havingMutex)
			{
				// A failed save throws to the caller, after the mutex is released.
				try
				{
					SaveXml();
				}
				finally
				{
					mutex.ReleaseMutex();
					m_havingMutex = false;
				}
			}
		}

		public void Cancel()
		{
			if (m_havingMutex)
			{
				mutex.ReleaseMutex();
				m_havingMutex = false;
			}
		}
		#endregion

		public void Reload()
		{
			FileInfo finfo;
			
			try
			{
				if (!m_havingMutex)
				{
					mutex.WaitOne();
					m_havingMutex = true;
				}

				finfo = new FileInfo(Config.ComputersXml);
				
				// Times are compared as OLE automation dates. The file is re-read only if it was
				// written after the last load. m_lastRead is stamped with the current time when
				// the load finishes.
				if (m_lastRead < finfo.LastWriteTime.ToOADate())
				{
					List<Computer> compList = LoadXml();
					
					lock(listLockObject)
					{
						m_computers = compList;
						FillHashTables();
					}
				}
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error refreshing Xml: " + ex.Message);
				Exception newEx = new Exception("Error refreshing Xml.", ex);

				// The error is rethrown after logging, but finally still releases the mutex first.
				throw newEx;
			}
			finally
			{
				if (m_havingMutex)
				{
					mutex.ReleaseMutex();
					m_havingMutex = false;
				}
			}
		}

		private void ReloadWithoutMutex()
		{
			FileInfo finfo;
			
			try
			{
				finfo = new FileInfo(Config.ComputersXml);
				
				if (m_lastRead < finfo.LastWriteTime.ToOADate())
				{
					List<Computer> compList = LoadXml();
					
					lock(listLockObject)
					{
						m_computers = compList;
						FillHashTables();
					}
				}
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error refreshing Xml: " + ex.Message);
				Exception newEx = new Exception("Error refreshing Xml.", ex);

				throw newEx;
			}
		}

		/// <summary>
		/// Load failures are logged and rethrown wrapped in a new exception. Only the constructor
		/// swallows them.
		/// </summary>
		private List<Computer> LoadXml()
		{
			try
			{
				Serializer serializer = new Serializer();
				List<Computer> compList = (List<Computer>)serializer.DeSerialize(typeof(List<Computer>), Config.ComputersXml);
				m_lastRead = DateTime.Now.ToOADate();

				return compList;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to de-serialize xml file into computer handler: " + ex.Message);
				Exception newEx = new Exception("Error de-serializing xml", ex);
				throw newEx;
			}
		}

		/// <summary>
		/// Save failures are logged and rethrown wrapped in a new exception, as in LoadXml.
		/// </summary>
		private void SaveXml()
		{
			try
			{
				Serializer serializer = new Serializer();
				
				List<Computer> currList;

				lock(listLockObject)
				{
					// A copy is taken, so serialization runs outside the lock on a list that no
					// other thread changes.
					currList = new List<Computer>(m_computers);
				}

				// Writing to a side file first means a failed serialization leaves the existing
				// file untouched. The file is replaced only when Serialize reports 1.
				int result = serializer.Serialize(currList,Config.ComputersXml + "_temp");

				if (result == 1)
				{
					if (File.Exists(Config.ComputersXml) )
					{
						File.Delete(Config.ComputersXml);	
					}

					File.Move(Config.ComputersXml + "_temp", Config.ComputersXml);
				}
				else
				{
					throw new Exception("Unable to serialize the computers.");
				}
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error while saving xml: " + ex.Message);
				Exception newEx = new Exception("Error saving xml", ex);
				throw newEx;
			}
		}
	}
}
