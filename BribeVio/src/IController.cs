#pragma warning disable CS0108
#pragma warning disable CS0114

using System;
using System.Runtime.InteropServices;
using System.Runtime;
using Microsoft.Exchange.WebServices.Data;
using System.Security;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO.Pipes;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices.ComTypes;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace BribeVio
{
	/// <summary>
	/// Dual means COM clients can bind late through IDispatch, as scripts do, or early through the
	/// vtable. Vtable slots follow declaration order, so inserting, removing or reordering members
	/// breaks compiled clients. The Guid fixes the interface ID those clients were built against.
	/// </summary>
	[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
	[Guid("6D5A31C9-6D21-42B7-8718-C032B63A5B6A")]
	public interface IController
	{  
		/// <summary>
		/// Pins the dispatch ID that late-bound callers use for ValidateStartUI; the members
		/// without a DispId attribute get IDs assigned by the runtime.
		/// </summary>
		[DispId(60041)]
		bool ValidateStartUI(String mailServernm, String mailServerunm, String mailServerpwd, String casNm, String casUsernm, String casPwd, String curtCultureNm, String sDomain);
		bool ValidateSearchUI(string mailSubject, string mailTo, string mailFrom, System.DateTime toDate, System.DateTime fromDate, string mailBody);
		bool ValidateOpenEDBUI(string edbFilePath, string logFilePath);
		bool ValidateNewMailboxCreation(string sName, string sUserLogonName, int iDomainNameIndex, string sPassword, string sConfirmPassword);
		bool ValidateMailboxDBSelection(int iMailboxDBIndex);
		bool ValidateRestoreMailbox(int iSourceMailboxIndex, int iSourceFolderIndex, int iTargetMailboxIndex, int iTargetFolderIndex);
		bool ValidateNewTargetFolder(bool bIsNewFolder, string sTargetFolderName);
		int DownloadFileAttachments(IEmailEntity[] arrEmailEntity, string sDownloadPath);
		string returnStatus();
		bool Initialize(string sServerName, string sUserName, string sPassword);
		bool CheckEWSPermissions(String sServerName);
		string GetEWSURL(String sServerName);
		bool CheckOrganizationManagementMembership(String sUser);
		bool CheckDiscoveryManagementMembership(String sUser);
		bool IsExchange2010SP2(String sServerName);
		bool CheckImpersonationPermissions(String sUser);
		string CreateRecoveryDB(string sMailBoxServerName, string edbFilePath, string edbLogFolderPath);
		void MountRDB(string sRDBName);
		void DisMountRDB(string sRDBName);
		void RemoveRecoveryDBs();
		string[] GetMailBoxes(string sDataBase);
		MailBoxEntity[] GetExchangeMailBoxes();
		string GetMountedRecoveryDB(string sMailBoxServerName);
		string IsExistingRecoveryDB(string sMailBoxServerName, string sEdbFilePath, string sLogFolderPath);
		string SearchRecoveryDB(ISearchRecoveryDBEntity search);
		string SearchRecoveryDBToFolder(ISearchRecoveryDBEntity search, string sFolder);
		bool isResetSearchIndexValid(string tscriptFile);
		bool ResetSearchIndex(string scriptFile, string param1, string param2);
		bool NewMailboxRepairRequestDetect(INewMailboxRepairRequestDetectEntity repairEntity);
		bool GetEventLog(IGetEventLogEntity getEventLogEntity, string eventID);
		bool NewMailboxRepairRequest(INewMailboxRepairRequestEntity repairEntity);
		bool DetectRDBCorruption(INewMailboxRepairRequestDetectEntity repairEntity, IGetEventLogEntity getEventLogEntity);
		bool CleanUp(bool removePhysicalFile);
		/// <summary>
		/// COM has no overloading, so an exported type library publishes the second of these two
		/// overloads under a decorated name (GetEmailsFromSearchResults_2), which late-bound
		/// callers must use.
		/// </summary>
		IEmailEntity[] GetEmailsFromSearchResults(string sFolderName);
		IEmailEntity[] GetEmailsFromSearchResults(string sFolderName, int sAttachmentStatus);
		/// <summary>
		/// MailBoxEntity is a struct, so the array holds copies of each mailbox, and its strings
		/// cross to COM as BSTRs.
		/// </summary>
		int RestoreEmailsToTarget(string[] arrMailID, MailBoxEntity[] sTargetMailbox, string sTargetFolderName);
		int RestoreEmailsToOriginal(IEmailEntity[] arrEmailEntity, string sTargetFolderName);
		void DeleteRecoveryFolders();
		void DisMountMountedRDB();
		void RemoveDisMountedRDB();
		void DeleteTempLogFolder();
		void DeleteDiscoSearchMailbox();
		bool ValidateUser(string domainName, string userName, string password);
		void Close();
		void DeleteRecoveryFolder(string sFolderName);
		string RestoreMailBox(string sRDBName, string sSourceMailBox, string sTargetMailbox, string sTargetFolder, string[] sIncludeFolders);
		IMailboxRestoreRequestEntity MailboxRestoreRequestStatistics(string sRequestId);
		void RemoveMailboxRestoreRequest(string sRequestId);
		string[] WellKnownFolders();
		int[] WellKnownFolderNames();
		void NewMailBox(string sName, string sPassword, string sSMTPAddress, string sMailboxDBName);
		string[] GetExchangeDomainNames();
		IMailBoxDataBaseEntity GetMailBoxDatabase();
		string[] GetMailBoxFolders(String sMailBox, string sFolderScope, string sSubFolderPath);
		bool IsExchange2013(string sServerName);
		string SearchRecoveryDB2013(ISearchRecoveryDBEntity search, string sMailbox);
		/// <summary>
		/// Unlike its neighbours, this member uses the concrete EmailEntity and
		/// SearchRecoveryDBEntity classes instead of interfaces, so callers must pass and receive
		/// exactly those types.
		/// </summary>
		EmailEntity[] GetEmailsFromRestoredMailBoxes(SearchRecoveryDBEntity search, string sFolderName, int iAttachmentStatus);
		bool ValidateAndRepairRDB(string RDBName);
		int RestoreEmailsToTargetFolderID(string[] arrMailID, MailBoxEntity[] sTargetMailbox, int nTopFolderId, string sTargetFolderName);
		int RestoreEmailsToMailBoxes(string[] arrMailID, string sTargetMailboxes, string sTargetFolderName);
		int RestoreEmailsToMailBoxFolder(string[] arrMailID, string sTargetMailboxes, int nTopFolderId, string sTargetFolderName);
		ExchangePrerequisiteRuleEntity[] GetExchangePrerequisites();
		bool CheckExchangePrerequisite(int ruleID);
		bool PrepareDBWithEseUtil(string sMailBoxServerName, string sEdbFilePath, string sLogFolderPath);
		void RemoveRecoveryDB(string sRDBName);
	}

	/// <summary>
	/// Excluded from COM, so it is usable only from .NET. It holds EWS connection settings, with
	/// the password kept as a SecureString rather than a plain string.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IUserData
	{
		ExchangeVersion Version { get; set; }
		String EmailAddress { get; }
		System.Security.SecureString Password { get; }
		Uri AutodiscoverUrl { get; set; }
	}
}
