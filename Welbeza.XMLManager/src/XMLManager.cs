using System;
using System.Xml;
using System.Threading;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using ALCommonExtension;
using Welbeza.DataAccessLayer;
using Welbeza.FileAccessLayer;
using Welbeza.IOProxy;

namespace Welbeza
{

	#region Class Declaration
	/// <summary>
	/// This module implements methods to handle Xml operations on windows server.<br></br>
	/// </summary>
	public class XMLManager : WelbezaBase, IXMLRepository
	{
		#region Variable Declarations

		DataManager                                m_DataManager = null;
		DataManager                                LOGDMObj      = null;
		/// <summary>
		/// The transaction id keys both the durable log rows and the shadow folder name, so it must
		/// stay the same from the first change until commit, rollback or recovery.
		/// </summary>
		ulong                              TransactionID = 0;
		WindowsFileSystem                    WAManager     = null;
		public ulong TranscationId
		{
			get 
			{
				return TransactionID;
			}
			set
			{
				TransactionID = value;
			}
		}

		private const string SHADOW_FOLDER = "SHADOW_FOLDER";
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor with no paramerters
		/// </summary>
		public XMLManager ():base()
		{
			WAManager = new WindowsFileSystem();
		}
		
		/// <summary>
		/// Constructor With Certain Parameters
		/// </summary>
		public XMLManager(ulong UserID, string CurrentLanguage, string TenantName  ) : base ( UserID , CurrentLanguage , TenantName )
		{
			WAManager = new WindowsFileSystem();
		}
		
		/// <summary>
		/// Constructor With Tenant Name
		/// </summary>
		/// <param name="TenantName">Name of the Tenant to which the class object is associated.</param>
		public XMLManager(string TenantName):base(TenantName)
		{	
			WAManager = new WindowsFileSystem();
		}
		#endregion

		/// <summary>
		/// Initializes the data managers, transaction id and user id from the given data manager.
		/// </summary>
		/// <param name="dataManager">Data manager holding the file system manager.</param>
		public void Init(DataManager dataManager)
		{
			// Init must run before any operation that writes or reads the durable log. It supplies
			// the log data manager and the transaction id used in shadow paths and log rows.
			m_DataManager = dataManager;
			LOGDMObj      = ((FileSystemManager)(object)m_DataManager.FileSystemManager).LogDataManager;
			TransactionID = ((FileSystemManager)(object)m_DataManager.FileSystemManager).TranscationId;
			base.UserID   = ((FileSystemManager)(object)m_DataManager.FileSystemManager).UserId;
		}

		#region IXMLRepository Members

		/// <summary>
		/// This Method expose the methods to save the xml files for the specified 
		/// type object and the specified field.<br></br>
		/// </summary>
		/// <param name="TypeName">TypeName of the object for which xml file has to be saved</param>
		/// <param name="ObjectID">ObjectId of the object for which xml file has to be saved</param>
		/// <param name="FieldName">XML Field Name</param>
		/// <param name="FileData">XML Data</param>
		/// <returns><B>OMError</B> object, that will be null for success operation and not null for failure operation.</returns>
		public OMError Save(string TypeName, ulong ObjectID, string FieldName, string FileData) 
		{
			OMError					ErrObj					= null;
			OMError					ReturnErrObj			= null;
			OMError					ErrObjDurableLog		= null;
			StreamWriter			trmFile					= null;
			StringBuilder			FlPath					= null;
			StringBuilder			FlPathTemp				= null;
			StringBuilder			SourceDirectoryPath		= null;
			StringCollection        ParameterCollection		= new StringCollection();
			StringBuilder			DestinationDirectoryPath= null;
			string					ParameterXML			= null;
			string					DurableLogXML			= null;
			try
			{
                if (ObjectID < 0)
                {
                    ErrObj = new OMError(OMErrorCodes.XMLFSM9, "XML File Save Failed. Invalid ObjectId : " + Convert.ToString(ObjectID), OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SystemError, null, null);
                    return ErrObj;
                }
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName, out SourceDirectoryPath);
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0)
				{
					// The object folder is created even when nothing will be written to it.
					SourceDirectoryPath.AppendFormat(@"\{0}", ObjectID);
					if (!WAManager.IsFolderExists(SourceDirectoryPath.ToString()))
					{
						ErrObj = WAManager.CreateFolder(SourceDirectoryPath.ToString());
						if (ErrObj != null)
						{
							return ErrObj;
						}
					}
					FieldName = FieldName.Trim().ToUpper();
					FlPath = new StringBuilder();
					FlPath.AppendFormat(@"{0}\{1}.xml", SourceDirectoryPath.ToString(), FieldName);
					// Checks that the field name cannot place the file outside the object folder.
					EnsureInsideFolder(SourceDirectoryPath.ToString(), FlPath.ToString());
					// Null or blank data is treated as a delete. An existing file is moved to the
					// shadow folder, and a missing file is left as it is, with null returned.
					if (FileData != null && FileData.Trim().Length > 0)
					{
						if (WAManager.IsFileExists(FlPath.ToString()))
						{
							GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
							FlPathTemp = new StringBuilder();
							FlPathTemp.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, ObjectID);
							if (!WAManager.IsFolderExists(FlPathTemp.ToString()))
							{
								ErrObj = WAManager.CreateFolder(FlPathTemp.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
							FlPathTemp.AppendFormat(@"\{0}.xml", FieldName.Trim());

							// The existing file is copied to the shadow folder before the log row
							// is written and the file is overwritten. Rollback of an UPDATEFILE
							// copies it back from PARAM[1].
							ErrObj = WAManager.CopyFile(FlPath.ToString(), FlPathTemp.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							ParameterCollection.Add(FlPathTemp.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							// PARAM[0] is the live path and PARAM[1] is the shadow copy. Commit,
							// rollback and recovery all rely on this order.
							FormDurableLogXML(TransactionID, "UpdateFile", ParameterXML, "PREPARED", out DurableLogXML);
							// The log row must exist before the live file is changed. If writing
							// it fails, the method returns before the live file is overwritten.
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
							
						}
						else
						{
							GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), false, out DestinationDirectoryPath);
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							// A new file logs only its live path, so rollback deletes it and
							// commit has nothing to clean up.
							FormDurableLogXML(TransactionID, "CreateFile", ParameterXML, "PREPARED", out DurableLogXML);
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
						}
						// File.CreateText truncates any existing file. WriteLine adds a line break
						// after FileData.
						trmFile = File.CreateText(FlPath.ToString());
						trmFile.WriteLine(FileData);
						trmFile.Close();
					}
					else
					{
						if (WAManager.IsFileExists(FlPath.ToString()))
						{
							GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
							FlPathTemp = new StringBuilder();
							FlPathTemp.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, ObjectID);
							if (!WAManager.IsFolderExists(FlPathTemp.ToString()))
							{
								ErrObj = WAManager.CreateFolder(FlPathTemp.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
							FlPathTemp.AppendFormat(@"\{0}.xml", FieldName.Trim());
							// The log row is written before the file is moved, so a failed write
							// leaves the live file in place.
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							ParameterCollection.Add(FlPathTemp.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							FormDurableLogXML(TransactionID, "DeleteFile", ParameterXML, "PREPARED", out DurableLogXML);
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
							// The file is moved, not copied, so the live file disappears at once
							// and returns only if the transaction is rolled back.
							ErrObj = WAManager.MoveFile(FlPath.ToString(), FlPathTemp.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
							
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM9 , "XML File Save Failed", OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This Method expose the methods to Load the xml files for the specified 
		/// type object and the specified field.<br></br>
		/// </summary>
		/// <param name="TypeName">TypeName of the object for which xml file has to be Loaded</param>
		/// <param name="ObjectID">ObjectId of the object for which xml file has to be Loaded</param>
		/// <param name="FieldName">XML Field Name</param>
		/// <param name="FileData">XML Data</param>
		/// <returns><B>OMError</B> object, that will be null for success operation and not null for failure operation.</returns>
		public OMError Load(string TypeName, ulong ObjectID, string FieldName, out string FileData) 
		{
			OMError					ErrObj				= null;
			StreamReader			trmFile				= null;
			StringBuilder			FlPath				= null;
			StringBuilder			SourceDirectoryPath = null;
			FileData									= null;
			try
			{
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName, out SourceDirectoryPath);
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0)
				{
					FieldName = FieldName.Trim().ToUpper();
					FlPath = new StringBuilder();
					FlPath.AppendFormat(@"{0}\{1}\{2}.xml", SourceDirectoryPath.ToString(), ObjectID, FieldName);
					// Checks that the field name cannot leave the object folder.
					EnsureInsideFolder(SourceDirectoryPath.ToString() + @"\" + ObjectID, FlPath.ToString());
					// A missing file is not an error: FileData stays null and null is returned.
					if (WAManager.IsFileExists(FlPath.ToString()))
					{
						trmFile = new StreamReader(FlPath.ToString());
						FileData = trmFile.ReadToEnd();
						trmFile.Close();
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM9 , "XML File Load Failed", OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method deletes the file as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XML.</param>
		/// <param name="ObjectID">Object Id of the object for which we are going to delete XML.</param>
		/// <param name="FieldName">The name of the BDO/Form field for which we are going to delete XML.</param>
		/// <returns>OMError object that represents error raised while deleting XML file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXML(string TypeName, ulong ObjectID, string FieldName) 
		{		
			OMError						ErrObj						= null;
			StringBuilder				SourceDirectoryPath			= null;
			StringBuilder				FlPath						= null;
			StringBuilder				DestinationDirectoryPath	= null;
			StringCollection            ParameterCollection			= new StringCollection();
			StringBuilder				DestFlPath					= null;
			string						ParameterXML				= null;
			string						DurableLogXML				= null;
			OMError						ReturnErrObj				= null;
			OMError						ErrObjDurableLog			= null;




			try
			{
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName.Trim().ToUpper(), out SourceDirectoryPath);
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0)
				{
					FlPath = new StringBuilder();
					FlPath.AppendFormat(@"{0}\{1}\{2}.xml", SourceDirectoryPath.ToString(), ObjectID, FieldName.Trim().ToUpper());
					EnsureInsideFolder(SourceDirectoryPath.ToString() + @"\" + ObjectID, FlPath.ToString());
					// Nothing happens and null is returned when the file does not exist.
					if (WAManager.IsFileExists(FlPath.ToString()))
					{
						//To Handle the Rollback (Delete Operation) we need to move files to SHADOW_FOLDER
						GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
						DestFlPath = new StringBuilder();
						DestFlPath.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, ObjectID);
						if (!WAManager.IsFolderExists(DestFlPath.ToString()))
						{
							ErrObj = WAManager.CreateFolder(DestFlPath.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
						}
						// The shadow file name uses the field name as given after trimming, while
						// the live path above uses its upper-case form.
						DestFlPath.AppendFormat(@"\{0}.xml", FieldName.Trim());
						ParameterCollection.Add(FlPath.ToString());
						ParameterCollection.Add(DestFlPath.ToString());
						FormPamareterXML(ParameterCollection, out ParameterXML);
						FormDurableLogXML(TransactionID, "DeleteFile", ParameterXML, "PREPARED", out DurableLogXML);
						if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
						{
							ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
							ReturnErrObj.TransactionId = TransactionID.ToString();
							return ReturnErrObj;
						}
						ErrObj = WAManager.MoveFile(FlPath.ToString(), DestFlPath.ToString());
						if (ErrObj != null)
						{
							return ErrObj;
						}
						
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12 , "XML Deletion Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method deletes Array of files as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XML.</param>
		/// <param name="ArrObjectID">Object Ids of the object for which we are going to delete XML.</param>
		/// <param name="FieldName">The name of the BDO/Form field for which we are going to delete XML.</param>
		/// <returns>OMError object that represents error raised while deleting XML file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXML(string TypeName, string [] ArrObjectID, string FieldName)
		{		
			OMError						ErrObj						= null;
			StringBuilder				SourceDirectoryPath			= null;
			StringBuilder				FlPath						= null;
			StringBuilder				DestinationDirectoryPath	= null;
			StringCollection            ParameterCollection			= new StringCollection();
			StringBuilder				DestFlPath					= null;
			string						ParameterXML				= null;
			string						DurableLogXML				= null;
			OMError						ReturnErrObj				= null;
			OMError						ErrObjDurableLog			= null;
			try
			{
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName.Trim().ToUpper(), out SourceDirectoryPath);
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0)
				{
					FieldName = FieldName.Trim().ToUpper();
					// The shadow folder is created only when there is at least one id, so an empty
					// array creates nothing and returns null.
					if(ArrObjectID.Length > 0)
						GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
					for(int i = 0; i < ArrObjectID.Length; i++)
					{
						FlPath = new StringBuilder();
						FlPath.AppendFormat(@"{0}\{1}\{2}.xml", SourceDirectoryPath.ToString(), ArrObjectID[i], FieldName);
						// Each id comes as a string, so this first check keeps the id from leaving
						// the type folder. The next check keeps the field name inside the object
						// folder.
						EnsureInsideFolder(SourceDirectoryPath.ToString(), SourceDirectoryPath.ToString() + @"\" + ArrObjectID[i]);
						EnsureInsideFolder(SourceDirectoryPath.ToString() + @"\" + ArrObjectID[i], FlPath.ToString());
						if (WAManager.IsFileExists(FlPath.ToString()))
						{
							DestFlPath = new StringBuilder();
							DestFlPath.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, ArrObjectID[i]);
							if (!WAManager.IsFolderExists(DestFlPath.ToString()))
							{
								ErrObj = WAManager.CreateFolder(DestFlPath.ToString());
								if (ErrObj != null)
								{
									// Returning here leaves files from earlier ids in the shadow
									// folder with their PREPARED log rows. Rolling back the
									// transaction restores them.
									return ErrObj;
								}
							}
							DestFlPath.AppendFormat(@"\{0}.xml", FieldName.Trim());
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							ParameterCollection.Add(DestFlPath.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							FormDurableLogXML(TransactionID, "DeleteFile", ParameterXML, "PREPARED", out DurableLogXML);
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
							ErrObj = WAManager.MoveFile(FlPath.ToString(), DestFlPath.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
							
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12 , "XML Deletion Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method deletes all the files Corresponds to Object Id as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XML.</param>
		/// <param name="ObjectID">Object Id of the object for which we are going to delete XML.</param>
		/// <returns>OMError object that represents error raised while deleting XML file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXML(string TypeName, ulong ObjectID) 
		{		
			OMError						ErrObj						= null;
			StringBuilder				SourceDirectoryPath			= null;
			StringBuilder				FlPath						= null;
			StringBuilder				DestinationDirectoryPath	= null;
			StringCollection            ParameterCollection			= new StringCollection();
			StringBuilder				DestFlPath					= null;
			string						ParameterXML				= null;
			string						DurableLogXML				= null;
			OMError						ReturnErrObj				= null;
			OMError						ErrObjDurableLog			= null;
			StringBuilder				LogInfo						= new StringBuilder(100);
			string 						ApiName						= null;
			
			try
			{
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName.Trim().ToUpper(), out SourceDirectoryPath);
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0)
				{
					SourceDirectoryPath.AppendFormat(@"\{0}", ObjectID);
					if(WAManager.IsFolderExists(SourceDirectoryPath.ToString()))
					{
						DirectoryInfo rootDirInfo = new DirectoryInfo( SourceDirectoryPath.ToString());
						// Only files directly in the object folder are moved and logged, not files
						// in its subfolders.
						FileInfo[] rootFileInfo = rootDirInfo.GetFiles();
						if(rootFileInfo.Length > 0)
							GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
						for(int j = 0; j < rootFileInfo.Length; j++)
						{
							FlPath = new StringBuilder();
							FlPath.AppendFormat(@"{0}\{1}", SourceDirectoryPath.ToString(), rootFileInfo[j].Name);
							DestFlPath = new StringBuilder();
							DestFlPath.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, ObjectID);
							if (!WAManager.IsFolderExists(DestFlPath.ToString()))
							{
								ErrObj = WAManager.CreateFolder(DestFlPath.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
							DestFlPath.AppendFormat(@"\{0}", rootFileInfo[j].Name);
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							ParameterCollection.Add(DestFlPath.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							FormDurableLogXML(TransactionID, "DeleteFile", ParameterXML, "PREPARED", out DurableLogXML);
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
							ErrObj = WAManager.MoveFile(FlPath.ToString(), DestFlPath.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
							
						}
						// The object folder is deleted recursively after its files are moved.
						// Anything not moved into the shadow folder cannot be restored by
						// rollback.
						ErrObj = WAManager.DeleteFolder(SourceDirectoryPath.ToString(), true);
						if(ErrObj != null)
						{
							ApiName = "Welbeza.XMLManager.DeleteXML(" + TypeName + "," + ObjectID + ")";
							LogInfo.AppendFormat("<ADDITIONALINFO>\r\n" +
												"<THREADID>{0}</THREADID>\r\n" +
												"<TRANSACTIONID>{1}</TRANSACTIONID>\r\n" +
												"<APINAME>{2}</APINAME>",
												Thread.CurrentThread.ManagedThreadId.ToString(),
												TransactionID,
												ApiName);
							if(ErrObj != null)
								LogInfo.Append("<ERRORDETAILS>" +  ErrObj.Serialize() + "</ERRORDETAILS>");
							LogInfo.Append("</ADDITIONALINFO>");
							Context controlData = new Context(base.UserID, base.SessionID, base.TenantName, string.Empty, LogInfo.ToString());
							Welbeza.IOProxy.SASMOMDirectory.WriteLog(SourceDirectoryPath.ToString(), controlData);
							if(ErrObj != null)
							{
								// An InDoubt error from the folder delete is logged and then
								// ignored, so the method goes on to return it without stopping
								// earlier. Other error types are returned at once.
								if(ErrObj.ErrorType != OMErrorType.InDoubt)
									return ErrObj;
							}
						}
	
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12 , "XML Deletion Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}


		/// <summary>
		/// This method deletes all the files Corresponds to Object 
		/// Having the specified Type as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XML.</param>
		/// <returns>OMError object that represents error raised while deleting XML file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXML(string TypeName) 
		{		
			OMError						ErrObj						= null;
			StringBuilder				SourceDirectoryPath			= null;
			StringBuilder				FlPath						= null;
			StringBuilder				DestinationDirectoryPath	= null;
			StringCollection            ParameterCollection			= new StringCollection();
			StringBuilder				DestFlPath					= null;
			string						ParameterXML				= null;
			string						DurableLogXML				= null;
			OMError						ReturnErrObj				= null;
			OMError						ErrObjDurableLog			= null;
			StringBuilder				LogInfo						= new StringBuilder(100);
			string 						ApiName						= null;
			try
			{
				SourceDirectoryPath = new StringBuilder();
				GetXMLFileDirectoryPath(TypeName.Trim().ToUpper(), out SourceDirectoryPath);
				// Nothing is done and null is returned when the type folder does not exist.
				if (SourceDirectoryPath != null && SourceDirectoryPath.Length > 0 && WAManager.IsFolderExists(SourceDirectoryPath.ToString()))
				{
					DirectoryInfo rootDirInfo = new DirectoryInfo( SourceDirectoryPath.ToString());
					// Each object folder of the type is handled like DeleteXML(TypeName,
					// ObjectID), and the whole type folder is deleted afterwards.
					DirectoryInfo[] subDirs = rootDirInfo.GetDirectories();
					if(subDirs.Length > 0)
						GetXMLFileDirectoryPathForShadowFolder(TypeName.Trim().ToUpper(), true, out DestinationDirectoryPath);
					for(int i = 0; i < subDirs.Length; i++)
					{
						FileInfo[] rootFileInfo = subDirs[i].GetFiles();
						for(int j = 0; j < rootFileInfo.Length; j++)
						{
							FlPath = new StringBuilder();
							FlPath.AppendFormat(@"{0}\{1}\{2}", SourceDirectoryPath.ToString(), subDirs[i].Name, rootFileInfo[j].Name);
							DestFlPath = new StringBuilder();
							DestFlPath.AppendFormat(@"{0}\{1}", DestinationDirectoryPath, subDirs[i].Name);
							if (!WAManager.IsFolderExists(DestFlPath.ToString()))
							{
								ErrObj = WAManager.CreateFolder(DestFlPath.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
						
							DestFlPath.AppendFormat(@"\{0}", rootFileInfo[j].Name);
							ParameterCollection.Clear();
							ParameterCollection.Add(FlPath.ToString());
							ParameterCollection.Add(DestFlPath.ToString());
							FormPamareterXML(ParameterCollection, out ParameterXML);
							FormDurableLogXML(TransactionID, "DeleteFile", ParameterXML, "PREPARED", out DurableLogXML);
							if ((ErrObjDurableLog = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
							{
								ReturnErrObj = new OMError( OMErrorCodes.FSSM7 , "Writing into ALFS_DURABLELOG Failed" , OMErrorObjectType.Welbeza_FileSystemManager , "FileSystemManager" , ErrObjDurableLog.ErrorType, ErrObjDurableLog.ExceptionObject, ErrObjDurableLog.ErrorXML );
								ReturnErrObj.TransactionId = TransactionID.ToString();
								return ReturnErrObj;
							}
							ErrObj = WAManager.MoveFile(FlPath.ToString(), DestFlPath.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
							
						}
					}
					ErrObj = WAManager.DeleteFolder(SourceDirectoryPath.ToString(), true);
					if(ErrObj != null)
					{
						ApiName = "Welbeza.XMLManager.DeleteXML(" + TypeName + ")";
						LogInfo.AppendFormat("<ADDITIONALINFO>\r\n" +
											"<THREADID>{0}</THREADID>\r\n" +
											"<TRANSACTIONID>{1}</TRANSACTIONID>\r\n" +
											"<APINAME>{2}</APINAME>",
											Thread.CurrentThread.ManagedThreadId.ToString(),
											TransactionID,
											ApiName);
						if(ErrObj != null)
							LogInfo.Append("<ERRORDETAILS>" +  ErrObj.Serialize() + "</ERRORDETAILS>");
						LogInfo.Append("</ADDITIONALINFO>");
						Context controlData = new Context(base.UserID, base.SessionID, base.TenantName, null, LogInfo.ToString());
						Welbeza.IOProxy.SASMOMDirectory.WriteLog(SourceDirectoryPath.ToString(), controlData);
						if(ErrObj != null)
						{
							if(ErrObj.ErrorType != OMErrorType.InDoubt)
								return ErrObj;
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12 , "XML Deletion Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method Copies XSD File to the configuration folder
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to Copy XSD.</param>
		/// <param name="FieldName">The name of BDO/Form field for which we are going to Copy XSD.</param>
		/// <param name="SourceXSDPath">XSD file path which has to be copied</param>
		/// <returns>OMError object that represents error raised while Copy the XSD file , 
		/// if no error occured, null will be returned./returns>
		public OMError CopyXSD(string TypeName, string FieldName, string SourceXSDPath) 
		{		
			OMError						ErrObj								= null;
			StringBuilder				DestinationDirectoryPath			= null;
			StringBuilder				DestFlPath							= null;
			try
			{
				// The source must exist before anything is done. Otherwise an XMLFSM4 error is
				// returned.
				if(WAManager.IsFileExists(SourceXSDPath))
				{
					DestinationDirectoryPath= new StringBuilder();
					DestinationDirectoryPath = GetApplicationPath();
					if (DestinationDirectoryPath != null && DestinationDirectoryPath.Length > 0)
					{
						DestFlPath = new StringBuilder();
						// The schema file name is TYPE_FIELD.xsd, both upper-cased. For example,
						// Order and Notes give ORDER_NOTES.xsd.
						DestFlPath.AppendFormat(@"{0}\{1}_{2}.xsd", DestinationDirectoryPath.ToString(), TypeName.Trim().ToUpper(), FieldName.Trim().ToUpper());
						EnsureInsideFolder(DestinationDirectoryPath.ToString(), DestFlPath.ToString());
						if(SourceXSDPath != null && SourceXSDPath.Length > 0)
						{
							if (!WAManager.IsFolderExists(DestinationDirectoryPath.ToString()))
							{
								ErrObj = WAManager.CreateFolder(DestinationDirectoryPath.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
							// An existing schema is deleted before copying, so CopyFile never
							// meets an existing target.
							if (WAManager.IsFileExists(DestFlPath.ToString()))
							{
								ErrObj = WAManager.DeleteFile(DestFlPath.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
							ErrObj = WAManager.CopyFile(SourceXSDPath, DestFlPath.ToString());
							if (ErrObj != null)
							{
								return ErrObj;
							}
						}
						else
						{
							if (WAManager.IsFileExists(DestFlPath.ToString()))
							{
								ErrObj = WAManager.DeleteFile(DestFlPath.ToString());
								if (ErrObj != null)
								{
									return ErrObj;
								}
							}
						}
					}
				}
				else
					ErrObj = new OMError(OMErrorCodes.XMLFSM4 , "Invalid Source XSD File Path" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, null, null);
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM4 , "Copy XSD File Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method Retrieves XSD File for the specified type and field
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to Retrieve XSD.</param>
		/// <param name="FieldName">The name of BDO/Form field for which we are going to Retrieve XSD.</param>
		/// <param name="XSDFilePath">Retrived XSD file path.</param>
		/// <returns>OMError object that represents error raised while Retrieving the XSD file , 
		/// if no error occured, null will be returned./returns>
		public OMError RetrieveXSDPath(string TypeName, string FieldName, out string XSDFilePath) 
		{		
			OMError						ErrObj								= null;
			StringBuilder				DestinationDirectoryPath			= null;
			XSDFilePath													= null;
			try
			{
				DestinationDirectoryPath= new StringBuilder();
				TypeName = TypeName.Trim().ToUpper();
				FieldName = FieldName.Trim().ToUpper();
				DestinationDirectoryPath = GetApplicationPath();
				if (DestinationDirectoryPath != null && DestinationDirectoryPath.Length > 0)
				{
					// The folder path is kept before the file name is appended, so the check
					// compares the file against its folder.
					string xsdFolder = DestinationDirectoryPath.ToString();
					DestinationDirectoryPath.AppendFormat(@"\{0}_{1}.xsd", TypeName, FieldName);
					EnsureInsideFolder(xsdFolder, DestinationDirectoryPath.ToString());
					// XSDFilePath stays null when the schema file does not exist. This is not
					// reported as an error.
					if (WAManager.IsFileExists(DestinationDirectoryPath.ToString()))
					{
						XSDFilePath = DestinationDirectoryPath.ToString();
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM5 , "Retrieve XSD File Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}

		/// <summary>
		/// This method deletes the XSD file as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XSD.</param>
		/// <param name="FieldName">The name of the BDO/Form field for which we are going to delete XSD.</param>
		/// <returns>OMError object that represents error raised while deleting XSD file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXSD(string TypeName, string FieldName)
		{		
			OMError						ErrObj								= null;
			StringBuilder				DestinationDirectoryPath			= null;
			try
			{
				TypeName = TypeName.Trim().ToUpper();
				FieldName = FieldName.Trim().ToUpper();
				DestinationDirectoryPath= new StringBuilder();
				DestinationDirectoryPath = GetApplicationPath();
				if (DestinationDirectoryPath != null && DestinationDirectoryPath.Length > 0)
				{
					string xsdFolder = DestinationDirectoryPath.ToString();
					DestinationDirectoryPath.AppendFormat(@"\{0}_{1}.xsd", TypeName, FieldName);
					EnsureInsideFolder(xsdFolder, DestinationDirectoryPath.ToString());
					if (WAManager.IsFileExists(DestinationDirectoryPath.ToString()))
					{
						ErrObj = WAManager.DeleteFile(DestinationDirectoryPath.ToString());
						if (ErrObj != null)
						{
							return ErrObj;
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12 , "XSD Deletion Failed" , OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}
		
		/// <summary>
		/// This method deletes the XSD file as specified in the parameters of the method.<BR></BR>
		/// </summary>
		/// <param name="TypeName">The type of object for which we are going to delete XSD.</param>
		/// <param name="ArrFieldName">list of Field Names</param>
		/// <returns>OMError object that represents error raised while deleting XSD file, 
		/// if no error occured, null will be returned./returns>
		public OMError DeleteXSD(string TypeName, string[] ArrFieldName)
		{		
			OMError						ErrObj								= null;
			StringBuilder				DestinationDirectoryPath			= null;
			StringBuilder				DestinationDirectoryPathTemp		= null;
			try
			{
				DestinationDirectoryPathTemp= new StringBuilder();
				DestinationDirectoryPath= new StringBuilder();
				DestinationDirectoryPathTemp = GetApplicationPath();
				if (DestinationDirectoryPathTemp != null && DestinationDirectoryPathTemp.Length > 0)
				{
					TypeName = TypeName.Trim().ToUpper();
					for (int i=0; i < ArrFieldName.Length; i++)
					{
						// The builder is cleared for each field so the paths do not run together.
						DestinationDirectoryPath.Remove(0, DestinationDirectoryPath.Length);
						DestinationDirectoryPath.AppendFormat(@"{0}\{1}_{2}.xsd", DestinationDirectoryPathTemp ,TypeName, ArrFieldName[i].Trim().ToUpper());
						EnsureInsideFolder(DestinationDirectoryPathTemp.ToString(), DestinationDirectoryPath.ToString());
						if (WAManager.IsFileExists(DestinationDirectoryPath.ToString()))
						{
							ErrObj = WAManager.DeleteFile(DestinationDirectoryPath.ToString());
							if (ErrObj != null)
							{
								// Returning here leaves the schema files of earlier fields
								// deleted, with no shadow copy or log row, so this cannot be
								// rolled back.
								return ErrObj;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrObj = new OMError(OMErrorCodes.XMLFSM12, "XSD Deletion Failed", OMErrorObjectType.Welbeza_XMLManager, "XML Manager", OMErrorType.SoftwareError, ex, null);
			}
			return ErrObj;
		}
		#endregion IXMLRepository Members

		/// <summary>
		/// This method returns the XML File DIrectory Path
		/// </summary>
		/// <param name="TypeName">The type of BDO/Form Name</param>
		/// <param name="DirectoryPath">XML File Directory Path</param>
		private void GetXMLFileDirectoryPath(string TypeName, out StringBuilder DirectoryPath) 
		{
			XmlDocument					XmlDoc				= null;
			XmlNode                     XmlNode				= null;
			StringBuilder				FlPath				= null;
			string						BasePath			= null;
			DirectoryPath							= new StringBuilder();
			
			try
			{
				string installPath = RegistrySettings.ReadValue("SOFTWARE\\WELBEZA", "Installed Path");
				FlPath = new StringBuilder();
				FlPath.AppendFormat(@"{0}", ALCommon.GetTenantXMLPath(base.TenantName));
				XmlDoc = new XmlDocument();
				XmlDoc.Load(FlPath.ToString());
				// When the mount point node is missing or empty, DirectoryPath stays empty. Every
				// caller checks for an empty path and then does nothing, returning null.
				XmlNode = XmlDoc.SelectSingleNode("CONFIGURATION/XMLFILESYSTEM/XMLMOUNTPOINT");
				if (XmlNode != null)
				{
					BasePath = XmlNode.InnerText;
				}
				XmlNode = null;
				if (BasePath != null && BasePath.Length > 0)
				{
					BasePath = BasePath.Trim();
					TypeName = TypeName.Trim().ToUpper();
					DirectoryPath.AppendFormat(@"{0}\{1}", BasePath, TypeName);
					// Checks that the type name stays directly under the mount point and cannot
					// climb out of it.
					EnsureInsideFolder(BasePath, DirectoryPath.ToString());
				}
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// This method returns the XML File DIrectory Path
		/// </summary>
		/// <param name="TypeName">The type of BDO/Form Name</param>
		/// <param name="bCreateFolder">To Create folder if not created.</param>
		/// <param name="DirectoryPath">XML File Directory Path</param>
		/// <returns>OMError object that represents error raised while getting XML File Directory.
		/// if no error occured, null will be returned.</returns>
		private OMError GetXMLFileDirectoryPathForShadowFolder(string TypeName, bool bCreateFolder, out StringBuilder DirectoryPath) 
		{
			OMError						ErrObj				= null;
			XmlDocument					XmlDoc				= null;
			XmlNode                     XmlNode				= null;
			StringBuilder				FlPath				= null;
			string						BasePath			= null;
			TypeName								= TypeName.Trim().ToUpper();
			DirectoryPath							= new StringBuilder();
			
			try
			{
				string installPath = RegistrySettings.ReadValue("SOFTWARE\\WELBEZA", "Installed Path");
				FlPath = new StringBuilder();

				FlPath.AppendFormat(@"{0}", ALCommon.GetTenantXMLPath(base.TenantName));
				XmlDoc = new XmlDocument();
				XmlDoc.Load(FlPath.ToString());
				XmlNode = XmlDoc.SelectSingleNode("CONFIGURATION/XMLFILESYSTEM/XMLMOUNTPOINT");
				if (XmlNode != null)
				{
					BasePath = XmlNode.InnerText;
				}
				XmlNode = null;
				if (BasePath != null && BasePath.Length > 0)
				{
					BasePath = BasePath.Trim();
					TypeName = TypeName.Trim().ToUpper();
					// The shadow tree is MOUNT\SHADOW_FOLDER\TransactionID\TYPE, so every file
					// moved within one transaction shares one folder that commit or rollback can
					// delete as a whole.
					DirectoryPath.AppendFormat(@"{0}\{1}", BasePath, SHADOW_FOLDER);
					// With bCreateFolder false, only the path is built and no folder is created.
					// Save uses this for a create, which keeps no shadow copy.
					if(bCreateFolder && !WAManager.IsFolderExists(DirectoryPath.ToString()))
					{
						ErrObj = WAManager.CreateFolder(DirectoryPath.ToString());
						if(ErrObj != null)
							return ErrObj;
					}
					DirectoryPath.AppendFormat(@"\{0}", TransactionID);
					if(bCreateFolder && !WAManager.IsFolderExists(DirectoryPath.ToString()))
					{
						ErrObj = WAManager.CreateFolder(DirectoryPath.ToString());
						if(ErrObj != null)
							return ErrObj;
					}
					// The transaction folder is captured before the type name is added so the
					// check below keeps the type segment from leaving
					// MOUNT\SHADOW_FOLDER\TransactionID.
					string transactionFolder = DirectoryPath.ToString();
					DirectoryPath.AppendFormat(@"\{0}", TypeName);
					EnsureInsideFolder(transactionFolder, DirectoryPath.ToString());
					if(bCreateFolder && !WAManager.IsFolderExists(DirectoryPath.ToString()))
					{
						ErrObj = WAManager.CreateFolder(DirectoryPath.ToString());
						if(ErrObj != null)
							return ErrObj;
					}
				}
				return ErrObj;	
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// Gets the application path.
		/// </summary>
		private StringBuilder GetApplicationPath()
		{
			string      RegSettings  = null;
			StringBuilder		ApplicationPath  = null;
			try
			{
				ApplicationPath = new StringBuilder();
				RegSettings = RegistrySettings.ReadValue("SOFTWARE\\WELBEZA", "Installed Path");
				// No separator is inserted here, so the registry value must end with a backslash.
				// For example, C:\App\ gives C:\App\CONFIGURATION\XSD\TYPE.
				ApplicationPath.AppendFormat(@"{0}CONFIGURATION\XSD\TYPE", RegSettings);
				return ApplicationPath;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// Ensures that the given path lies below the given base folder.
		/// </summary>
		/// <param name="BaseFolder">Base folder</param>
		/// <param name="TargetPath">Path to be checked</param>
		private static void EnsureInsideFolder(string BaseFolder, string TargetPath)
		{
			// A separator is appended to the base path so that a sibling with a longer name does
			// not pass. For example, C:\A\B\ does not match C:\A\BC\x.xml, whereas a plain prefix
			// test on C:\A\B would match. The comparison ignores case because the type names
			// are upper-cased elsewhere.
			string baseFull = Path.GetFullPath(BaseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// GetFullPath resolves ".." segments first, so a name such as ..\OTHER is judged by
			// where it really points. A path equal to the base folder itself fails, because the
			// base always carries the trailing separator.
			if (!Path.GetFullPath(TargetPath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Path is outside of its base folder: " + TargetPath);
			}
		}

		/// <summary>
		/// To populate the Context object used for logging
		/// </summary>
		/// <param name="MethodName">Name of the calling method</param>
		/// <param name="ErrObj">Error to be logged</param>
		/// <param name="LogNodes">Durable log nodes</param>
		/// <returns>Context object.</returns>
		private Context PopulateContextObjectForLogging(string MethodName, OMError ErrObj, XmlNodeList LogNodes)
		{
			StringBuilder LogInfo = new StringBuilder(100);
			StringBuilder LogID = new StringBuilder(50);
			LogInfo.AppendFormat("<ADDITIONALINFO>\r\n" +
								"<THREADID>{0}</THREADID>\r\n" +
								"<TRANSACTIONID>{1}</TRANSACTIONID>\r\n" +
								"<APINAME>{2}</APINAME>",
								Thread.CurrentThread.ManagedThreadId.ToString(),
								TransactionID,
								MethodName);
			// All LOGIDs of the transaction are joined with commas into one field, so a folder
			// error can be matched to every entry it touched.
			foreach(XmlNode NodeObj in LogNodes)
			{
				if(LogID.Length == 0)
					LogID.Append(NodeObj.SelectSingleNode("LOGID").InnerText);
				else
					LogID.Append(", " + NodeObj.SelectSingleNode("LOGID").InnerText);
			}
			LogInfo.Append("<LOGID>" + LogID.ToString() + "</LOGID>");
			if(ErrObj != null)
				LogInfo.Append("<ERRORDETAILS>" +  ErrObj.Serialize() + "</ERRORDETAILS>");
			LogInfo.Append("</ADDITIONALINFO>");
			return new Context(base.UserID, base.SessionID, base.TenantName, string.Empty, LogInfo.ToString());
		}

		/// <summary>
		/// To form Durable Log XML
		/// </summary>
		/// <param name="TransactionID">Transaction Id</param>
		/// <param name="Operation">Operation</param>
		/// <param name="ParameterXML">ParameterXML</param>
		/// <param name="Status">Status</param>
		/// <param name="DurableLogXML">Durable Log XML</param>
		/// <returns>OMError object.</returns>
		private OMError FormDurableLogXML(ulong TransactionID, string Operation, string ParameterXML, string Status, out string DurableLogXML)
		{
			StringBuilder	DurableLogXMLFields		= null;
			OMError			ErrObj					= null;
			try
			{
				DurableLogXMLFields = new StringBuilder();
				DurableLogXMLFields.Append("<INPUTXML>");
				DurableLogXMLFields.AppendFormat("<TRANSACTIONID>{0}</TRANSACTIONID>", TransactionID);
				DurableLogXMLFields.AppendFormat("<OPERATION>{0}</OPERATION>", Operation);
				DurableLogXMLFields.AppendFormat("<PARAMETERINFO>{0}</PARAMETERINFO>", ParameterXML);
				// ONMEDIASERVER is always FALSE, and ISXMLOPERATION is always 1 for rows written
				// here. ReadDurableLog selects rows by that flag.
				DurableLogXMLFields.AppendFormat("<ONMEDIASERVER>{0}</ONMEDIASERVER>", "FALSE");
				DurableLogXMLFields.AppendFormat("<STATUS>{0}</STATUS>", Status);
				DurableLogXMLFields.Append("<ISXMLOPERATION>1</ISXMLOPERATION>");
				// The creation time is local server time, split into separate fields.
				DurableLogXMLFields.AppendFormat("<CREATEDON> \r\n" +
												"<YEAR>{0}</YEAR> \r\n" +
												"<MONTH>{1}</MONTH> \r\n" +
												"<DAY>{2}</DAY> \r\n" +
												"<HOUR>{3}</HOUR> \r\n" +
												"<MINUTE>{4}</MINUTE> \r\n" +
												"<SECOND>{5}</SECOND> \r\n" +
												"</CREATEDON>", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
				DurableLogXMLFields.Append("</INPUTXML>");
				DurableLogXML = DurableLogXMLFields.ToString();
				ErrObj = null;
			}
			catch (Exception)
			{
				throw;
			}
			return ErrObj;
		}

		/// <summary>
		/// To form Parameter XML
		/// </summary>
		/// <param name="Parameters">Parameters</param>
		/// <param name="ParameterXML">Output PArameter XML</param>
		/// <returns>OMError object.</returns>
		private OMError FormPamareterXML(StringCollection Parameters, out string ParameterXML)
		{
			StringBuilder	ParametersInfo		= null;
			OMError			ErrObj				= null;
			string			sParameter			= null;
			try
			{
				ParametersInfo = new StringBuilder();
				ParametersInfo.Append("<PARAMETERS>");
				// Each path becomes one PARAM in the order added. Readers use the position: index
				// 0 is the live path and index 1 is the shadow path.
				foreach(string Parameter in Parameters)
				{
					sParameter = ALCommon.TrimAndReplaceSpecialChars(Parameter);
					ParametersInfo.AppendFormat("<PARAM>{0}</PARAM>", sParameter);
				}
				ParametersInfo.Append("</PARAMETERS>");
				ParameterXML = ParametersInfo.ToString();
				ErrObj = null;
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
			return ErrObj;
		}

		/// <summary>
		/// To Commit XMl Operations
		/// </summary>
		/// <returns>OMError object.</returns>
		public OMError CommitXMLOperations()
		{
			OMError			ErrObj				= null;
			string			DurableLogXML		= null;
			XmlDocument		XmlDoc              = null; //XML doc
			XmlNodeList     LogNodes			= null; //Save the LOG node list in the XMl doc
			
			try
			{
				XmlDoc = new XmlDocument( );
				ErrObj = ReadDurableLog(TransactionID, ref DurableLogXML);
				if(DurableLogXML != null && ErrObj == null)
				{
					XmlDoc.LoadXml(DurableLogXML);
					LogNodes = XmlDoc.SelectNodes("//LOG");
					ErrObj = CommitOperations(LogNodes);
				}
				return ErrObj;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// To Rollback XMl Operations
		/// </summary>
		/// <returns>OMError object.</returns>
		public OMError RollbackXMLOperations()
		{
			OMError			ErrObj				= null;
			string			DurableLogXML		= null;
			XmlDocument		XmlDoc              = null; //XML doc
			XmlNodeList     LogNodes			= null; //Save the LOG node list in the XMl doc
			
			try
			{
				XmlDoc = new XmlDocument( );
				ErrObj = ReadDurableLog(TransactionID, ref DurableLogXML);
				if(DurableLogXML != null && ErrObj == null)
				{
					XmlDoc.LoadXml(DurableLogXML);
					LogNodes = XmlDoc.SelectNodes("//LOG");
					ErrObj = RollBackOperations(LogNodes);
				}
				return ErrObj;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// Hanldes the In Doubt Transactions
		/// </summary>
		/// <returns>OMError object.</returns>
		public OMError HandleInDoubtTransactions(string strInfo)
		{
			OMError			ErrObj				= null;
			string			DurableLogXML		= null;
			XmlDocument		XmlDoc              = null; //XML doc
			XmlNodeList     LogNodes			= null; //Save the LOG node list in the XMl doc

			try
			{
				XmlDoc = new XmlDocument( );
				// The error from reading the log is not checked here. A failed read leaves
				// DurableLogXML null, so no entries are processed and null is returned.
				ReadDurableLog(TransactionID, ref DurableLogXML);
				if (DurableLogXML != null)
				{
					XmlDoc.LoadXml(DurableLogXML);
					LogNodes = XmlDoc.SelectNodes("//LOG");
					ErrObj = ExecuteInDoubtTransactions(LogNodes, strInfo);
				}
				return ErrObj;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// Reads the XML operation entries of the durable log for the transaction
		/// </summary>
		/// <returns>OMError object.</returns>
		private OMError ReadDurableLog(ulong TransactionID, ref string DurableLogXML)
		{
			OMError			ErrObj				= null;
			DurableLogXML						= null;
			try
			{
				// Only rows of this transaction with ISXMLOPERATION set to 1 are read. This
				// matches the flag FormDurableLogXML writes, so log rows written by other managers
				// are left alone.
				if((ErrObj = m_DataManager.DataProvider.AddClause("TRANSACTIONID", OMFieldDataType.LongType, OMOperator.Equals, TransactionID.ToString(), OMConjunction.And)) == null)
				{
					if((ErrObj = m_DataManager.DataProvider.AddClause("ISXMLOPERATION", OMFieldDataType.IntegerType, OMOperator.Equals, "1", OMConjunction.Last)) == null)
					{
						// The log is read through m_DataManager, while entries are written and
						// updated through LOGDMObj. Both come from Init, so Init must run before
						// any commit, rollback or recovery.
						if((ErrObj = m_DataManager.DataProvider.ReadAllRecordEx("LOG", "ALFS_DURABLELOG",null , ref DurableLogXML)) != null)
						{
							return ErrObj;
						}
					}
				}
				return null;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// To Commit Operations
		/// </summary>
		/// <param name="LogNodes">DurableLog Xml Nodes</param>
		/// <returns>OMError object.</returns>
		private OMError CommitOperations(XmlNodeList LogNodes)
		{
			OMError				ErrObj				= null;
			string				Operation			= null;
			XmlNodeList     	ParameterNodes		= null; //Save the PARAM node list in the XMl doc of Prameters
			bool				Commit				= false;
			StringCollection    ShadowDir = new StringCollection();
			string				currDir				= null;
			string				ApiName				= null;
			Context				controlData			= null;
			try
			{
				foreach( XmlNode log in LogNodes)
				{
					Commit		= false;
					Operation	= log.SelectSingleNode("OPERATION").InnerText;
					switch(Operation.ToUpper())
					{
						case "DELETEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							// For a delete or an update, committing only removes the shadow copy
							// kept for rollback. The live file already holds the new state, or is
							// already gone.
							ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
							if(ErrObj != null)
								return ErrObj;
							Commit		= true;
							// PARAM[1] is the shadow copy, laid out as
							// MOUNT\SHADOW_FOLDER\TransactionID\TYPE\ObjectID\FIELD.xml. Three
							// cuts at the last backslash strip FIELD.xml, ObjectID and TYPE,
							// leaving the transaction folder. For example,
							// D:\X\SHADOW_FOLDER\42\ORDER\7\NOTES.xml becomes
							// D:\X\SHADOW_FOLDER\42. That folder is deleted once after the loop.
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							break; 
						}
						case "UPDATEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
							if(ErrObj != null)
								return ErrObj;
							Commit		= true;
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							break;
						}
						// A create keeps no shadow copy, so committing only marks the log entry.
						case "CREATEFILE":
						{
							Commit		= true;
							break;
						}
						// No method in this class logs MOVEFILE or COPYFILE. These entries are
						// only marked as committed, and nothing is done to the files.
						case "MOVEFILE":
						{
							Commit		= true;
							break;
						}
						case "COPYFILE":
						{
							Commit = true;
							break;
						}
					}
					// The status is updated per entry as soon as its file work succeeds. If a
					// later entry fails, the earlier entries stay COMMITED while the rest stay
					// PREPARED.
					if(Commit)
					{
						if((ErrObj = UpdateDurableLogStatus(log.SelectSingleNode("LOGID").InnerText, "COMMITED", string.Empty)) != null)
						{
							return ErrObj;
						}
					}
				}

				// Transaction folders are deleted only after every entry has been handled, so no
				// shadow copy is removed while a later entry may still need it.
				foreach (string Folder in ShadowDir)
				{
					ErrObj = WAManager.DeleteFolder(Folder, true);
					if(ErrObj != null)
					{
						ApiName = "Welbeza.XMLManager.CommitOperations()";
						controlData = PopulateContextObjectForLogging(ApiName, ErrObj, LogNodes);
						Welbeza.IOProxy.SASMOMDirectory.WriteLog(Folder, controlData);
						if(ErrObj != null)
						{
							// An InDoubt error from deleting the folder is logged and ignored. Any
							// other error type is returned after being logged.
							if(ErrObj.ErrorType != OMErrorType.InDoubt)
								return ErrObj;
						}
					}
				}

				return null;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}			
		}

		/// <summary>
		/// To RollBack Document Operations
		/// </summary>
		/// <param name="LogNodes">DurableLog Xml Nodes</param>
		/// <returns>OMError object.</returns>
		private OMError RollBackOperations(XmlNodeList LogNodes)
		{
			OMError				ErrObj				= null;
			string				Operation			= null;
			XmlNodeList     	ParameterNodes		= null; //Save the PARAM node list in the XMl doc
			bool				Rollback			= false;
			StringCollection    ShadowDir = new StringCollection();
			string				currDir				= null;
			string				ApiName				= null;
			Context				controlData			= null;
			try
			{
				foreach( XmlNode log in LogNodes)
				{
					Rollback	= false;
					Operation	= log.SelectSingleNode("OPERATION").InnerText;
					switch(Operation.ToUpper())
					{
						// A create is undone by deleting the new live file, which is PARAM[0], the
						// only parameter a create logs. If the file is already missing, the entry
						// is still marked as rolled back.
						case "CREATEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							if(WAManager.IsFileExists(ParameterNodes[0].InnerText))
							{
								ErrObj = WAManager.DeleteFile(ParameterNodes[0].InnerText);
								if(ErrObj != null)
									return ErrObj;
							}
							Rollback	= true;
							break; 
						}
						case "UPDATEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							if(WAManager.IsFileExists(ParameterNodes[1].InnerText))
							{
								// The old content is copied back over the live file before the
								// shadow copy is deleted. A failure between the two steps leaves
								// the shadow copy in place for another attempt.
								ErrObj = WAManager.CopyFile(ParameterNodes[1].InnerText, ParameterNodes[0].InnerText);
								if(ErrObj != null)
									return ErrObj;
								ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
								if(ErrObj != null)
									return ErrObj;
							}
							Rollback	= true;
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							break;
						}						
						case "DELETEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							// If the shadow copy is gone, nothing is restored, but the entry is
							// still marked as rolled back.
							if(WAManager.IsFileExists(ParameterNodes[1].InnerText))
							{
								//create sector folder if not there
								string sourcePath = ParameterNodes[0].InnerText;
								// PARAM[0] is MOUNT\TYPE\ObjectID\FIELD.xml. The first cut gives
								// the object folder and the second gives the type folder. The type
								// folder is created first because DeleteXML(TypeName) and
								// DeleteXML(TypeName, ObjectID) remove these folders entirely.
								sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOf(@"\"));
								string sectorPath = sourcePath;
								sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOf(@"\"));
								string orgSectorPath = sourcePath;
								if(!WAManager.IsFolderExists(orgSectorPath))
									ErrObj = WAManager.CreateFolder(orgSectorPath);
								// ErrObj is null on entry to this case, so this check only sees an
								// error from the CreateFolder call just above.
								if(ErrObj != null)
									return ErrObj;
								//create org folder if not there
								if(!WAManager.IsFolderExists(sectorPath))
									ErrObj = WAManager.CreateFolder(sectorPath);
								if(ErrObj != null)
									return ErrObj;
			
								//now copy the attachment files to org directory
								ErrObj = WAManager.CopyFile(ParameterNodes[1].InnerText, ParameterNodes[0].InnerText);
								if(ErrObj != null)
									return ErrObj;
								//attachment copy successful, delete from shadow folder (ftmp)
								ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
								if(ErrObj != null)
									return ErrObj;
								
							}
							Rollback	= true;
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							break;
						}
					}
					if(Rollback)
					{
						if((ErrObj = UpdateDurableLogStatus(log.SelectSingleNode("LOGID").InnerText, "ROLLEDBACK", string.Empty)) != null)
						{
							return ErrObj;
						}
					}
				}
				foreach (string Folder in ShadowDir)
				{
					ErrObj = WAManager.DeleteFolder(Folder, true);
					if(ErrObj != null)
					{
						ApiName = "Welbeza.XMLManager.RollBackOperations()";
						controlData = PopulateContextObjectForLogging(ApiName, ErrObj, LogNodes);
						Welbeza.IOProxy.SASMOMDirectory.WriteLog(Folder, controlData);
						if(ErrObj != null)
						{
							if(ErrObj.ErrorType != OMErrorType.InDoubt)
								return ErrObj;
						}
					}
				}
				return null;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// To Execute InDoubt Transactions
		/// </summary>
		/// <param name="LogNodes">DurableLog Xml Nodes</param>
		/// <returns>OMError object.</returns>
		private OMError ExecuteInDoubtTransactions(XmlNodeList LogNodes, string strInfo)
		{
			OMError				ErrObj				= null;
			string				Operation			= null;
			StringCollection	Parameters			= null;
			XmlNodeList     	ParameterNodes		= null; //Save the PARAM node list in the XMl doc
			bool				Rollback			= false;
			StringCollection    ShadowDir = new StringCollection();
			string				currDir				= null;
			string				ApiName				= null;
			Context				controlData			= null;
			string				logStatus			= string.Empty;
			try
			{
				Parameters = new StringCollection();
				foreach( XmlNode log in LogNodes)
				{
					Rollback = false;
					Parameters.Clear();
					Operation	= log.SelectSingleNode("OPERATION").InnerText;
					switch(Operation.ToUpper())
					{
						case "DELETEFILE":
						{
							// Recovery completes a delete as a rollback: the file is restored only
							// when the live file is missing and the shadow copy still exists. The
							// entry is always recorded as ROLLEDBACK.
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							logStatus = "ROLLEDBACK";
							if(!WAManager.IsFileExists(ParameterNodes[0].InnerText) && WAManager.IsFileExists(ParameterNodes[1].InnerText))
							{
								//create sector folder if not there
								string sourcePath = ParameterNodes[0].InnerText;
								sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOf(@"\"));
								string sectorPath = sourcePath;
								sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOf(@"\"));
								string orgSectorPath = sourcePath;
								if(!WAManager.IsFolderExists(orgSectorPath))
									ErrObj = WAManager.CreateFolder(orgSectorPath);
								if(ErrObj != null)
									return ErrObj;
								//create org folder if not there
								if(!WAManager.IsFolderExists(sectorPath))
									ErrObj = WAManager.CreateFolder(sectorPath);
								if(ErrObj != null)
									return ErrObj;
			
								//now copy the attachment files to org directory
								ErrObj = WAManager.CopyFile(ParameterNodes[1].InnerText, ParameterNodes[0].InnerText);
								if(ErrObj != null)
									return ErrObj;
								//attachment copy successful, delete from shadow folder (ftmp)
								ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
								if(ErrObj != null)
									return ErrObj;
							}
							Rollback	= true;
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							break;
						}
						case "UPDATEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							// For an interrupted update, the new live content is kept and only the
							// shadow copy is dropped, so the entry is recorded as COMMITED.
							ErrObj = WAManager.DeleteFile(ParameterNodes[1].InnerText);
							if(ErrObj != null)
								return ErrObj;
							Rollback	= true;
							currDir		= ParameterNodes[1].InnerText;
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							currDir		= currDir.Substring(0, currDir.LastIndexOf(@"\"));
							if(!ShadowDir.Contains(currDir))
								ShadowDir.Add(currDir);
							logStatus	= "COMMITED";
							break;
						}
						// An interrupted create keeps whatever live file was written, and the
						// entry is recorded as COMMITED without touching any files.
						case "CREATEFILE":
						{
							ParameterNodes = log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
							logStatus	= "COMMITED";
							Rollback	= true;
							break;
						}
					}
					// strInfo is stored in MOREINFO of each updated entry, so the recovery reason
					// stays with the log record.
					if(Rollback)
					{
						if((ErrObj = UpdateDurableLogStatus(log.SelectSingleNode("LOGID").InnerText, logStatus, strInfo)) != null)
						{
							return ErrObj;
						}
					}
				}
				foreach (string Folder in ShadowDir)
				{
					ErrObj = WAManager.DeleteFolder(Folder, true);
					if(ErrObj != null)
					{
						ApiName = "Welbeza.XMLManager.ExecuteInDoubtTransactions()";
						controlData = PopulateContextObjectForLogging(ApiName, ErrObj, LogNodes);
						Welbeza.IOProxy.SASMOMDirectory.WriteLog(Folder, controlData);
						if(ErrObj != null)
						{
							if(ErrObj.ErrorType != OMErrorType.InDoubt)
								return ErrObj;
						}
					}
				}
				return null;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// To Update Status in Durable Log
		/// </summary>
		/// <param name="LogId">Log Id</param>
		/// <param name="Status">Status</param>
		/// <returns>OMError object.</returns>
		private OMError UpdateDurableLogStatus(string LogId, string Status, string strInfo)
		{
			OMError				ErrObj				= null;
			try
			{
				string		DurableLogXML		= string.Empty;
				FormDurableLogXMLForUpdate(Status, strInfo, out DurableLogXML);
				// The LOGID clause limits the update to a single log row. If adding the clause
				// fails, that error is returned without updating.
				if((ErrObj = LOGDMObj.DataProvider.AddClause("LOGID", OMFieldDataType.LongType , OMOperator.Equals , LogId , OMConjunction.Last))==null)
				{
					if((ErrObj = LOGDMObj.DataProvider.UpdateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
					{
						ErrObj.TransactionId = TransactionID.ToString();
						return ErrObj;
					}
				}
				return null;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// To Form log input xml 
		/// </summary>
		/// <param name="Status">Status</param>
		/// <param name="DurableLogXML">OutPut Durable Log XML</param>
		/// <returns>OMError Object</returns>
		private OMError FormDurableLogXMLForUpdate(string Status, string strInfo, out string DurableLogXML)
		{
			StringBuilder	DurableLogXMLFields		= null;
			OMError			ErrObj					= null;
			try
			{
				DurableLogXMLFields = new StringBuilder();
				DurableLogXMLFields.Append("<INPUTXML>");
				DurableLogXMLFields.AppendFormat("<STATUS>{0}</STATUS>", Status);
				// MOREINFO is empty for ordinary commit and rollback, and carries strInfo only
				// during recovery.
				DurableLogXMLFields.AppendFormat("<MOREINFO>{0}</MOREINFO>", strInfo);
				DurableLogXMLFields.AppendFormat("<MODIFIEDON> \r\n" +
					"<YEAR>{0}</YEAR> \r\n" +
					"<MONTH>{1}</MONTH> \r\n" +
					"<DAY>{2}</DAY> \r\n" +
					"<HOUR>{3}</HOUR> \r\n" +
					"<MINUTE>{4}</MINUTE> \r\n" +
					"<SECOND>{5}</SECOND> \r\n" +
					"</MODIFIEDON>", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
				DurableLogXMLFields.Append("</INPUTXML>");
				DurableLogXML = DurableLogXMLFields.ToString();
				ErrObj = null;
			}
			catch (Exception)
			{
				throw;
			}
			return ErrObj;
		}
	}
	#endregion
}
