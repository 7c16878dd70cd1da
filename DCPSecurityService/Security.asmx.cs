/*
 * SOAP web methods that impersonate a Windows account and then create or locate folders, granting
 * an NT account rights on them through FXSecurity. The account's user name, password and domain
 * arrive encrypted in a DirectoryMaster. Each public method calls Impersonate first and always
 * calls ImpersonateUser.UndoImpersonation in its finally block, so impersonation ends with the
 * call. Failures come back mostly as return values ("false" or "Error(...)" text) unless
 * TTStack.CanThrow lets the caught exception propagate. Every method uses the same tracing frame:
 * start member debugging, record an outcome text, stop in finally.
 */
namespace DCPSecurityService {
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Web.Services;
using System.Web;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.CrmDataProvider.Config;
using CryptoService = ALVORIA.Plugins.NoSandbox.Common.LicenseCryptography;
using TraceService = ALVORIA.CrmDataProvider.BrimeZa.TaggedDebugger;

[System.Web.Services.WebServiceAttribute(Namespace="http://tempuri.org/")]
public class Security : System.Web.Services.WebService {

	/// <summary>
	/// Key handed to CryptoService.Decrypt with each DirectoryMaster field, so all three fields
	/// must have been encrypted with it.
	/// </summary>
	private string pw = "PASSWORD_PLACEHOLDER";

	public Security() {
		// Runs per instance, re-reading the debug appSetting each time.
		Debugger.DebuggingIsActive = DebugMode;
	}


	#region Private Methods

	/// <summary>
	/// Decrypts the three DirectoryMaster fields and logs on with a network logon, returning
	/// ImpersonateForWebApp's result; on an exception it returns false unless CanThrow rethrows.
	/// User name and domain go to the trace, the password does not. It never undoes impersonation;
	/// the calling web method does that in its finally block.
	/// </summary>
	[MethodName("Impersonate")]
	private bool Impersonate(DirectoryMaster dirMaster) {

		#region Temp-Trace-Vars

		// Stays null when tracing is off, which is why every trace call tests both __TTActive and
		// null.
		TraceService __TTStack = null;
		if (TTStack.__TTActive) {
			__TTStack = TTStack.Instance.StartMemberDebugging("Impersonate");
		}
		// Only describes the outcome for StopMemberDebugging; it is not the method's result.
		var __TTReturnValue = "";
		#endregion Temp-Trace-Vars

		#region Vars

		var isImpersonate = false;
		#endregion Vars

		try {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Information("Impersonate start");
			}

			#region Code

			var dirSecUser = CryptoService.Decrypt(dirMaster.UserName, pw);
			var dirSecPwd = CryptoService.Decrypt(dirMaster.Password, pw);
			var dirSecDomain = CryptoService.Decrypt(dirMaster.Domain, pw);

			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Information($"Impersonate dirSecUser: {dirSecUser}");
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Information($"Impersonate dirSecDomain: {dirSecDomain}");
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Information("Impersonate call ImpersonateForWebApp");
			}
			isImpersonate = ImpersonateUser.ImpersonateForWebApp(dirSecUser, dirSecDomain, dirSecPwd, ImpersonateUser.LogonType.LOGON32_LOGON_NETWORK, ImpersonateUser.LogonProvider.LOGON32_PROVIDER_DEFAULT);

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "finished with " + isImpersonate.ToString();
			}
			return isImpersonate;
			#endregion Code
		} catch (Exception e) {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Error(e);
				for (var innerE = e.InnerException; innerE != null; innerE = innerE.InnerException) {
					__TTStack.InnerError(innerE);
				}
				__TTStack.LastException = e;
			}
			// When rethrown, the finally block still stops the trace frame.
			if (TTStack.CanThrow()) {
				throw e;
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "ExceptionHandling returning defaultValue of " + (false);
			}
			return false;
		} finally {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.StopMemberDebugging(__TTReturnValue);
			}
		}
	}

	#endregion Private Methods

	/// <summary>
	/// Grants ntUser one of four access levels on folder as the impersonated account. Returns false
	/// when impersonation fails, and keeps false for an AccessType outside the four cases because
	/// the switch has no default.
	/// </summary>
	[MethodName("SetSecurityForFolder"), WebMethod]
	public bool SetSecurityForFolder(string folder, string ntUser, AccessType accessType, DirectoryMaster dirMaster) {

		#region Temp-Trace-Vars

		TraceService __TTStack = null;
		if (TTStack.__TTActive) {
			__TTStack = TTStack.Instance.StartMemberDebugging("SetSecurityForFolder");
		}
		var __TTReturnValue = "";
		#endregion Temp-Trace-Vars

		#region Vars

		var returnValue = false;
		#endregion Vars

		try {
			
			#region Code

			// The lock is held across the whole impersonate-and-grant sequence on this instance.
			lock (this) {
				if (!Impersonate(dirMaster)) {
					if (TTStack.__TTActive && __TTStack != null) {
						__TTReturnValue = "finished with " + returnValue.ToString();
					}
					return returnValue;
				}
				switch (accessType) {
					case AccessType.FullControl:
						returnValue = FXSecurity.GrantFullControl(folder, ntUser);
						break;

					case AccessType.Modify:
						returnValue = FXSecurity.GrantModify(folder, ntUser);
						break;

					case AccessType.ReadWrite:
						returnValue = FXSecurity.GrantReadWrite(folder, ntUser);
						break;

					case AccessType.Read:
						returnValue = FXSecurity.GrantRead(folder, ntUser);
						break;
				}
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "finished with " + returnValue.ToString();
			}
			return returnValue;
			#endregion Code
		} catch (Exception e) {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Error(e);
				for (var innerE = e.InnerException; innerE != null; innerE = innerE.InnerException) {
					__TTStack.InnerError(innerE);
				}
				__TTStack.LastException = e;
			}
			if (TTStack.CanThrow()) {
				throw e;
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "ExceptionHandling returning defaultValue of " + (false);
			}
			return false;
		} finally {
			// Undo runs even when Impersonate failed or threw.
			ImpersonateUser.UndoImpersonation();
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.StopMemberDebugging(__TTReturnValue);
			}
		}
	}

	/// <summary>
	/// Ensures as_folder exists and that as_folder\as_subdir exists with Modify rights for
	/// ntAccount. Returns "true" on success. Returns "false" when impersonation fails or an
	/// exception escapes without CanThrow. Returns "Error(...)" text when creating either folder
	/// fails, and "Folder: name" when a GUID-matching folder exists but cannot be renamed.
	/// </summary>
	[MethodName("CreateFXDirectory"), WebMethod]
	public string CreateFXDirectory(string as_folder, string as_subdir, string as_guid,string ntAccount, DirectoryMaster dirMaster) {

		#region Temp-Trace-Vars

		TraceService __TTStack = null;
		if (TTStack.__TTActive) {
			__TTStack = TTStack.Instance.StartMemberDebugging("CreateFXDirectory");
		}
		var __TTReturnValue = "";
		#endregion Temp-Trace-Vars

		#region Vars

		var returnValue = "false";
		#endregion Vars

		try {
			
			#region Code

			lock (this) {

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory CurrentUser before impersonate: " + WindowsIdentity.GetCurrent().Name);
				}

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory Impersonate");
				}
				if (!Impersonate(dirMaster)) {
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Information("CreateFXDirectory Impersonate failed");
					}
					return "false";
				}
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory CurrentUser after impersonate: " + WindowsIdentity.GetCurrent().Name);
				}

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory start...");
				}

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory as_folder" + as_folder);
				}

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory as_subdir" + as_subdir);
				}

				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory as_guid" + as_guid);
				}

				var t_dname = new System.IO.DirectoryInfo(as_folder);
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("CreateFXDirectory Checking...as_folder exists?");
				}
				if (!t_dname.Exists) {
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Information("CreateFXDirectory Checking...as_folder creating as_folder...");
					}
					// Creation is tried up to three times, 200 ms apart; only the third failure
					// ends the call with an Error string, the first two are just traced.
					try {
						System.IO.Directory.CreateDirectory(as_folder);
						if (TTStack.__TTActive && __TTStack != null) {
							__TTStack.Information("CreateFXDirectory Checking...as_folder creating as_folder...OK");
						}
					} catch (Exception e) {
						if (TTStack.__TTActive && __TTStack != null) {
							__TTStack.Information("CreateFXDirectory : Error creating Directory (as_folder)!!! " + e.Message);
						}
						if (TTStack.__TTActive && __TTStack != null) {
							__TTStack.Information("CreateFXDirectory wait 200ms and try again");
						}
						Thread.Sleep(200);
						try {
							System.IO.Directory.CreateDirectory(as_folder);
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("CreateFXDirectory Checking...as_folder creating as_folder...OK");
							}
						} catch (Exception retryException) {
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("CreateFXDirectory : Error creating Directory (as_folder)!!! " + retryException.Message);
							}
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("CreateFXDirectory wait 200ms and try again");
							}
							Thread.Sleep(200);
							try {
								System.IO.Directory.CreateDirectory(as_folder);
								if (TTStack.__TTActive && __TTStack != null) {
									__TTStack.Information("CreateFXDirectory Checking...as_folder creating as_folder...OK");
								}
							} catch (Exception lastException) {
								if (TTStack.__TTActive && __TTStack != null) {
									__TTStack.Information("CreateFXDirectory : Error creating Directory (as_folder)!!! " + lastException.Message);
								}
								return "Error(CreateFXDirectory) : Error creating Directory (as_folder)!!! " + lastException.Message;
							}
						}
					}
				}

				try {
					// An exact subfolder only gets Modify granted again; nothing is renamed or
					// searched.
					if (System.IO.Directory.Exists(as_folder + @"\" + as_subdir)) {
						FXSecurity.GrantModify(as_folder + @"\" + as_subdir, ntAccount);
						if (TTStack.__TTActive && __TTStack != null) {
							__TTStack.Information("CreateFXDirectory Subfolder allready exists - exit");
						}
					}
					else {
						if (TTStack.__TTActive && __TTStack != null) {
							__TTStack.Information("CreateFXDirectory Subfolder not found, maybe with other name?");
						}
						Boolean subFolderWithSameGuidFound = false;
						var tl_subFolderWithSameGuid = t_dname.GetDirectories();
						// Any direct child whose name contains as_guid, case-insensitively, counts
						// as the same folder under another name; as_guid "{ab}" matches "Old{AB}",
						// which is renamed to as_subdir. Only the first match is used because of
						// the break.
						foreach (var subFolderWithSameGuid in tl_subFolderWithSameGuid) {
							if (subFolderWithSameGuid.Name.ToUpper().IndexOf(as_guid.ToUpper()) > -1) {
								if (TTStack.__TTActive && __TTStack != null) {
									__TTStack.Information("CreateFXDirectory Subfolder with same GUID found: " + subFolderWithSameGuid.Name.ToString());
								}
								subFolderWithSameGuidFound = true;
								var t_dsubname = new System.IO.DirectoryInfo(subFolderWithSameGuid.FullName);
								if (TTStack.__TTActive && __TTStack != null) {
									__TTStack.Information("CreateFXDirectory Subfolder with same GUID found: now renaming(move) it.");
								}
								try {
									// A nested subdir path is not moved into; resetting the flag
									// makes the code below create it instead.
									if (!as_subdir.Contains(@"\")) {
										t_dsubname.MoveTo(as_folder + @"\" + as_subdir);
										FXSecurity.GrantModify(as_folder + @"\" + as_subdir, ntAccount);
										if (TTStack.__TTActive && __TTStack != null) {
											__TTStack.Information("CreateFXDirectory Subfolder with same GUID found: moved!");
										}
									}
									else {
										subFolderWithSameGuidFound = false;
									}
								} catch (Exception e) {
									if (TTStack.__TTActive && __TTStack != null) {
										__TTStack.Information("CreateFXDirectory Subfolder with same GUID found ERROR! " + e.Message);
									}
									if (TTStack.__TTActive && __TTStack != null) {
										__TTStack.Information("CreateFXDirectory Subfolder returning found folder! " + subFolderWithSameGuid.Name.ToString());
									}
									// After a failed move the existing folder's name is returned
									// and no rights are granted.
									return "Folder: " + subFolderWithSameGuid.Name.ToString();
								}
								break;
							}
						}
						if (!subFolderWithSameGuidFound) {
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("CreateFXDirectory Subfolder not found - try to create SubFolder: " + as_subdir);
							}
							// CreateSubdirectory also creates any intermediate levels of a nested
							// as_subdir.
							t_dname.CreateSubdirectory(as_subdir);
							FXSecurity.GrantModify(as_folder + @"\" + as_subdir, ntAccount);
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("CreateFXDirectory Subfolder created! ");
							}
						}
					}
				} catch (Exception e) {
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Information("CreateFXDirectory (subfolder) Error: " + e.Message);
					}
					return "Error(CreateFXDirectory) (subfolder): " + e.Message;
				}

				return "true";
			}
			#endregion Code
		} catch (Exception e) {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Error(e);
				for (var innerE = e.InnerException; innerE != null; innerE = innerE.InnerException) {
					__TTStack.InnerError(innerE);
				}
				__TTStack.LastException = e;
			}
			if (TTStack.CanThrow()) {
				throw e;
			}

			if (TTStack.__TTActive && __TTStack != null) {
				if (returnValue != null) {
					__TTReturnValue = "ExceptionHandling returning defaultValue of false";
				} else {
					__TTReturnValue = "ExceptionHandling returning defaultValue of null";
				}
			}
			return "false";
		} finally {
			ImpersonateUser.UndoImpersonation();
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.StopMemberDebugging(__TTReturnValue);
			}
		}
	}

	/// <summary>
	/// Delegates to FXSecurity.InitiateDirectory under impersonation and returns false when
	/// impersonation fails. Unlike the other methods, it takes no lock.
	/// </summary>
	[WebMethod, MethodName("InitiateDirectory")]
	public bool InitiateDirectory(string folder, string ntAccount, DirectoryMaster dirMaster) {

		#region Temp-Trace-Vars

		TraceService __TTStack = null;
		if (TTStack.__TTActive) {
			__TTStack = TTStack.Instance.StartMemberDebugging("InitiateDirectory");
		}
		var __TTReturnValue = "";
		#endregion Temp-Trace-Vars

		#region Vars

		var returnValue = false;
		#endregion Vars

		try {
			
			#region Code

			if (Impersonate(dirMaster)) {
				returnValue = FXSecurity.InitiateDirectory(folder, ntAccount);
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "finished with " + returnValue.ToString();
			}
			return returnValue;
			#endregion Code
		} catch (Exception e) {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Error(e);
				for (var innerE = e.InnerException; innerE != null; innerE = innerE.InnerException) {
					__TTStack.InnerError(innerE);
				}
				__TTStack.LastException = e;
			}
			if (TTStack.CanThrow()) {
				throw e;
			}

			if (TTStack.__TTActive && __TTStack != null) {
				__TTReturnValue = "ExceptionHandling returning defaultValue of " + (false);
			}
			return false;
		} finally {
			ImpersonateUser.UndoImpersonation();
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.StopMemberDebugging(__TTReturnValue);
			}
		}
	}

	/// <summary>
	/// Splits a file path containing a {GUID} segment into parts, then finds the GUID folder under
	/// as_folder by exact name or by any name containing the GUID. It grants Modify on that folder
	/// and returns the resolved file path, or "Error(FindFXDirectory)" text when the file is
	/// missing or parsing fails; a failed impersonation returns "false".
	/// </summary>
	[MethodName("FindFXDirectory"), WebMethod]
	public string FindFXDirectory(string as_url,string ntUser,DirectoryMaster dirMaster) {

		#region Temp-Trace-Vars

		TraceService __TTStack = null;
		if (TTStack.__TTActive) {
			__TTStack = TTStack.Instance.StartMemberDebugging("FindFXDirectory");
		}
		var __TTReturnValue = "";
		#endregion Temp-Trace-Vars

		#region Vars

		string returnValue = "false";
		#endregion Vars

		try {
			if (!Impersonate(dirMaster)) {
				if (TTStack.__TTActive && __TTStack != null) {
					__TTReturnValue = "finished with " + returnValue.ToString();
				}
				return returnValue;
			}
			#region Code
			
			string returnAsUrl=as_url;
			string as_folder="";
			string as_subdir="";
			string as_guid="";
			string as_file="";
			string as_lastSubDir="";
			try
			{
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory url: " + as_url);
				}
				// Example for C:\Data\Acc{G1}\Docs\a.txt: as_file "a.txt", the trimmed url
				// "C:\Data\Acc{G1}\Docs", as_folder "C:\Data", as_subdir "Acc", as_guid "{G1}",
				// as_lastSubDir "Docs". A path without "{" makes Substring throw, which the catch
				// below turns into an error string.
				as_file=as_url.Substring(as_url.LastIndexOf(@"\")+1);
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory file: " + as_file);
				}
				as_url=as_url.Replace(as_file,"");
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory url ohne file: " + as_url);
				}
				// Drops the trailing backslash left after the file name is removed.
				as_url=as_url.Substring(0,as_url.Length-1);
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory nach delete \\: " + as_url);
				}
				// Folder ends at the last backslash before "{"; the text between it and "{"
				// becomes as_subdir.
				as_folder=as_url.Substring(0,as_url.Substring(0,as_url.IndexOf("{")).LastIndexOf(@"\"));
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory folder: " + as_folder);
				}
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information(String.Concat("index {: ",as_url.IndexOf("{")));
				}
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information(String.Concat("index last important \\: ",as_url.Substring(0,as_url.IndexOf("{")).LastIndexOf(@"\"),1));
				}
				as_subdir=as_url.Substring(as_url.Substring(0,as_url.IndexOf("{")).LastIndexOf(@"\")+1,as_url.IndexOf("{")-as_url.Substring(0,as_url.IndexOf("{")).LastIndexOf(@"\")-1); 
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory subdir: " + as_subdir);
				}
				// The GUID keeps its braces, so later matches include them.
				as_guid=as_url.Substring(as_url.IndexOf("{"),as_url.IndexOf("}")-as_url.IndexOf("{")+1); 
				
				try
				{
					// Searching past the folder's own separator finds the backslash after the GUID
					// segment; everything after it is as_lastSubDir, empty when the GUID folder is
					// the last level. Errors here are ignored and leave it empty.
					if (as_url.IndexOf(@"\",as_folder.Length+1)>0)
					{
						as_lastSubDir=as_url.Substring(as_url.IndexOf(@"\",as_folder.Length+1)+1);
					}
				}
				catch (Exception)
				{}
				
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory Start parameter ls_lastSubDir:" + as_lastSubDir);
				}
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Information("FindFXDirectory guid: " + as_guid);
				}
				
				DirectoryInfo t_dname = new DirectoryInfo(as_folder);
				// The exact name joins subdir and guid without a separator, C:\Data\Acc{G1};
				// returnAsUrl then stays the input path.
				if (Directory.Exists(as_folder+@"\"+as_subdir+as_guid))
				{
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Information("FindFXDirectory Subfolder allready exists - exit");
					}
					FXSecurity.GrantModify(as_folder+@"\"+as_subdir+as_guid,ntUser);
				}
				else
				{
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Information("FindFXDirectory Subfolder not found, maybe with other name?");
					}
					var tl_subdir = t_dname.GetDirectories();
					foreach (var folder in tl_subdir) 
					{
						// Here the match is case-sensitive. The returned path is rebuilt with the
						// found name, e.g. C:\Data\Other{G1}\Docs\a.txt; with no match,
						// returnAsUrl stays the original path.
						if (folder.Name.IndexOf(as_guid)>-1) 
						{
							if (TTStack.__TTActive && __TTStack != null) {
								__TTStack.Information("FindFXDirectory Subfolder - " + folder.Name.ToString());
							}
							if (as_lastSubDir.Length>0)
							{
								returnAsUrl=as_folder + @"\" + folder.Name.ToString() + @"\" + as_lastSubDir+ @"\" + as_file;
								FXSecurity.GrantModify(as_folder + @"\" + folder.Name.ToString() + @"\" + as_lastSubDir,ntUser);
							}
							else
							{
								returnAsUrl=as_folder + @"\" + folder.Name.ToString() + @"\" + as_file;
								FXSecurity.GrantModify(as_folder + @"\" + folder.Name.ToString(),ntUser);
							}
							break;
						} 
					}
				}
				
				returnValue = returnAsUrl;
				// returnAsUrl still holds the path, so the grant below applies even when this
				// error text is returned.
				if (!File.Exists(returnAsUrl))
				{
					if (TTStack.__TTActive && __TTStack != null) {
						__TTStack.Error(new Exception ("Could not find file: " + returnAsUrl));
					}
					returnValue = "Error(FindFxDirectory): Sorry, could not find File: " + returnAsUrl;
				}
			} 
			catch (Exception e)
			{
				if (TTStack.__TTActive && __TTStack != null) {
					__TTStack.Error(e);
				}
				returnValue = "Error(FindFXDirectory): " + e.Message;
			}
			// Runs after the inner catch, so it also runs when an error string is being returned;
			// an exception here reaches the outer catch and yields "false".
			FXSecurity.GrantModify(returnAsUrl,ntUser);


			if (TTStack.__TTActive && __TTStack != null) {
				if (returnValue != null) {
					__TTReturnValue = "finished with " + returnValue.ToString();
				} else {
					__TTReturnValue = "finished with returnValue of NULL";
				}
			}
			return returnValue;
			#endregion Code
		} catch (Exception e) {
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.Error(e);
				for (var innerE = e.InnerException; innerE != null; innerE = innerE.InnerException) {
					__TTStack.InnerError(innerE);
				}
				__TTStack.LastException = e;
			}
			if (TTStack.CanThrow()) {
				throw e;
			}

			if (TTStack.__TTActive && __TTStack != null) {
				if (returnValue != null) {
					__TTReturnValue = "ExceptionHandling returning defaultValue of false";
				} else {
					__TTReturnValue = "ExceptionHandling returning defaultValue of null";
				}
			}
			return "false";
		} finally {
			ImpersonateUser.UndoImpersonation();
			if (TTStack.__TTActive && __TTStack != null) {
				__TTStack.StopMemberDebugging(__TTReturnValue);
			}
		}
	}


	#region Properties

	/// <summary>
	/// Only "true" in any letter case gives true; a missing or empty setting counts as false.
	/// </summary>
	public static bool DebugMode {
		get {
			var debugProperty = ConfigurationManager.AppSettings["debug"];
			if (string.IsNullOrEmpty(debugProperty)) {
				debugProperty = "false";
			}
			debugProperty = debugProperty.ToLower();
			if (debugProperty.ToLower() == "true") {
				return true;
			} else {
				return false;
			}
		}
	}

	#endregion Properties
	/// <summary>
	/// Carries the encrypted user name, password and domain that Impersonate decrypts. The public
	/// parameterless constructor and settable properties let it be serialized as a web method
	/// parameter.
	/// </summary>
	public class DirectoryMaster
{
	private string userName;
	private string password;
	private string domain;

	public string UserName {
		get {
			return this.userName;
		}
		set 
		{
			this.userName = value;
		}
	}

	public string Password {
		get {
			return this.password;
		}
		set 
		{
			this.password = value;
		}
	}
	public string Domain {
		get {
			return this.domain;
		}
		set 
		{
			this.domain = value;
		}
	}
	public DirectoryMaster() {
	}
}
/// <summary>
/// Chooses which FXSecurity grant SetSecurityForFolder applies; each member maps to one switch
/// case.
/// </summary>
public enum AccessType {
	
	FullControl, 
	Modify, 
	ReadWrite, 
	Read


}
}
}
