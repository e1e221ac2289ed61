using System;
using Microsoft.Win32;


namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for RegistrySettings.
	/// Exposes static methods for reading string values from Registry.
	/// No exposure for Writing to registry as of now!
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public class RegistrySettings
	{
		private static readonly object m_ReadLock = new object();

		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Reads a string value from registry from a specified key.
		/// By default, assumes value to be residing in LocalMachine. 
		/// (Else use the overloaded version).
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		/// <span class='code_keyword'>&lt;param</span> name="key"<span class='code_keyword'>&gt;</span>The path of the registry key where value is located<span class='code_keyword'>&lt;/param&gt;</span>
		/// <span class='code_keyword'>&lt;param</span> name="stringKey"<span class='code_keyword'>&gt;</span>Key Name. If the key is folder, then the key name would 
		/// refers to value inside it<span class='code_keyword'>&lt;/param&gt;</span>
		/// <span class='code_keyword'>&lt;returns&gt;</span>Retrived string value<span class='code_keyword'>&lt;/returns&gt;</span>
		public static string ReadValue(string Key, string StringKey)
		{
			string Value = null;
			try
			{
				// The two-argument overload always reads under HKEY_LOCAL_MACHINE. One read at a time: Mono's
				// registry loses a key's values when one thread closes the key while another opens it.
				lock (m_ReadLock)
				{
					Value = ReadValue(Key, StringKey, RegistryHive.LocalMachine);
				}
			}
			catch(System.Exception e)
			{throw e;}
			return Value ;
		}

		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Reads a string value from registry from a specified key.
		/// Using the overloaded version one can read from LocalMachine, LocalUser etc,
		/// (Nice way to give various enviroment/user settings).
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		/// <span class='code_keyword'>&lt;param</span> name="key"<span class='code_keyword'>&gt;</span>The path of the registry key where value is located<span class='code_keyword'>&lt;/param&gt;</span>
		/// <span class='code_keyword'>&lt;param</span> name="stringKey"<span class='code_keyword'>&gt;</span>Key Name. If the key is folder, then the key name would 
		/// refers to value inside it.<span class='code_keyword'>&lt;/param&gt;</span>
		/// <span class='code_keyword'>&lt;param</span> name="hive"<span class='code_keyword'>&gt;</span>Where in Registry hierarchy to look into E.g: HKEYLocalMachine<span class='code_keyword'>&lt;/param&gt;</span>
		/// <span class='code_keyword'>&lt;returns&gt;</span>Retrived string value.<span class='code_keyword'>&lt;/returns&gt;</span>
		public static string ReadValue(string Key, string StringKey, RegistryHive Hive)
		{	
			//Opening the required key
			RegistryKey regKey = null;
			string ReturnValue = null;
			object regValue = null;
			try
			{
				// A hive not listed here leaves regKey null and is reported as a path that was not
				// found.
				switch(Hive)
				{
					case RegistryHive.ClassesRoot:
						regKey = Registry.ClassesRoot.OpenSubKey(Key);
						break;
					
					case RegistryHive.CurrentConfig:
						regKey = Registry.CurrentConfig.OpenSubKey(Key);
						break;
					
					case RegistryHive.CurrentUser:
						regKey = Registry.CurrentUser.OpenSubKey(Key);
						break;
					
					case RegistryHive.DynData:
						regKey = Registry.DynData.OpenSubKey(Key);
						break;
					
					case RegistryHive.LocalMachine:
						regKey = Registry.LocalMachine.OpenSubKey(Key);
						break;

					case RegistryHive.PerformanceData:
						regKey = Registry.PerformanceData.OpenSubKey(Key);
						break;
	
					case RegistryHive.Users:
						regKey = Registry.Users.OpenSubKey(Key);
						break;
				}

				if(regKey == null)
				{
					//Requested registry path cannot be found
					System.Text.StringBuilder sbErrMsg = new System.Text.StringBuilder(40);
					sbErrMsg.AppendFormat("Registry path \"{0}\" not found.",Key);
					throw new ALInvalidKeyException(sbErrMsg.ToString());
				}
				else
				{
					//Reading the value
					regValue = regKey.GetValue(StringKey);
					// GetValue returns null both for a missing value and for one with no data;
					// both raise the same exception.
					if(regValue == null)
					{
						//Requested Key could not found in registry
						System.Text.StringBuilder sbErrMsg = new System.Text.StringBuilder(50);
						sbErrMsg.AppendFormat("Registry string \"{0}\" not found at \"{1}\".", StringKey, Key);
						throw new ALInvalidKeyException(sbErrMsg.ToString());
					}
					else
					{
						// Non-string values such as DWORD or multi-string are converted with
						// Convert.ToString, so a multi-string comes back as its array type name,
						// not its contents.
						ReturnValue = Convert.ToString(regValue);
					}
					// Close runs only on success; when the exception above is thrown the key is
					// left open.
					regKey.Close();
				}
			}
			catch(System.Exception e)
			{throw e;}
			return ReturnValue;
		}

	}
}
