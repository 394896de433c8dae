using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Net;
using System.Threading;
using System.Text;
using Elberen.Licensing.Providers;
using System.Configuration;
using System.IO;


namespace DynIPUpdate.Service
{
	/// <summary>
	/// Service Calss for Dynamic IP Update
	/// </summary>
	[LicenseProvider(typeof(SoftwareLicenseProvider))]
	public partial class Service1 : System.ServiceProcess.ServiceBase
	{
		private bool _licenseValid;
		private License _license;
		private bool _Run=true;
		private string _LogType="normal";
		private ArrayList _errorAccounts;
		private Thread _WsQueryThread;
		private System.Diagnostics.EventLog _Log;

		private System.ComponentModel.Container components = null;

		public Service1()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();

			// Initialize licensing for this instance
			this.InitLicense();
		}

		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			// More than one user Service may run within the same process. To add
			// another service to this process, change the following line to
			// create a second service object.
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new Service1() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._Log = new System.Diagnostics.EventLog();
			((System.ComponentModel.ISupportInitialize)(this._Log)).BeginInit();
			// 
			// _Log
			// 
			this._Log.Log = "Application";
			this._Log.Source = "DynIPUpdateSvc";
			// 
			// Service1
			// 
			this.ServiceName = "DynIPUpdateSvc";
			((System.ComponentModel.ISupportInitialize)(this._Log)).EndInit();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}
    
		/// <summary>
		/// Inititialize the service and start the ws query thread
		/// </summary>
		/// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
			// Aborts any worker left over from an earlier start, so that only one polling thread
			// ever runs.
			this.DisposeThread(ref this._WsQueryThread);
			_Run=true;
  
			// The error list starts empty on each start, so an account blocked by an error return
			// code is tried again after a restart.
			_errorAccounts = new ArrayList();

			_WsQueryThread = new Thread(new ThreadStart(this.StartWsQuery));
			_WsQueryThread.Start();
		}

		/// <summary>
		/// Method for ws query thread
		/// </summary>
		private void StartWsQuery()
		{
			// Settings are read again on every pass, so a change to the log type or the interval
			// takes effect without a restart.
			AppSettingsReader appSettings = new AppSettingsReader();


			//Default intervall of 10 minutes
			int intervall = 600000;

			while(this._Run)
			{

				//LogType can be set to "full","normal" or "error"
				this._LogType = (string)appSettings.GetValue("DynIPUpdateSvc.Log",typeof(string));

				// The license flag is set once, in the constructor, so it is never checked again
				// while the service runs.
				if(this._licenseValid)
				{
					this.UpdateIP();
				}
				else
				{
					_Log.WriteEntry("No valid license. No ip updates will be performed, please run config util to purchase a valid license.",EventLogEntryType.Error);
				}
				
				//Get intervall
				intervall = (int)appSettings.GetValue("DynIPUpdateSvc.Intervall",typeof(int));

				//I/O-Thread sleep
				Thread.Sleep(intervall);
			}

		}

		/// <summary>
		/// Performs a ws query
		/// </summary>
		private void UpdateIP()
		{
			try
			{
				//Query remote ip
				string strRemoteIP="";
				// One retry after 5 seconds. If the second lookup also fails, UpdateIP logs the
				// error and no account is updated on this pass.
				try
				{
					//Query actual ip
					strRemoteIP = DynIPUpdate.Common.NetworkUtil.GetIP();
				}
				catch
				{
					//If a exception occurs, the dns service may have timeout problems,
					//so wait 5 seconds and try again
					Thread.Sleep(5000);
					//Query actual ip
					strRemoteIP = DynIPUpdate.Common.NetworkUtil.GetIP();
				}

				//Create ip adr object for validation
				IPAddress ip = IPAddress.Parse(strRemoteIP);

				//Load update data
				DynIPUpdate.Common.IPUpdateData ipUpdateData = this.LoadIPUpdateData();
				//Load service data
				DynIPUpdate.Common.IPServiceData ipServiceData = this.LoadIPServiceData();
				//Load status data
				DynIPUpdate.Common.IPStatusData ipStatusData = this.LoadIPStatusData();


				//Perform update for each active account
				foreach(DynIPUpdate.Common.IPUpdateData.AccountRow acc in ipUpdateData.Account)
				{
					// Accounts are blocked by hostname alone, so an error on one account also
					// skips any other account with the same hostname.
					if(acc.IsActive && !this._errorAccounts.Contains(acc.Hostname))
					{	
						// Status is keyed by hostname, URL template and username, so changing any
						// of these makes the next pass a first-time update.
						DynIPUpdate.Common.IPStatusData.StatusRow statusRow = ipStatusData.Status.FindByHostnameUrlTemplateUsername(acc.Hostname,acc.UrlTemplate,acc.Username);

						//Default true
						bool updateNeeded = true;

						// With no status row, or with a different IP, updateNeeded stays true and
						// the update runs.
						if(statusRow != null && statusRow.LastIP == strRemoteIP)
						{
							updateNeeded = false;
						
							//Check if we have to make a forced update
							if(!acc.IsForceUpdateDaysNull() && acc.ForceUpdateDays>0)
							{
								TimeSpan ts = DateTime.Now.Subtract(statusRow.LastUpdate);
								
								// Only whole days count. With ForceUpdateDays 7, an update 6 days
								// 23 hours ago gives ts.Days 6, so no forced update yet.
								if(ts.Days>=acc.ForceUpdateDays)
								{
									updateNeeded = true;

									if(this._LogType=="full")
									{
										this._Log.WriteEntry("Forced Update for " + acc.Hostname + ".\r\nForced update after " + acc.ForceUpdateDays.ToString() + " Days.\r\nLast update on " + statusRow.LastUpdate.ToString() + ".\r\nIP-Address: " + strRemoteIP,EventLogEntryType.Information);
									}
								}
								else if(this._LogType=="full")
								{
									this._Log.WriteEntry("No Forced Update for " + acc.Hostname + ".\r\nForced update after " + acc.ForceUpdateDays.ToString() + " Days.\r\nLast update on " + statusRow.LastUpdate.ToString() + ".\r\nIP-Address: " + strRemoteIP,EventLogEntryType.Information);
								}
							}
						}


						//
						// Perform update if last updated IP is different to current IP
						//
						if(updateNeeded)
						{
							if(this._LogType=="full")
							{
								string oldIP = "N/A";
								if(statusRow != null)
									oldIP = statusRow.LastIP;
								this._Log.WriteEntry("Performing update for " + acc.Hostname + ".\r\nOld IP: " + oldIP + "\r\nNew IP: " + strRemoteIP,EventLogEntryType.Warning);
							}

							WebResponse res = null;
							try
							{
								//Decrypt password
								DynIPUpdate.Common.Cryptor cry = new DynIPUpdate.Common.Cryptor();
								string password = cry.Decrypt(acc.EncryptedPassword);

								//Build url from template
								string url = acc.UrlTemplate;
								url = url.Replace("[hostname]",acc.Hostname);
								url = url.Replace("[username]",acc.Username);
								// The decrypted password is URL-encoded, as it may hold characters
								// reserved in URLs.
								url = url.Replace("[password]",Uri.EscapeDataString(password));
								url = url.Replace("[ip]",strRemoteIP);

								//Create http request
								HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

								if(acc.UseNetworkCredentials)
								{
									req.Credentials = new NetworkCredential(acc.Username,password);
								}
 
								req.UserAgent = ConfigurationManager.AppSettings["UserAgent"];
								// A request that times out throws, is caught below and logged, and
								// the status row stays unchanged, so the next pass tries again.
								req.Timeout  = 29990;

								//Get response
								res = req.GetResponse();
								Stream strm = res.GetResponseStream();
						
								//Encoding for StreamReader
								Encoding enc = System.Text.Encoding.GetEncoding("utf-8");

								//Read response stream
								StreamReader reader = new StreamReader(strm, enc);
								// Reads the whole body in 256-char chunks. Read returns 0 at end
								// of stream, which ends the loop.
								char[] cbuff = new char[256];
								int read = reader.Read(cbuff, 0, 256);
								StringBuilder stringBuilder = new StringBuilder("");
	
								while (read > 0)
								{
									string res1 = new string(cbuff, 0, read);
									stringBuilder.Append(res1);
									read = reader.Read(cbuff, 0, 256);
								}

								string strContent = stringBuilder.ToString();
		
								//Save ws response
								if(statusRow != null)
								{
									statusRow.LastIP=strRemoteIP;
									// Round-trips through a string to drop sub-second precision,
									// so the value matches what later gets stored and compared.
									statusRow.LastUpdate=DateTime.Parse(DateTime.Now.ToString());
									statusRow.LastResponse=strContent;
								}
								else
								{
									statusRow = ipStatusData.Status.AddStatusRow(acc.Hostname,strRemoteIP,DateTime.Parse(DateTime.Now.ToString()),strContent,acc.UrlTemplate,acc.Username);
								}

								//
								//Log result
								//
								if(this._LogType=="full" || this._LogType=="normal" || this._LogType=="error")
								{
									//Log based on return code in xml file, if empty then normal log will be performed
									DynIPUpdate.Common.IPServiceData.ReturnCodeRow returnCode=null;

									DynIPUpdate.Common.IPServiceData.ServiceRow service = ipServiceData.Service.FindByName(acc.DnsService);
									if(service != null)
									{
										DynIPUpdate.Common.IPServiceData.ReturnCodeRow[] retCodes = service.GetReturnCodeRows();
										if(retCodes!=null && retCodes.Length>0)
										{
											foreach(DynIPUpdate.Common.IPServiceData.ReturnCodeRow retCode in retCodes)
											{
												// Every matching code is checked and the last match
												// in row order wins. An empty CodeValue matches any
												// response.
												if(strContent.IndexOf(retCode.CodeValue)>-1)
												{
													returnCode=retCode;
												}
											}

										}
									}

									//Text for EventLog
									string strLog="";
									EventLogEntryType logtype = EventLogEntryType.Warning;

									if(this._LogType=="full")
									{
										strLog = "HTTP-Response for " + acc.Hostname + "\r\n-----------------------------------------------------\r\n" + res.Headers.ToString() + "\r\n" + strContent + "\r\n";
									}
									else if(this._LogType=="normal" || this._LogType=="error")
									{
										strLog = "HTTP-Response for " + acc.Hostname + "\r\n-----------------------------------------------------\r\n" + strContent + "\r\n";
									}

				
									//Add return code description if available
									if(returnCode != null)
									{
										strLog += returnCode.Description;
										// ReturnCodeType is cast straight to EventLogEntryType, so
										// it must hold one of that enum's numeric values, for
										// example 1 for Error.
										logtype = (EventLogEntryType)returnCode.ReturnCodeType;

										//If return code is an error prevent retries on following ws queries
										if(logtype == EventLogEntryType.Error)
										{
											// Blocks this hostname until the service restarts. The
											// status row was already saved above, so the IP is
											// still recorded.
											this._errorAccounts.Add(acc.Hostname);
										}
									}

									//Write to event log, with the error log type only errors
									if(this._LogType!="error" || logtype == EventLogEntryType.Error)
									{
										this._Log.WriteEntry(strLog,logtype);
									}
								}

								//Free resources
								reader.Close();
								strm.Close();
								res.Close();


							


							}
							catch(Exception ex)
							{
								//Log error if event
								if(this._LogType=="full")
								{
									this._Log.WriteEntry("Update of " + acc.Hostname + " has failed\r\n---------------------------------------\r\n" + ex.ToString(),EventLogEntryType.Error);
								}
								else if(this._LogType=="normal" || this._LogType=="error")
								{
									this._Log.WriteEntry("Update of " + acc.Hostname + " has failed\r\n---------------------------------------\r\n" + ex.Message,EventLogEntryType.Error);
								}
							}
							finally
							{
								//Free the connection also when reading or logging the response failed
								if(res != null)
								{
									res.Close();
								}
							}
					
				
							
						}
						else if(this._LogType=="full")
						{
							this._Log.WriteEntry("No update necessary for " + acc.Hostname + ", IP-Address is the same.\r\nIP-Address: " + strRemoteIP,EventLogEntryType.Information);
						}
					}
				}

				//Save last updates
				this.SaveIPStatusData(ipStatusData);
			}
			catch(Exception ex)
			{
				if(this._LogType=="full")
				{
					this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
				}
				else if(this._LogType=="normal" || this._LogType=="error")
				{
					this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
				}
			}
		}

		
		/// <summary>
		/// Load UpdateData from config file
		/// </summary>
		/// <returns></returns>
		private DynIPUpdate.Common.IPUpdateData LoadIPUpdateData()
		{
            DynIPUpdate.Common.IPUpdateData ipUpdateData = new DynIPUpdate.Common.IPUpdateData();


			//Get directory of our exe         
            string path = this.GetType().Assembly.Location;
			// The file name comes from appSettings and is resolved against the exe's folder, not
			// the working directory, which for a service is usually the system folder.
			string filename = Path.GetDirectoryName(path) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPUpdateData"];
			FileInfo fInfo = new FileInfo(filename);

			//Load data
			if(fInfo.Exists)
			{	
				try
				{
					// If the file is missing or unreadable, an empty data set is returned, so the
					// pass updates no accounts.
					ipUpdateData.ReadXml(filename);
				}
				catch(Exception ex)
				{
					//Log error if event
					if(this._LogType=="full")
					{
						this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
					}
					else if(this._LogType=="normal" || this._LogType=="error")
					{
						this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
					}
				}
			}

			return ipUpdateData;
		}



		/// <summary>
		/// Load ServiceData from config file
		/// </summary>
		/// <returns></returns>
		private DynIPUpdate.Common.IPServiceData LoadIPServiceData()
		{
            DynIPUpdate.Common.IPServiceData ipServiceData = new DynIPUpdate.Common.IPServiceData();


			//Get directory of our exe         
            string path = this.GetType().Assembly.Location;
			string filename = Path.GetDirectoryName(path) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPServiceData"];
			FileInfo fInfo = new FileInfo(filename);

			//Load data
			if(fInfo.Exists)
			{	
				try
				{
					ipServiceData.ReadXml(filename);
				}
				catch(Exception ex)
				{
					//Log error if event
					if(this._LogType=="full")
					{
						this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
					}
					else if(this._LogType=="normal" || this._LogType=="error")
					{
						this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
					}
				}
			}

			return ipServiceData;
		}


		/// <summary>
		/// Load ip update status data xml
		/// </summary>
		/// <returns></returns>
		private DynIPUpdate.Common.IPStatusData LoadIPStatusData()
		{
            DynIPUpdate.Common.IPStatusData ipStatusData = new DynIPUpdate.Common.IPStatusData();

			//Get directory of our exe         
            string path = this.GetType().Assembly.Location;
			string filename = Path.GetDirectoryName(path) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPStatusData"];
			FileInfo fInfo = new FileInfo(filename);

			//Load data
			if(fInfo.Exists)
			{
				try
				{
					ipStatusData.ReadXml(filename);
					// ReadXml leaves the rows Added; accepted, a deleted row is only marked
					ipStatusData.AcceptChanges();

					//Delete items older then 30 days
					DateTime dt = DateTime.Now.AddDays(-30);
					// Rows are only marked as deleted here, which keeps the enumeration valid.
					// AcceptChanges then removes them.
					foreach(DynIPUpdate.Common.IPStatusData.StatusRow row in ipStatusData.Status)
					{
						if(row.LastUpdate < dt)
						{
							// Rows not updated for 30 days are dropped. The next pass for such an
							// account has no status row and forces an update.
							row.Delete();
						}

					}
					ipStatusData.AcceptChanges();
				}
				catch(Exception ex)
				{
					//Log error if event
					if(this._LogType=="full")
					{
						this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
					}
					else if(this._LogType=="normal" || this._LogType=="error")
					{
						this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
					}

					//Delete corrupt data file
					File.Delete(filename);
					ipStatusData = new DynIPUpdate.Common.IPStatusData();
				}
			}

			return ipStatusData;
		}

		/// <summary>
		/// Save ip status data
		/// </summary>
		/// <param name="ipStatusData"></param>
		/// <returns></returns>
		private bool SaveIPStatusData(DynIPUpdate.Common.IPStatusData ipStatusData)
		{
			bool success = false;

			try
			{
				//Get directory of our exe         
				string path = this.GetType().Assembly.Location;
				string filename = Path.GetDirectoryName(path) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPStatusData"];
				// AcceptChanges before WriteXml writes current values only, with no diffgram of
				// pending changes.
				ipStatusData.AcceptChanges();
				ipStatusData.WriteXml(filename);
				success = true;
			}
			catch(Exception ex)
			{
				//Log error if event
				if(this._LogType=="full")
				{
					this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
				}
				else if(this._LogType=="normal" || this._LogType=="error")
				{
					this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
				}
			}


			return success;
		}
		

		/// <summary>
		/// Anhalten des Service anhalten
		/// </summary>
		protected override void OnStop()
		{
			// Clearing the flag alone would not stop a thread that is sleeping for the whole
			// interval, so the thread is also aborted.
			this._Run = false;
			this.DisposeThread(ref this._WsQueryThread);
			// Assumes OnStart ran first, because _errorAccounts is only created there.
			this._errorAccounts.Clear();
			this._errorAccounts = null;
		}


		/// <summary>
		/// Dispose thread
		/// </summary>
		/// <param name="t"></param>
		private void DisposeThread(ref Thread t)
		{
			if(t != null && t.ThreadState != System.Threading.ThreadState.Stopped)
			{
				try
				{
					// On the aborted thread, Abort raises ThreadAbortException wherever that
					// thread is. UpdateIP's catch may log it before it is rethrown.
					t.Abort();
				}
				catch(Exception ex)
				{
					//Log error if event
					if(this._LogType=="full")
					{
						this._Log.WriteEntry(ex.ToString(),EventLogEntryType.Error);
					}
					else if(this._LogType=="normal")
					{
						this._Log.WriteEntry(ex.Message,EventLogEntryType.Error);
					}
				}
				// The field is reset only when an abort was attempted. A thread that has already
				// stopped stays referenced until the next call.
				t = null;
			}
		}
	}
}
