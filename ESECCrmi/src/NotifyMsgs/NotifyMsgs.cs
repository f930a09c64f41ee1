/*
 * Keeps a list of notification messages in an XML file under ESECConfiguration/Messages. Each
 * message is a Message element whose module, timestamp, type, id and parameters attributes map
 * onto an ErrorMessage. Readers walk the list with GetFirstMsg and then GetNextMsg, which share
 * msgIndex, and DeleteMessage removes the element at that index. Every method that saves the file
 * first takes the mutex. AddNewMessage, DeleteMessage and DeleteFirstNMessages also call Reload
 * before editing. Reload compares lastRead with the file's write time.
 */
using System;
using System.Xml;
using System.IO;

using GfiLogging;
using ESECCrmi;

namespace ESECCrmi.NotifyMsgs
{
	public class NotifyMsgs
	{
		private XmlDocument xmlDoc = null;
		private string rootNode;
		
		private XmlNodeList msgNodes;
		/// <summary>
		/// Cursor shared by GetFirstMsg, GetNextMsg and DeleteMessage; repeated GetNextMsg calls
		/// past the end keep raising it.
		/// </summary>
		private int msgIndex;

		/// <summary>
		/// OLE Automation time of the last successful Load or save, compared with the file's write
		/// time in Reload.
		/// </summary>
		private double lastRead;

		private MutexClass mutex = null;
		/// <summary>
		/// True only while this instance holds the mutex, so the finally blocks release it only
		/// when it was taken.
		/// </summary>
		private bool havingMutex;

		public NotifyMsgs()
		{
			try
			{
				this.xmlDoc = new XmlDocument();
				if (mutex == null) 
				{
					mutex = new MutexClass("ESEC_Crmi_NotifyMsgs");
				}

				havingMutex = false;
				
			
				// Load does not use rootNode, so setting rootNode afterwards is enough; a failed
				// load is only logged.
				this.Load();
				rootNode = "ESECConfiguration/Messages";
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
			}
		}

		/// <summary>
		/// Re-queries the Message elements on every call, so the count and msgNodes reflect the
		/// current document, including after a reload.
		/// </summary>
		private int MsgNodesCount()
		{
			this.msgNodes = this.xmlDoc.SelectNodes(this.rootNode + "/Message");
			return this.msgNodes.Count;
		}

		public ErrorMessage GetFirstMsg()
		{
			try
			{
				if (this.MsgNodesCount() < 1)
				{
					// A default ErrorMessage, with null strings and a zero TimeStamp, is how
					// callers see that there is no message; the catch below returns the same.
					return new ErrorMessage();
				}
				this.msgIndex = 0;
				ErrorMessage errorMsg = new ErrorMessage();
				// A missing id, type, module, parameters or timestamp attribute throws a
				// NullReferenceException here or below, and the catch turns that into the empty
				// message.
				errorMsg.MessageId = msgNodes[this.msgIndex].Attributes["id"].Value;
				// Matches the enum member names exactly and case-sensitively; any other text is
				// logged and leaves MessageType at the enum's default value.
				switch (msgNodes[this.msgIndex].Attributes["type"].Value)
				{
					case nameof(MessageType.Error):
						errorMsg.MessageType = MessageType.Error;
						break;
					case nameof(MessageType.Warning):
						errorMsg.MessageType = MessageType.Warning;
						break;
					case nameof(MessageType.Information):
						errorMsg.MessageType = MessageType.Information;
						break;
					default:
						GfiLogging.GFILog.LogError("Unknown message type: {0}", this.msgNodes[this.msgIndex].Attributes["type"].Value);
						break;
				}
				errorMsg.ModuleName = msgNodes[this.msgIndex].Attributes["module"].Value;
				errorMsg.Parameters = msgNodes[this.msgIndex].Attributes["parameters"].Value;
				errorMsg.TimeStamp = Utils.SafeConvertToDouble(msgNodes[this.msgIndex].Attributes["timestamp"].Value);
				return errorMsg;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting the first message: " + ex.Message);
				return new ErrorMessage();
			}
		}

		public ErrorMessage GetNextMsg()
		{
			try
			{
				// The index is advanced before the bounds check: with 3 messages, calls after
				// GetFirstMsg give indexes 1, 2 and then 3, which returns the empty message.
				if (++this.msgIndex >= MsgNodesCount())
				{
					return new ErrorMessage();
				}
				ErrorMessage errorMsg = new ErrorMessage();
				errorMsg.MessageId = msgNodes[this.msgIndex].Attributes["id"].Value;
				switch (msgNodes[this.msgIndex].Attributes["type"].Value)
				{
					case nameof(MessageType.Error):
						errorMsg.MessageType = MessageType.Error;
						break;
					case nameof(MessageType.Warning):
						errorMsg.MessageType = MessageType.Warning;
						break;
					case nameof(MessageType.Information):
						errorMsg.MessageType = MessageType.Information;
						break;
					default:
						GfiLogging.GFILog.LogError("Unknown message type: {0}", this.msgNodes[this.msgIndex].Attributes["type"].Value);
						break;
				}
				errorMsg.ModuleName = msgNodes[this.msgIndex].Attributes["module"].Value;
				errorMsg.Parameters = msgNodes[this.msgIndex].Attributes["parameters"].Value;
				errorMsg.TimeStamp = Utils.SafeConvertToDouble(msgNodes[this.msgIndex].Attributes["timestamp"].Value);
				return errorMsg;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting the next message: " + ex.Message);
				return new ErrorMessage();
			}
		}

		public void AddNewMessage(ErrorMessage message)
		{ 
			try
			{
				if (!this.havingMutex)
				{
					this.mutex.WaitOne();
					this.havingMutex = true;
				}
				// Reloaded under the lock, so messages another process saved since the last load
				// are kept when the file is written below.
				this.Reload();
				XmlElement newnode = xmlDoc.CreateElement("Message");
				XmlAttribute att = xmlDoc.CreateAttribute("module");
				
				att.Value = message.ModuleName;
				newnode.Attributes.Append(att);

				att = xmlDoc.CreateAttribute("timestamp");
				// Written with the current culture's double formatting and read back through
				// Utils.SafeConvertToDouble.
				att.Value = message.TimeStamp.ToString();
				newnode.Attributes.Append(att);

				att = xmlDoc.CreateAttribute("type");
				// An unknown type is logged, and the attribute is still appended without an
				// assigned value.
				switch (message.MessageType)
				{
					case MessageType.Information:
						att.Value = "Information";
						break;
					case MessageType.Warning:
						att.Value = "Warning";
						break;
					case MessageType.Error:
						att.Value = "Error";
						break;
					default:
						GfiLogging.GFILog.LogError("Unknown message type: {0}", message.MessageType.ToString());
						break;
				}
				newnode.Attributes.Append(att);
				
				att = xmlDoc.CreateAttribute("id");
				att.Value = message.MessageId;
				newnode.Attributes.Append(att);

				att = xmlDoc.CreateAttribute("parameters");
				att.Value = message.Parameters;
				newnode.Attributes.Append(att);

				// Throws if the Messages element is missing; nothing is saved then, and finally
				// still releases the mutex.
				xmlDoc.SelectSingleNode(this.rootNode).AppendChild(newnode);
				xmlDoc.Save(Config.NotifyXml);

				// Set after the save, so the file's new write time is not later than lastRead and
				// the next Reload skips this process's own write.
				lastRead = DateTime.Now.ToOADate();

			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error adding a new message: " + ex.Message);
			}
			finally
			{
				try 
				{
					if (this.havingMutex) 
					{
						this.mutex.ReleaseMutex();
						this.havingMutex = false;
					}
				} 
				catch (Exception ex) 
				{
					GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :"+ex.Message);
				}
			}
		}

		public void DeleteAllMessages()
		{ 
			try
			{
				if (!this.havingMutex)
				{
					this.mutex.WaitOne();
					this.havingMutex = true;
				}
				// Removes every child node of Messages, whatever its name, and saves without
				// reloading first.
				XmlNode parent = xmlDoc.SelectSingleNode(this.rootNode);
				while (parent.FirstChild != null)
				{
					parent.RemoveChild(parent.FirstChild);
				}

				xmlDoc.Save(Config.NotifyXml);
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Unable to delete all messages: " + ex.Message);
			}
			finally
			{
				try 
				{
					if (this.havingMutex) 
					{
						this.mutex.ReleaseMutex();
						this.havingMutex = false;
					}
				} 
				catch (Exception ex) 
				{
					GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :"+ex.Message);
				}
			}
		}


		public void DeleteMessage()
		{
			try
			{
				if (!this.havingMutex)
				{
					this.mutex.WaitOne();
					this.havingMutex = true;
				}
				// Reloaded under the lock, as in AddNewMessage.
				this.Reload();
				// Uses msgIndex as the last GetFirstMsg or GetNextMsg left it; an index beyond the
				// list throws, which is logged, and the file is not saved.
				XmlNodeList list = xmlDoc.SelectNodes(this.rootNode + "/Message");
				list[this.msgIndex].ParentNode.RemoveChild(list[this.msgIndex]);
				xmlDoc.Save(Config.NotifyXml);
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error deleting current message: " + ex.Message);
			}
			finally 
			{
				try 
				{
					if (this.havingMutex) 
					{
						this.mutex.ReleaseMutex();
						this.havingMutex = false;
					}
				} 
				catch (Exception ex) 
				{
					GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :"+ex.Message);
				}
			}
		}

		public void DeleteFirstNMessages(int n)
		{ 
			try
			{
				// A non-positive count returns before the mutex is taken; finally still runs but
				// releases nothing, because havingMutex is false.
				if (n <= 0) 
				{
					return;
				}

				if (!this.havingMutex)
				{
					this.mutex.WaitOne();
					this.havingMutex = true;
				}
				// Reloaded under the lock, as in AddNewMessage.
				this.Reload();
				XmlNode parent = xmlDoc.SelectSingleNode(this.rootNode);
				XmlNodeList children = parent.SelectNodes("Message");
			
				// Clamps n to the number of messages: n = 8 with 5 messages removes all 5.
				if (children.Count  < n)
				{
					n = children.Count;
				}
				XmlNode currentChild;
				for (int i = 0; i < n; i++)
				{
					// Each pass takes the first remaining Message element, so the earliest
					// appended messages go first.
					currentChild = parent.SelectSingleNode("Message");
					parent.RemoveChild(currentChild);
				}

				xmlDoc.Save(Config.NotifyXml);
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error deleting first {0} messages: " + ex.Message, n.ToString());
			}
			finally
			{
				try 
				{
					if (this.havingMutex) 
					{
						this.mutex.ReleaseMutex();
						this.havingMutex = false;
					}
				} 
				catch (Exception ex) 
				{
					GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :"+ex.Message);
				}
			}
		}

		private void Load()
		{
			try
			{
				// On failure lastRead is not updated, so a later Reload tries again whenever the
				// file is newer than the last successful read.
				this.xmlDoc.Load(Config.NotifyXml);
				this.lastRead = DateTime.Now.ToOADate();
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error loading NotifyMsgs xml file: " + ex.Message);
			}
		}

		public void Reload()
		{
			try
			{
				System.IO.FileInfo fi = new FileInfo(Config.NotifyXml);
				// Loads only when the file was written after the last read, for example read at
				// 10:00 and written at 10:05; a missing file reports a very early write time, so
				// nothing is loaded.
				if (this.lastRead < fi.LastWriteTime.ToOADate())
				{
					Load();
				}
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error reloading NotifyMsgs xml file: " + ex.Message);
			}
		}
	}
}
