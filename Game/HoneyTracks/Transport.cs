/*
 * Queues gameplay events as key/value lists, drains them in batches of at most MaxPackets and
 * form-encodes each batch for posting. AddEvent merges caller data with config parameters stamped
 * with the last setTimestamp value. Commit dequeues one batch, encodes it and hands it to
 * GameManager, and NeedRetransmit tells the caller whether more events remain. Backup writes a
 * batch to a binary file under config.BackupPath, and the constructor reloads and deletes those
 * files so their events are queued again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using HoneyTracks.Helper;

namespace HoneyTracks
{
	/// <summary>
	/// Transport events to HoneyTracks endpoint
	/// </summary>
	internal class Transport
	{
		public static readonly string PostFieldName = "Packets";
		/// <summary>
		/// Format number written at the head of each backup file; LoadBackup accepts only files
		/// whose number lies between 1 and this value.
		/// </summary>
		public static readonly int Version = 1;
		public const int MaxPackets = 100;
		/// <summary>
		/// Updated by each non-empty drain: true when more than MaxPackets events were queued, so
		/// another Commit is needed for the rest.
		/// </summary>
		public bool NeedRetransmit { get; private set; }
		/// <summary>
		/// Must be assigned before the queue can reach MaxPackets, since AddEvent then calls
		/// SetInstantCommit on it.
		/// </summary>
		public Tracking Tracking { private get; set; }
	
		private Config config;
		
		/// <summary>
		/// Event queue
		/// </summary>
		private ThreadSafeQueue<List<KeyValuePair<String, String>>> eventQueue;

		/// <summary>
		/// Passed to config.GetParameterList for every new event; it stays 0 until setTimestamp is
		/// called.
		/// </summary>
		private long timestamp;

		public Transport(Config config) {
			this.config = config;
			eventQueue = new ThreadSafeQueue<List<KeyValuePair<String, String>>>();
			// These enqueues bypass AddEvent, so reloaded events never trigger an instant commit.
			LoadBackup();
		}

		public void setTimestamp(long pTimestamp)
		{
			timestamp = pTimestamp;
		}

		public void AddEvent(String action)
		{
			AddEvent(action, new List<KeyValuePair<string, string>>());
		}
		
		public void AddEvent(String action, List<KeyValuePair<String, String>> eventData)
		{
			// Copying means later changes to the caller's list never reach the queued event; the
			// order is caller data, then config parameters, then Action last.
			List<KeyValuePair<String, String>> dataList = new List<KeyValuePair<String, String>>();
			dataList.AddRange(eventData);
			dataList.AddRange(config.GetParameterList(timestamp));	
			dataList.Add(new KeyValuePair<String, String>("Action", action));
					
			eventQueue.Enqueue(dataList);
			
			// if too many packets in queue already Tracking Commit
			// Forced should be much faster commited
			if (eventQueue.Count >= MaxPackets) {
				this.Tracking.SetInstantCommit();
			}
		}

		protected List<List<KeyValuePair<String, String>>> GetEventQueuePostData()
		{
			List<List<KeyValuePair<String, String>>> eventQueueData = new List<List<KeyValuePair<String, String>>>();
			if (eventQueue.Count > 0)
			{
				int i = 0;
				int count = eventQueue.Count;
				// Example: with 150 queued, the batch takes 100, leaves 50 and sets this true;
				// exactly 100 queued gives false. An empty queue leaves the flag unchanged.
				NeedRetransmit = (count > MaxPackets);
				while (eventQueue.Count > 0 && i < MaxPackets)
				{
					List<KeyValuePair<String, String>> eventData;
					if (eventQueue.TryDequeue(out eventData))
					{
						eventQueueData.Add(eventData);
						i += 1;
					}
				}
			}
			return eventQueueData;
		}

		/// <summary>
		/// Encodes each pair as Packets[i][Key]=Value&amp;, where i is the event's position in the
		/// batch, leaving a trailing ampersand and dropping null or empty values. An empty batch
		/// yields String.Empty, which the senders treat as nothing to send.
		/// </summary>
		protected String EventQueuePostDataToString(List<List<KeyValuePair<String, String>>> eventQueuePostData)
		{
			if (eventQueuePostData.Count > 0)
			{
				StringBuilder postData = new StringBuilder();
				for (int i=0; i<eventQueuePostData.Count; i++)
				{
					List<KeyValuePair<String, String>> dataList = (List<KeyValuePair<String, String>>) eventQueuePostData[i];
					for (int j = 0; j < dataList.Count; j++)
					{
						KeyValuePair<String, String> data = dataList[j];
						if(!String.IsNullOrEmpty(data.Value)) {
							postData.Append(PostFieldName).Append("[").Append(i).Append("]");
							try {
								postData.Append("[").Append(data.Key).Append("]=");
								postData.Append(Uri.EscapeDataString(data.Value)).Append("&");
							} catch {
								throw new Exception("UTF-8 not supported");
							}
						}
					}
				}
				return postData.ToString();
			}
			return String.Empty;
		}

		public bool Commit()
		{
			// The batch leaves the queue here, before it is encoded.
			List<List<KeyValuePair<String, String>>> eventQueuePostData = GetEventQueuePostData();
			String postData = null;
			try
			{
				postData = EventQueuePostDataToString(eventQueuePostData);
			}
			catch (Exception e)
			{
				EventsManager.Instance.LogHoneyTracksError (e.Message);
				return false;
			}

			// Send always returns true, so Commit returns false only when encoding throws.
			if (!Send(0, postData, eventQueuePostData)) {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Posts the data as ASCII form data over HTTP/1.0 without keep-alive. It returns true for
		/// empty data or a 200 response, and false for any other status or for a logged exception.
		/// </summary>
		private bool SingleSend(String postData)
			{
				if (postData == String.Empty) {
					return true;
				}
				try
				{
					byte[] data = Encoding.ASCII.GetBytes(postData);
					Uri url = new Uri(config.TrackerUrl);

					HttpWebRequest httpWebRequest = (HttpWebRequest) HttpWebRequest.Create(url);
					httpWebRequest.KeepAlive = false;
					httpWebRequest.ProtocolVersion = HttpVersion.Version10;
					httpWebRequest.Method = "POST";
					httpWebRequest.ContentType = "application/x-www-form-urlencoded";
					httpWebRequest.ContentLength = data.Length;
					Stream requestStream = httpWebRequest.GetRequestStream();
					requestStream.Write(data, 0, data.Length);
					requestStream.Close();

					HttpWebResponse httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();
					if(httpResponse.StatusCode == HttpStatusCode.OK) {
						httpResponse.Close();
						return true;
					}
					httpResponse.Close();
				}
				catch(Exception e)
				{
					EventsManager.Instance.LogHoneyTracksError(e.Message + " " + e.StackTrace);
					return false;
				}
				return false;
			}
			
		private bool Send(Int32 retry, String postData, List<List<KeyValuePair<String, String>>> eventData)
		{
		
			if (postData != String.Empty)
				GameManager.Instance.SendHoneyTrack(config.TrackerUrl, postData, eventData);	
			return true;
		}

		/// <summary>
		/// File layout is Int32 Version, Int64 write time in seconds, Int32 event count, then for
		/// each event an Int32 pair count followed by length-prefixed key and value strings.
		/// Returns false when BackupPath is empty or any step throws, such as on a null key or
		/// value.
		/// </summary>
		public bool Backup(List<List<KeyValuePair<String, String>>> eventQueueData)
		{
			if (config.BackupPath != String.Empty)
			{
				try
				{
					Directory.CreateDirectory(config.BackupPath);
					long currentTimestamp = TimeHelper.GetCurrentTimestampMilliseconds();
					long currentTimestampSeconds = currentTimestamp / 1000;
					// The path is joined by plain concatenation, so BackupPath must end with a
					// directory separator.
					string backupFile = config.BackupPath + currentTimestamp + ".data";
					using (BinaryWriter b = new BinaryWriter(File.OpenWrite(backupFile)))
					{
						b.Write(Version);
						b.Write(currentTimestampSeconds);
						b.Write(eventQueueData.Count);
						for (int i=0; i<eventQueueData.Count; i++)
						{
							List<KeyValuePair<String, String>> event1 = eventQueueData[i];
							b.Write(event1.Count);
							for (int j=0; j<event1.Count; j++)
							{
								KeyValuePair<String, String> data = event1[j];
								b.Write(data.Key);
								b.Write(data.Value);
							}
						}
						b.Close();
						return true;
					}
				}
				catch (Exception) {
					return false;
				}
			}
			return false;
		}

		private void LoadBackup()
		{
			if (config.BackupPath != String.Empty && Directory.Exists(config.BackupPath))
			{
				String[] files = Directory.GetFiles(config.BackupPath);
				foreach (String backupFile in files)
				{
					try
					{
						using (BinaryReader b = new BinaryReader(File.OpenRead(backupFile)))
						{
							int version = b.ReadInt32();
							// Files with an unknown version are not read further, but they are
							// still deleted below.
							if (version > 0 && version <= Version)
							{
								b.ReadInt64();
								int itemCount = b.ReadInt32();
								for (int j=0; j<itemCount; j++)
								{
									List<KeyValuePair<String, String>> eventData = new List<KeyValuePair<String, String>>();
									int dataCount = b.ReadInt32();
									for (int k=0; k<dataCount; k++)
									{
										KeyValuePair<String, String> data = new KeyValuePair<String, String>(b.ReadString(), b.ReadString());
										eventData.Add(data);
									}
									eventQueue.Enqueue(eventData);
								}
							}
							b.Close();
						}
					}
					catch (Exception) {}
					// Each file is deleted whether or not it parsed, and events read before an
					// error stay queued.
					File.Delete(backupFile);
				}
			}
		}
	}
}
