/*
 * Drives an Exchange organization for recovery work. It checks an account's prerequisites;
 * creates, mounts and removes recovery databases over given EDB and log files; and runs repair,
 * index, restore and search jobs. It then reads, copies and downloads the e-mails those jobs
 * produce. Shell work goes through Run, which builds each command from name/value pairs and throws
 * the first error record, and all calls share one static runspace that Initialize opens and Close
 * disposes, so Initialize must succeed before any other shell call. Mail work uses EWS services
 * built per call from Controller's CAS account, impersonating the mailbox in question. Long jobs
 * are polled once a second and checked for cancellation, and the two e-mail listing methods record
 * in sResultsMailbox where their item ids belong, which the copy and download methods then bind
 * against.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;

namespace BribeVio
{
    /// <summary>
    /// The Exchange logic behind Controller. Server work runs as Exchange Management Shell commands
    /// in one session kept for the process; mail items, folders and attachments go through EWS at
    /// the server's EWS address, with the CAS account that ValidateStartUI stored, impersonating
    /// the mailbox worked on.
    /// </summary>
    class CmdLet
    {
        /// <summary>
        /// The domain of the accounts, set by Controller.ValidateStartUI.
        /// </summary>
        public static string sDomainName = string.Empty;

        /// <summary>
        /// The shell session; Controller makes a new CmdLet for every call.
        /// </summary>
        private static Runspace runspace = null;

        /// <summary>
        /// The mailbox that the e-mails listed last were read from; their ids are bound there.
        /// </summary>
        private static string sResultsMailbox = null;

        /// <summary>
        /// Text of the exception CheckCancel throws, so a cancelled search surfaces to the caller
        /// as an ordinary exception carrying this message.
        /// </summary>
        private const string USER_CANCELLED_SEARCH = "user cancelled the search operation.";
        /// <summary>
        /// Used by CorruptionTypes when the entity names no type; splitting on commas turns it into
        /// four names passed as the CorruptionType array.
        /// </summary>
        private const string ALL_CORRUPTION_TYPES = "SearchFolder,AggregateCounts,ProvisionedFolder,FolderView";
        /// <summary>
        /// Page size for EWS folder and item views; Folders and Items keep asking with a moved
        /// offset until the server reports no more, so it bounds one request, not the total.
        /// </summary>
        private const int PAGE_SIZE = 100;
        /// <summary>
        /// Wait between polls of repair requests, mailbox searches and restore requests; those
        /// loops have no timeout and end only on a final status, a thrown error or a cancel.
        /// </summary>
        private const int POLL_INTERVAL_MS = 1000;

        /// <summary>
        /// The eleven well-known folders offered to the user; WellKnownFolders and
        /// WellKnownFolderNames list them in this same order, so index i of one matches index i of
        /// the other.
        /// </summary>
        private static readonly WellKnownFolderName[] MAIL_FOLDERS = {
            WellKnownFolderName.Inbox, WellKnownFolderName.SentItems, WellKnownFolderName.DeletedItems,
            WellKnownFolderName.Drafts, WellKnownFolderName.JunkEmail, WellKnownFolderName.Outbox,
            WellKnownFolderName.Calendar, WellKnownFolderName.Contacts, WellKnownFolderName.Tasks,
            WellKnownFolderName.Notes, WellKnownFolderName.Journal };

        #region Shell session

        /// <summary>
        /// Opens the shell session: a remote one at http://server/PowerShell/ with the given
        /// account, or, when EXCHANGE_SHELL_MODULE names the shell's module, a local one that
        /// imports it, as on the server itself.
        /// </summary>
        public bool Initialize(String sServerName, String sUserName, String sPassword)
        {
            // The runspace is static and shared by every CmdLet instance, so any session left from
            // an earlier call is closed before a new one is made.
            Close();
            // When the variable is unset or empty the remote branch is taken.
            string module = Environment.GetEnvironmentVariable("EXCHANGE_SHELL_MODULE");
            if (string.IsNullOrEmpty(module))
            {
                // Prefixes the domain only when the name carries none and a domain is known:
                // "admin" with domain "corp" becomes "corp\admin", while "other\admin" stays as
                // given.
                string user = (sUserName.Contains("\\") || sDomainName == "") ? sUserName : sDomainName + "\\" + sUserName;
                // The password is turned into a SecureString through NetworkCredential because
                // PSCredential takes only that form.
                WSManConnectionInfo connection = new WSManConnectionInfo(new Uri("http://" + sServerName + "/PowerShell/"),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                    new PSCredential(user, new NetworkCredential("", sPassword).SecurePassword));
                // Kerberos is set explicitly; this branch runs no command after opening, so a
                // wrong account shows up on the first later call.
                connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                runspace = RunspaceFactory.CreateRunspace(connection);
                runspace.Open();
            }
            else
            {
                // Local branch: a default session with the shell's module imported, for running
                // where that module is installed.
                InitialSessionState state = InitialSessionState.CreateDefault2();
                state.ImportPSModule(new[] { module });
                runspace = RunspaceFactory.CreateRunspace(state);
                runspace.Open();
                try
                {
                    // Importing the module does not prove the server exists, so one
                    // Get-ExchangeServer call checks it; on error the session is closed and
                    // runspace is null again before the exception goes on.
                    Run(CmdLetName.Get_ExchangeServer, "Identity", sServerName);
                }
                catch
                {
                    Close();
                    throw;
                }
            }
            // Failures before this point come out as exceptions, so false is returned only when
            // the runspace ended up in a state other than Opened.
            return runspace.RunspaceStateInfo.State == RunspaceState.Opened;
        }

        public void Close()
        {
            // Clearing the field after Dispose means a second Close does nothing and later Run
            // calls throw InvalidOperationException instead of using a disposed runspace.
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
                runspace = null;
            }
        }

        /// <summary>
        /// Runs one command with its parameters, given as name and value pairs; a null name passes
        /// the value by position. Errors of the command are thrown.
        /// </summary>
        private Collection<PSObject> Run(CmdLetName name, params object[] parameters)
        {
            // Enum names use '_' where cmdlet names use '-': Get_MailboxDatabase becomes
            // Get-MailboxDatabase, while eseutil has no '_' and stays as it is.
            Command command = new Command(name.ToString().Replace('_', '-'));
            // Reads the array two at a time, so it must have even length: ("Identity", id) adds
            // -Identity id, and (null, "/mh") as in EdbState adds a positional value.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.Add(new CommandParameter((string)parameters[i], parameters[i + 1]));
            }
            // What finally runs is the collection EMSCmdLet.GetCommands returns after SetCommand
            // and CmdletName are given.
            EMSCmdLet emsCmdLet = new EMSCmdLet();
            emsCmdLet.CmdletName = name;
            emsCmdLet.SetCommand(command);
            return Run(emsCmdLet.GetCommands());
        }

        private Collection<PSObject> Run(Collection<Command> commands)
        {
            if (runspace == null)
            {
                throw new InvalidOperationException("The Exchange Management Shell session is not open.");
            }
            // A fresh PowerShell object per call, disposed at the end, borrowing the shared
            // runspace, which stays open for the next call.
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = runspace;
                // Commands added in order form one pipeline, each receiving the output of the one
                // before.
                foreach (Command command in commands)
                {
                    shell.Commands.AddCommand(command);
                }
                // Non-terminating errors land in the Error stream instead of throwing, which is
                // why the stream is checked after Invoke.
                Collection<PSObject> results = shell.Invoke();
                if (shell.Streams.Error.Count > 0)
                {
                    // Only the first error record is reported, and any results produced alongside
                    // it are dropped.
                    throw new Exception(shell.Streams.Error[0].ToString());
                }
                return results;
            }
        }

        private static string Prop(PSObject result, string name)
        {
            // A missing property gives null, which comparisons such as == "True" in the callers
            // treat as a non-match.
            PSPropertyInfo property = result.Properties[name];
            return property == null ? null : Convert.ToString(property.Value);
        }

        private static bool SameUser(string member, string user)
        {
            // Compares only the part after the last backslash, ignoring case: "corp\admin" matches
            // member "ADMIN"; without a backslash LastIndexOf gives -1 and the whole name is
            // compared.
            return string.Equals(member, user.Substring(user.LastIndexOf('\\') + 1), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Prerequisites

        /// <summary>
        /// The internal EWS address of the server's web services, or "" when it has none.
        /// </summary>
        public String GetEWSURL(String sServerName)
        {
            // Only the first virtual directory of the server is read; none gives "", and a
            // directory without InternalUrl gives null.
            Collection<PSObject> directories = Run(CmdLetName.Get_WebServicesVirtualDirectory, "Server", sServerName);
            return directories.Count == 0 ? "" : Prop(directories[0], "InternalUrl");
        }

        /// <summary>
        /// Whether EWS on the server answers for the CAS account.
        /// </summary>
        public bool CheckEWSPermissions(String sServerName)
        {
            // Any failure, whether in the shell lookup, the Uri (an empty address throws) or the
            // bind, counts as no permission and is only traced.
            try
            {
                // No mailbox is impersonated, so the bind reaches the CAS account's own root
                // folder and shows that EWS answers for it, not that impersonation works.
                ExchangeService service = Service(null, GetEWSURL(sServerName));
                Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
                return true;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckEWSPermissions Exception:", ex);
                return false;
            }
        }

        public bool CheckDiscoveryManagementMembership(String sUser)
        {
            // True when any member's SamAccountName equals the user name with its domain prefix
            // removed.
            return Run(CmdLetName.Get_RoleGroupMember, "Identity", "Discovery Management").Any(m => SameUser(Prop(m, "SamAccountName"), sUser));
        }

        public bool CheckOrganizationManagementMembership(String sUser)
        {
            return Run(CmdLetName.Get_RoleGroupMember, "Identity", "Organization Management").Any(m => SameUser(Prop(m, "SamAccountName"), sUser));
        }

        public bool CheckImpersonationPermissions(String sUser)
        {
            // Matches the assignee name of ApplicationImpersonation assignments, so only
            // assignments made to the user by name count; one made to a group the user belongs to
            // does not match.
            return Run(CmdLetName.Get_ManagementRoleAssignment, "Role", "ApplicationImpersonation").Any(a => SameUser(Prop(a, "RoleAssigneeName"), sUser));
        }

        /// <summary>
        /// The server's version, from its AdminDisplayVersion "Version major.minor (Build ...)".
        /// </summary>
        private Version ServerVersion(String sServerName)
        {
            // Reads the numbers after "Version ": "Version 14.3 (Build 123.4)" gives major 14,
            // minor 3. An unknown server throws in Run, and text without the pattern makes
            // int.Parse fail on an empty group.
            Match match = Regex.Match(Prop(Run(CmdLetName.Get_ExchangeServer, "Identity", sServerName)[0], "AdminDisplayVersion"), @"Version (\d+)\.(\d+)");
            return new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
        }

        public bool IsExchange2010SP2(String sServerName)
        {
            Version version = ServerVersion(sServerName);
            // Major 14 with minor 2 or higher: 14.1 gives false, 14.3 gives true.
            return version.Major == 14 && version.Minor >= 2;
        }

        public bool IsExchange2013(String sServerName)
        {
            // Any minor version of major 15 counts.
            return ServerVersion(sServerName).Major == 15;
        }

        #endregion

        #region Recovery databases

        /// <summary>
        /// The shutdown state that eseutil reads from the EDB file's header.
        /// </summary>
        private string EdbState(string sEdbFilePath)
        {
            // Runs eseutil /mh with positional arguments; output lines are trimmed, so "  State:
            // Dirty Shutdown" yields "Dirty Shutdown". No State line gives "".
            foreach (PSObject line in Run(CmdLetName.eseutil, null, "/mh", null, sEdbFilePath))
            {
                string text = line.ToString().Trim();
                if (text.StartsWith("State:"))
                {
                    return text.Substring("State:".Length).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Brings a database that was not shut down cleanly to a clean state by replaying its logs.
        /// </summary>
        public bool PrepareDBWithEseUtil(String sMailBoxServerName, string sEdbFilePath, string sLogFolderPath)
        {
            // Anything other than exactly "Clean Shutdown", including "" when no state was read,
            // starts a log replay.
            if (EdbState(sEdbFilePath) != "Clean Shutdown")
            {
                // Recovery with the fixed log base name E00, logs from sLogFolderPath and the
                // database at sEdbFilePath; an eseutil error reaches the caller as an exception
                // from Run.
                Run(CmdLetName.eseutil, null, "/r", null, "E00", null, "/l", null, sLogFolderPath, null, "/d", null, sEdbFilePath);
            }
            // The header is read again, so true means the replay really left a clean state, not
            // merely that eseutil ran.
            return EdbState(sEdbFilePath) == "Clean Shutdown";
        }

        public string CreateRecoveryDB(string sMailBoxServerName, string edbFilePath, string edbLogFolderPath)
        {
            // A GUID in "N" form (32 hex digits, no dashes) makes the name unique; the "RDB_"
            // prefix is what RemoveRecoveryDBs later selects on.
            string sRDBName = "RDB_" + Guid.NewGuid().ToString("N");
            // Returns the Name property of the first object the shell reports for the new
            // database.
            return Prop(Run(CmdLetName.New_MailboxDatabase, "Recovery", true, "Name", sRDBName, "Server", sMailBoxServerName,
                "EdbFilePath", edbFilePath, "LogFolderPath", edbLogFolderPath)[0], "Name");
        }

        /// <summary>
        /// The name of the server's recovery database over these files, or "".
        /// </summary>
        public String IsExistingRecoveryDB(String sMailBoxServerName, String sEdbFilePath, String sLogFolderPath)
        {
            // Needs a recovery database on that server whose file and log paths both equal the
            // given ones, ignoring case; the same path written differently, such as with a
            // trailing backslash, does not match.
            PSObject database = Run(CmdLetName.Get_MailboxDatabase, "Server", sMailBoxServerName).FirstOrDefault(d => Prop(d, "Recovery") == "True"
                && string.Equals(Prop(d, "EdbFilePath"), sEdbFilePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Prop(d, "LogFolderPath"), sLogFolderPath, StringComparison.OrdinalIgnoreCase));
            return database == null ? "" : Prop(database, "Name");
        }

        /// <summary>
        /// The name of a mounted recovery database of the server, or "".
        /// </summary>
        public String GetMountedRecoveryDB(String sMailBoxServerName)
        {
            // Status asks the shell for live state such as Mounted, which the filter reads; the
            // first matching database is taken when several are mounted.
            PSObject database = Run(CmdLetName.Get_MailboxDatabase, "Server", sMailBoxServerName, "Status", true)
                .FirstOrDefault(d => Prop(d, "Recovery") == "True" && Prop(d, "Mounted") == "True");
            return database == null ? "" : Prop(database, "Name");
        }

        /// <summary>
        /// The recovery databases that are mounted, or those that are not.
        /// </summary>
        public RDBEntityCollection ListRecoveryDBs(bool bMounted)
        {
            RDBEntityCollection collection = new RDBEntityCollection();
            // Across all servers; bMounted.ToString() is "True" or "False", the same text
            // Convert.ToString makes of the Mounted flag, so a database lacking Mounted appears in
            // neither list.
            collection.arrRDBEntity = Run(CmdLetName.Get_MailboxDatabase, "Status", true)
                .Where(d => Prop(d, "Recovery") == "True" && Prop(d, "Mounted") == bMounted.ToString())
                .Select(d => new RecoveryDBEntity { sRecoveryDB = Prop(d, "Name"), sServerName = Prop(d, "Server") }).ToArray();
            return collection;
        }

        public void MountRDB(String sRDBName)
        {
            Run(CmdLetName.Mount_Database, "Identity", sRDBName);
        }

        public void DisMountRDB(String sRDBName)
        {
            // Confirm false suppresses the prompt, which this non-interactive session could not
            // answer.
            Run(CmdLetName.Dismount_Database, "Identity", sRDBName, "Confirm", false);
        }

        public void RemoveRecoveryDB(String sRDBName)
        {
            Run(CmdLetName.Remove_MailboxDatabase, "Identity", sRDBName, "Confirm", false);
        }

        /// <summary>
        /// Dismounts and removes every recovery database this product made (named with "RDB_").
        /// </summary>
        public void RemoveRecoveryDBs()
        {
            // Dismounts first, then lists the unmounted ones, so databases just dismounted are
            // also removed by the second loop. Contains matches "RDB_" anywhere in the name, not
            // only at the start.
            foreach (RecoveryDBEntity database in ListRecoveryDBs(true).arrRDBEntity.Where(d => d.sRecoveryDB.Contains("RDB_")))
            {
                DisMountRDB(database.sRecoveryDB);
            }
            foreach (RecoveryDBEntity database in ListRecoveryDBs(false).arrRDBEntity.Where(d => d.sRecoveryDB.Contains("RDB_")))
            {
                RemoveRecoveryDB(database.sRecoveryDB);
            }
        }

        #endregion

        #region Corruption and search index

        private string[] CorruptionTypes(string corruptionType)
        {
            // Null or empty means all four types; otherwise the comma list is split as given, so
            // "SearchFolder, FolderView" keeps the space before FolderView.
            return (string.IsNullOrEmpty(corruptionType) ? ALL_CORRUPTION_TYPES : corruptionType).Split(',');
        }

        /// <summary>
        /// Waits for a repair request to end; its last state.
        /// </summary>
        private PSObject WaitForRepairRequest(string sRequestId)
        {
            // No timeout: the loop ends only on Succeeded or Failed, or when a shell error throws
            // out of it.
            while (true)
            {
                PSObject request = Run(CmdLetName.Get_MailboxRepairRequest, "Identity", sRequestId)[0];
                if (Prop(request, "Status") == "Succeeded" || Prop(request, "Status") == "Failed")
                {
                    return request;
                }
                Thread.Sleep(POLL_INTERVAL_MS);
            }
        }

        /// <summary>
        /// Examines the database for the entity's corruption types (all when none are named);
        /// true when nothing is corrupted.
        /// </summary>
        public bool NewMailboxRepairRequestDetect(NewMailboxRepairRequestDetectEntity entity)
        {
            // DetectOnly makes the request report corruptions without repairing them.
            PSObject request = Run(CmdLetName.New_MailboxRepairRequest, "Database", entity.rdbName,
                "CorruptionType", CorruptionTypes(entity.corruptionType), "DetectOnly", true)[0];
            entity.requestID = Prop(request, "Identity");
            // Also stored on Controller, so that GetEventLog can filter entries by this request's
            // id.
            Controller.requestID = entity.requestID;
            request = WaitForRepairRequest(entity.requestID);
            // A failed request throws rather than returning false, since false here already means
            // corruption was found.
            if (Prop(request, "Status") != "Succeeded")
            {
                throw new Exception("New mailbox repair detection request failed.");
            }
            // Compares text: "0" gives true, any other count such as "3" gives false, and a
            // missing property gives false.
            return Prop(request, "CorruptionsDetected") == "0";
        }

        /// <summary>
        /// Repairs the database's corruptions; true when the repair completes.
        /// </summary>
        public bool NewMailboxRepairRequest(NewMailboxRepairRequestEntity entity)
        {
            PSObject request = Run(CmdLetName.New_MailboxRepairRequest, "Database", entity.rdbName,
                "CorruptionType", CorruptionTypes(entity.corruptionType))[0];
            // Controller.requestID now names the repair request, so later event log lookups find
            // its entries rather than those of the detection run.
            Controller.requestID = Prop(request, "Identity");
            // False when the request ends as Failed.
            return Prop(WaitForRepairRequest(Controller.requestID), "Status") == "Succeeded";
        }

        /// <summary>
        /// Whether the log holds an entry with this instance id for the current repair request.
        /// </summary>
        public bool GetEventLog(GetEventLogEntity entity, String eventID)
        {
            // Defaults to the Application log when the entity names none.
            string logName = string.IsNullOrEmpty(entity.logName) ? "Application" : entity.logName;
            // eventID must parse as a long, or long.Parse throws. The Message filter wraps the
            // last request id in wildcards, so only entries whose text contains that id match.
            Collection<PSObject> entries = Run(CmdLetName.Get_EventLog, "LogName", logName, "ComputerName", entity.computerName,
                "InstanceId", new long[] { long.Parse(eventID) }, "Message", "*" + Controller.requestID + "*");
            if (entries.Count > 0)
            {
                // instanceID is set only on a match and left unchanged otherwise.
                entity.instanceID = eventID;
            }
            return entries.Count > 0;
        }

        /// <summary>
        /// Runs the reset-index script with its two parameters; true when it ends without error.
        /// </summary>
        public bool ResetSearchIndex(String sScriptFile, String sParam1, String sParam2)
        {
            // The second argument true runs the file's text as a script instead of treating it as
            // a command name; the two values follow by position, in order. Reading the file
            // happens outside the try, so a missing file throws to the caller.
            Command script = new Command(File.ReadAllText(sScriptFile), true);
            script.Parameters.Add(null, sParam1);
            script.Parameters.Add(null, sParam2);
            try
            {
                Run(new Collection<Command> { script });
                return true;
            }
            catch (Exception ex)
            {
                // Only errors from running the script, including a closed session, become false
                // after tracing.
                SeldaraTrace.Trace("ResetSearchIndex Exception:", ex);
                return false;
            }
        }

        #endregion

        #region Mailboxes

        /// <summary>
        /// The mailboxes of a database as "DisplayName (MailboxGuid)".
        /// </summary>
        public string[] GetMailBoxes(string sDataBase)
        {
            // The GUID in parentheses is what MailboxIdentity later takes out when the caller
            // restores one of these entries.
            return Run(CmdLetName.Get_MailboxStatistics, "Database", sDataBase)
                .Select(m => Prop(m, "DisplayName") + " (" + Prop(m, "MailboxGuid") + ")").ToArray();
        }

        public MailBoxEntity[] GetExchangeMailBoxes()
        {
            // Unlimited lifts the shell's default cap on results, so all mailboxes of the
            // organization are returned.
            return Run(CmdLetName.Get_Mailbox, "ResultSize", "Unlimited").Select(ToMailBoxEntity).ToArray();
        }

        /// <summary>
        /// The SMTP address kept here is what EWS impersonation and the grouping in
        /// RestoreEmailsToOriginal use later.
        /// </summary>
        private static MailBoxEntity ToMailBoxEntity(PSObject mailbox)
        {
            MailBoxEntity entity = new MailBoxEntity();
            entity.Name = Prop(mailbox, "DisplayName");
            entity.SMTPAddress = Prop(mailbox, "PrimarySmtpAddress");
            entity.sServerName = Prop(mailbox, "ServerName");
            return entity;
        }

        public string[] GetExchangeDomainNames()
        {
            return Run(CmdLetName.Get_AcceptedDomain).Select(d => Prop(d, "DomainName")).ToArray();
        }

        public MailBoxDataBaseEntity GetMailBoxDatabase()
        {
            // Recovery databases are left out; both arrays are filled from the same list, so
            // arrServerName[i] is the server of arrDatabaseName[i].
            List<PSObject> databases = Run(CmdLetName.Get_MailboxDatabase).Where(d => Prop(d, "Recovery") != "True").ToList();
            MailBoxDataBaseEntity entity = new MailBoxDataBaseEntity();
            entity.arrDatabaseName = databases.Select(d => Prop(d, "Name")).ToArray();
            entity.arrServerName = databases.Select(d => Prop(d, "Server")).ToArray();
            return entity;
        }

        public void NewMailBox(String sName, String sPassword, String sSMTPAddress, String sMailboxDBName)
        {
            // The SMTP address doubles as the user principal name, and the password is passed as a
            // SecureString.
            Run(CmdLetName.New_Mailbox, "Name", sName, "UserPrincipalName", sSMTPAddress,
                "Password", new NetworkCredential("", sPassword).SecurePassword, "Database", sMailboxDBName);
        }

        public string[] WellKnownFolders()
        {
            return MAIL_FOLDERS.Select(f => f.ToString()).ToArray();
        }

        public int[] WellKnownFolderNames()
        {
            // Enum values as ints, which RestoreEmailsToTarget casts back when given as
            // nTopFolderId.
            return MAIL_FOLDERS.Select(f => (int)f).ToArray();
        }

        /// <summary>
        /// A mailbox's folders: "0" those at its top, "1" the subfolders of sSubFolderPath (names
        /// joined by '/' or '\'), "2" the well-known mail folders it has.
        /// </summary>
        public string[] GetMailBoxFolders(String sMailBox, String sFolderScope, String sSubFolderPath)
        {
            // The mailbox is impersonated by SMTP address, so sMailBox must be one.
            ExchangeService service = Service(sMailBox);
            switch (sFolderScope)
            {
                case "0":
                    return Folders(service, new FolderId(WellKnownFolderName.MsgFolderRoot), FolderTraversal.Shallow).Select(f => f.DisplayName).ToArray();
                case "1":
                    // Walks the path one name at a time from the top of the information store;
                    // empty parts are dropped, so "Inbox//Old/" means Inbox then Old, and an empty
                    // path lists the top folders.
                    Folder folder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
                    foreach (string name in sSubFolderPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Names must match exactly, case included, since FindFolder compares with
                        // ==.
                        folder = FindFolder(service, folder.Id, name);
                        if (folder == null)
                        {
                            throw new Exception("The folder " + sSubFolderPath + " was not found in " + sMailBox + ".");
                        }
                    }
                    return Folders(service, folder.Id, FolderTraversal.Shallow).Select(f => f.DisplayName).ToArray();
                case "2":
                    // One bind per listed folder, up to eleven EWS calls; folders whose bind fails
                    // with a service response are left out.
                    return MAIL_FOLDERS.Where(f => WellKnownFolder(service, f) != null).Select(f => f.ToString()).ToArray();
                default:
                    throw new ArgumentException("Unknown folder scope " + sFolderScope + ".");
            }
        }

        /// <summary>
        /// The mailbox's well-known folder, or null when it has none.
        /// </summary>
        private static Folder WellKnownFolder(ExchangeService service, WellKnownFolderName name)
        {
            // Only ServiceResponseException means the folder is absent; other errors, such as a
            // failed connection, still throw.
            try
            {
                return Folder.Bind(service, name);
            }
            catch (ServiceResponseException)
            {
                return null;
            }
        }

        #endregion

        #region Mailbox restore

        /// <summary>
        /// The GUID of "DisplayName (MailboxGuid)", or the text as it is.
        /// </summary>
        private static string MailboxIdentity(string sMailbox)
        {
            // Uses the last pair of parentheses, so a display name with brackets of its own still
            // yields the GUID: "Team (old) (abc)" gives "abc". Text with no ')' after its last '('
            // is returned unchanged.
            int start = sMailbox.LastIndexOf('(');
            int end = sMailbox.LastIndexOf(')');
            return (start >= 0 && end > start) ? sMailbox.Substring(start + 1, end - start - 1) : sMailbox;
        }

        /// <summary>
        /// Restores a mailbox of the recovery database into a folder of the target mailbox;
        /// returns the restore request's identity.
        /// </summary>
        public string RestoreMailBox(string sRDBName, string sSourceMailBox, string sTargetMailbox, string sTargetFolder, string[] sIncludeFolders)
        {
            // AllowLegacyDNMismatch lets the restore proceed when the source and target mailboxes'
            // legacy DNs differ, as they do for a different target mailbox.
            List<object> parameters = new List<object> { "SourceDatabase", sRDBName, "SourceStoreMailbox", MailboxIdentity(sSourceMailBox),
                "TargetMailbox", sTargetMailbox, "TargetRootFolder", sTargetFolder, "AllowLegacyDNMismatch", true };
            // IncludeFolders is sent only when folders are given; without it the whole source
            // mailbox is restored.
            if (sIncludeFolders != null && sIncludeFolders.Length > 0)
            {
                parameters.AddRange(new object[] { "IncludeFolders", sIncludeFolders });
            }
            // The returned Identity is what MailboxRestoreRequestStatistics and
            // RemoveMailboxRestoreRequest take.
            return Prop(Run(CmdLetName.New_MailboxRestoreRequest, parameters.ToArray())[0], "Identity");
        }

        public MailboxRestoreRequestEntity MailboxRestoreRequestStatistics(String sRequestId)
        {
            // Status and PercentComplete are kept as the text the shell renders.
            PSObject statistics = Run(CmdLetName.Get_MailboxRestoreRequestStatistics, "Identity", sRequestId)[0];
            MailboxRestoreRequestEntity entity = new MailboxRestoreRequestEntity();
            entity.sStatus = Prop(statistics, "Status");
            entity.sPercentComplete = Prop(statistics, "PercentComplete");
            return entity;
        }

        public void RemoveMailboxRestoreRequest(String sRequestId)
        {
            Run(CmdLetName.Remove_MailboxRestoreRequest, "Identity", sRequestId, "Confirm", false);
        }

        #endregion

        #region Search

        /// <summary>
        /// The search's criteria as a query: subject, body, senders, recipients, date range and
        /// attachments, each only when given.
        /// </summary>
        private static string BuildQuery(SearchRecoveryDBEntity search)
        {
            // Clauses join with AND: subject "report" and senders "sales" and " hr " give
            // subject:"report" AND (from:"sales" OR from:"hr"), and no criteria give "".
            List<string> clauses = new List<string>();
            if (!string.IsNullOrEmpty(search.getSubject()))
            {
                clauses.Add("subject:\"" + search.getSubject() + "\"");
            }
            if (!string.IsNullOrEmpty(search.getBody()))
            {
                clauses.Add("body:\"" + search.getBody() + "\"");
            }
            if (search.getSenders() != null && search.getSenders().Length > 0)
            {
                clauses.Add("(" + string.Join(" OR ", search.getSenders().Select(s => "from:\"" + s.Trim() + "\"")) + ")");
            }
            if (search.getRecipients() != null && search.getRecipients().Length > 0)
            {
                clauses.Add("(" + string.Join(" OR ", search.getRecipients().Select(r => "to:\"" + r.Trim() + "\"")) + ")");
            }
            // MinValue means no start date; dates are written as yyyy-MM-dd, so the time of day is
            // dropped.
            if (search.getStartDate() != DateTime.MinValue)
            {
                clauses.Add("received>=" + search.getStartDate().ToString("yyyy-MM-dd"));
            }
            // Both MinValue and MaxValue mean no end date.
            if (search.getEndDate() != DateTime.MinValue && search.getEndDate() != DateTime.MaxValue)
            {
                clauses.Add("received<=" + search.getEndDate().ToString("yyyy-MM-dd"));
            }
            if (search.isHasAttachment())
            {
                clauses.Add("hasattachment:true");
            }
            return string.Join(" AND ", clauses);
        }

        /// <summary>
        /// When the user asked to cancel: undo what the search started, clear the request and
        /// throw the cancel message.
        /// </summary>
        private static void CheckCancel(Action undo)
        {
            // Controller.bCancelSearch is set outside this class; undo runs first so cleanup
            // happens before the throw, and the flag is cleared so the next search starts
            // uncancelled.
            if (Controller.bCancelSearch)
            {
                undo();
                Controller.bCancelSearch = false;
                throw new Exception(USER_CANCELLED_SEARCH);
            }
        }

        /// <summary>
        /// The SMTP addresses of the mailboxes, or null when there are none.
        /// </summary>
        private static string[] SMTPAddresses(MailBoxCollection sources)
        {
            // Null rather than an empty array lets callers fall back with ??.
            return (sources != null && sources.getSMTPAddresses() != null && sources.getSMTPAddresses().Length > 0) ? sources.getSMTPAddresses() : null;
        }

        public string SearchRecoveryDB(SearchRecoveryDBEntity search)
        {
            // The search's identity becomes both the search name and its result folder's name.
            return SearchRecoveryDB(search, search.getIdentity());
        }

        /// <summary>
        /// Searches the source mailboxes and copies what matches into the folder sFolder of the
        /// Discovery Search Mailbox, one subfolder per source mailbox; returns the folder's name.
        /// </summary>
        public string SearchRecoveryDB(SearchRecoveryDBEntity search, string sFolder)
        {
            MailBoxCollection sources = search.getSourceMailboxesEntity();
            // Sources are the SMTP addresses when there are any, otherwise the collection's
            // mailbox names; results go to the Discovery Search Mailbox by display name, and an
            // empty query is passed as is.
            Run(CmdLetName.New_MailboxSearch, "Name", sFolder, "SourceMailboxes", SMTPAddresses(sources) ?? sources.getMailBoxes(),
                "TargetMailbox", SpecialMailBox.DefaultDiscoverySearchMailboxDisplayName, "SearchQuery", BuildQuery(search));
            Run(CmdLetName.Start_MailboxSearch, "Identity", sFolder);
            while (true)
            {
                // Cancel is checked before each poll; its undo stops and removes the search and
                // deletes the result folder it made.
                CheckCancel(delegate ()
                {
                    Run(CmdLetName.Stop_MailboxSearch, "Identity", sFolder, "Confirm", false);
                    Run(CmdLetName.Remove_MailboxSearch, "Identity", sFolder, "Confirm", false);
                    DeleteRecoveryFolder(sFolder);
                });
                // Status is compared as text: Succeeded ends the loop, Failed or Stopped throws,
                // and anything else waits a second and polls again.
                string status = Prop(Run(CmdLetName.Get_MailboxSearch, "Identity", sFolder)[0], "Status");
                if (status == "Succeeded")
                {
                    break;
                }
                if (status == "Failed" || status == "Stopped")
                {
                    throw new Exception("The mailbox search " + sFolder + " ended as " + status + ".");
                }
                Thread.Sleep(POLL_INTERVAL_MS);
            }
            // The search object is removed after success; the folder name is returned for
            // GetEmailsFromSearchResults to read.
            Run(CmdLetName.Remove_MailboxSearch, "Identity", sFolder, "Confirm", false);
            return sFolder;
        }

        /// <summary>
        /// Restores a recovery database mailbox into the search's recovery mailbox, under a folder
        /// named by the search's identity; waits for the request and returns its status.
        /// </summary>
        public string SearchRecoveryDB2013(SearchRecoveryDBEntity search, string sMailboxGuid)
        {
            // The search's identity names both the request and the target root folder, and the
            // source mailbox is given by its GUID in the recovery database.
            string requestId = Prop(Run(CmdLetName.New_MailboxRestoreRequest, "Name", search.getIdentity(),
                "SourceDatabase", search.getRecoveryDBName(), "SourceStoreMailbox", sMailboxGuid,
                "TargetMailbox", search.getRecoveryMailboxName(), "TargetRootFolder", search.getIdentity(),
                "AllowLegacyDNMismatch", true)[0], "Identity");
            while (true)
            {
                // A cancel removes the restore request before the cancel exception is thrown.
                CheckCancel(delegate () { RemoveMailboxRestoreRequest(requestId); });
                string status = MailboxRestoreRequestStatistics(requestId).sStatus;
                // The final status is returned as text, so Failed does not throw and the caller
                // must check the value; any other status keeps polling.
                if (status == "Completed" || status == "Failed")
                {
                    return status;
                }
                Thread.Sleep(POLL_INTERVAL_MS);
            }
        }

        #endregion

        #region E-mails

        private ExchangeService Service(string sMailbox)
        {
            // The EWS address of the CAS node is looked up through the shell on every call, so
            // each service built costs one shell command.
            return Service(sMailbox, GetEWSURL(Controller.CASNodeName));
        }

        /// <summary>
        /// An EWS service at the address, with the CAS account, impersonating the mailbox if one
        /// is given.
        /// </summary>
        private ExchangeService Service(string sMailbox, string sEwsUrl)
        {
            string user = Controller.CASUserName;
            string domain = sDomainName;
            if (user.Contains("\\"))
            {
                domain = user.Substring(0, user.IndexOf('\\'));
                user = user.Substring(user.IndexOf('\\') + 1);
            }
            // The requested schema is Exchange2010_SP1 whatever the server's version.
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
            service.Credentials = new WebCredentials(user, Controller.CASPassword, domain);
            // An empty or malformed address throws UriFormatException here.
            service.Url = new Uri(sEwsUrl);
            if (sMailbox != null)
            {
                // Every call on this service then acts inside that mailbox, which requires the CAS
                // account to hold impersonation rights for it.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, sMailbox);
            }
            return service;
        }

        private MailBoxEntity Mailbox(string sIdentity)
        {
            // Throws when no mailbox matches, either from Run's error or from indexing an empty
            // result.
            return ToMailBoxEntity(Run(CmdLetName.Get_Mailbox, "Identity", sIdentity)[0]);
        }

        private string DiscoveryMailbox()
        {
            // The Discovery Search Mailbox is found by display name; its SMTP address is what EWS
            // impersonates.
            return Mailbox(SpecialMailBox.DefaultDiscoverySearchMailboxDisplayName).SMTPAddress;
        }

        private static List<Folder> Folders(ExchangeService service, FolderId parent, FolderTraversal traversal)
        {
            List<Folder> folders = new List<Folder>();
            // Pages of up to 100: after each page the offset moves to NextPageOffset until
            // MoreAvailable is false, so 250 subfolders take three requests.
            FolderView view = new FolderView(PAGE_SIZE);
            view.Traversal = traversal;
            FindFoldersResults results;
            do
            {
                results = service.FindFolders(parent, view);
                folders.AddRange(results.Folders);
                view.Offset = results.NextPageOffset ?? 0;
            } while (results.MoreAvailable);
            return folders;
        }

        private static Folder FindFolder(ExchangeService service, FolderId parent, string sName)
        {
            // Exact, case-sensitive match on direct children only; the first match wins when names
            // repeat, and null means none.
            return Folders(service, parent, FolderTraversal.Shallow).FirstOrDefault(f => f.DisplayName == sName);
        }

        private static List<Item> Items(ExchangeService service, FolderId folder, string sQuery)
        {
            List<Item> items = new List<Item>();
            ItemView view = new ItemView(PAGE_SIZE);
            FindItemsResults<Item> results;
            do
            {
                // A null query lists every item; otherwise the query string filters on the server.
                results = service.FindItems(folder, sQuery, view);
                items.AddRange(results.Items);
                view.Offset = results.NextPageOffset ?? 0;
            } while (results.MoreAvailable);
            return items;
        }

        /// <summary>
        /// 0 takes every e-mail, 1 only those with attachments, 2 only those without.
        /// </summary>
        private static bool AttachmentFilter(EmailMessage message, int iAttachmentStatus)
        {
            // 1 keeps e-mails with attachments and 2 those without; any value other than 0 or 1
            // behaves like 2.
            return iAttachmentStatus == 0 || message.HasAttachments == (iAttachmentStatus == 1);
        }

        private static EmailAddress[] ToAddresses(IEnumerable<Microsoft.Exchange.WebServices.Data.EmailAddress> addresses)
        {
            // Copies into the program's own EmailAddress type, which shares the short name with
            // the EWS type, hence the full name on the parameter.
            return addresses.Select(a => new EmailAddress { Address = a.Address, Name = a.Name }).ToArray();
        }

        private static EmailEntity ToEmailEntity(EmailMessage message, string sFolderName, MailBoxEntity original)
        {
            EmailEntity email = new EmailEntity();
            email.BccRecipients = ToAddresses(message.BccRecipients);
            email.Body = message.Body;
            email.CcRecipients = ToAddresses(message.CcRecipients);
            email.Culture = message.Culture;
            email.DateTimeCreated = message.DateTimeCreated;
            email.DateTimeReceived = message.DateTimeReceived;
            email.DateTimeSent = message.DateTimeSent;
            email.FromAddress = message.From == null ? "" : message.From.Address;
            email.FromName = message.From == null ? "" : message.From.Name;
            email.HasAttachments = message.HasAttachments;
            // UniqueId is what the restore and download methods bind with later, in the mailbox
            // recorded in sResultsMailbox.
            email.Id = message.Id.UniqueId;
            email.Importance = message.Importance.ToString();
            email.LastModifiedName = message.LastModifiedName;
            email.LastModifiedTime = message.LastModifiedTime;
            // The MIME bytes are decoded as UTF-8 for display; restoring binds the message again
            // and copies its MIME content rather than this string.
            email.MimeContent = Encoding.UTF8.GetString(message.MimeContent.Content);
            email.ParentFolderId = message.ParentFolderId.UniqueId;
            email.OriginalMailBox = original;
            email.ParentFolderName = sFolderName;
            email.ReceivedByAddress = message.ReceivedBy.Address;
            email.ReceivedByName = message.ReceivedBy.Name;
            email.Size = message.Size.ToString();
            email.Subject = message.Subject;
            email.ToRecipients = ToAddresses(message.ToRecipients);
            return email;
        }

        /// <summary>
        /// The e-mails of a folder and the folders below it that match the query.
        /// </summary>
        private List<EmailEntity> ReadEmails(ExchangeService service, Folder top, string sQuery, int iAttachmentStatus, MailBoxEntity original)
        {
            List<EmailEntity> emails = new List<EmailEntity>();
            // The top folder first, then every folder below it at any depth; cancel is checked
            // before each folder, with nothing to undo.
            foreach (Folder folder in new[] { top }.Concat(Folders(service, top.Id, FolderTraversal.Deep)))
            {
                CheckCancel(delegate () { });
                foreach (Item item in Items(service, folder.Id, sQuery))
                {
                    EmailMessage message = item as EmailMessage;
                    if (message != null && AttachmentFilter(message, iAttachmentStatus))
                    {
                        // Found items carry only summary properties, so each match is bound again
                        // to load body, MIME content and recipients, one extra request per e-mail;
                        // items that are not e-mails are skipped.
                        emails.Add(ToEmailEntity(EmailMessage.Bind(service, message.Id), folder.DisplayName, original));
                    }
                }
            }
            return emails;
        }

        private static Folder ResultFolder(ExchangeService service, string sMailbox, string sFolderName)
        {
            // Only top-level folders of the mailbox are searched, by exact name.
            Folder folder = FindFolder(service, new FolderId(WellKnownFolderName.MsgFolderRoot), sFolderName);
            if (folder == null)
            {
                throw new Exception("The folder " + sFolderName + " was not found in " + sMailbox + ".");
            }
            return folder;
        }

        public EmailEntity[] GetEmailsFromSearchResults(String sFolderName)
        {
            return GetEmailsFromSearchResults(sFolderName, 0);
        }

        /// <summary>
        /// The e-mails a search put into its folder of the Discovery Search Mailbox; each one's
        /// original mailbox is the one its subfolder is named after.
        /// </summary>
        public EmailEntity[] GetEmailsFromSearchResults(String sFolderName, Int32 iAttachmentStatus)
        {
            string discovery = DiscoveryMailbox();
            ExchangeService service = Service(discovery);
            List<EmailEntity> emails = new List<EmailEntity>();
            // Each subfolder of the result folder is read separately, and its display name is
            // looked up as a mailbox to fill OriginalMailBox; a name that matches no mailbox makes
            // that lookup throw.
            foreach (Folder source in Folders(service, ResultFolder(service, discovery, sFolderName).Id, FolderTraversal.Shallow))
            {
                emails.AddRange(ReadEmails(service, source, null, iAttachmentStatus, Mailbox(source.DisplayName)));
            }
            // Recorded only after every folder was read, so later copy and download calls bind
            // these ids in the Discovery Search Mailbox where they live.
            sResultsMailbox = discovery;
            return emails.ToArray();
        }

        /// <summary>
        /// The e-mails under a folder of the search's recovery mailbox that match its criteria.
        /// </summary>
        public EmailEntity[] GetEmailsFromRestoredMailBoxes(SearchRecoveryDBEntity search, String sFolderName, Int32 iAttachmentStatus)
        {
            string mailbox = search.getRecoveryMailboxName();
            ExchangeService service = Service(mailbox);
            string[] addresses = SMTPAddresses(search.getSourceMailboxesEntity());
            // The original is the first source address when there are any, else the recovery
            // mailbox itself; every e-mail shares it, so RestoreEmailsToOriginal sends them all to
            // that one mailbox.
            MailBoxEntity original = addresses != null ? Mailbox(addresses[0]) : Mailbox(mailbox);
            // Here the search's own criteria filter the items, unlike the discovery path, which
            // takes everything its search copied.
            List<EmailEntity> emails = ReadEmails(service, ResultFolder(service, mailbox, sFolderName), BuildQuery(search), iAttachmentStatus, original);
            sResultsMailbox = mailbox;
            return emails.ToArray();
        }

        /// <summary>
        /// Puts a copy of each e-mail into the folder sTargetFolderName of each target mailbox,
        /// made under the well-known folder nTopFolderId (-1: the top of the mailbox) when it is
        /// not there yet; returns the number of copies.
        /// </summary>
        public int RestoreEmailsToTarget(String[] arrMailID, MailBoxEntity[] sTargetMailbox, int nTopFolderId, String sTargetFolderName)
        {
            // Ids are bound in the mailbox of the last listing, or the Discovery Search Mailbox if
            // none ran; all MIME contents are loaded before any target is touched, so a bad id
            // fails before anything is copied.
            ExchangeService source = Service(sResultsMailbox ?? DiscoveryMailbox());
            List<MimeContent> contents = arrMailID.Select(id => EmailMessage.Bind(source, new ItemId(id)).MimeContent).ToList();
            int nCounter = 0;
            foreach (MailBoxEntity target in sTargetMailbox)
            {
                ExchangeService service = Service(target.SMTPAddress);
                // -1 means the top of the information store; any other value is cast to
                // WellKnownFolderName, such as a value from WellKnownFolderNames.
                FolderId parent = nTopFolderId == -1 ? new FolderId(WellKnownFolderName.MsgFolderRoot) : new FolderId((WellKnownFolderName)nTopFolderId);
                // An existing folder with that exact name is reused, so a second run adds further
                // copies into the same folder.
                Folder folder = FindFolder(service, parent, sTargetFolderName);
                if (folder == null)
                {
                    folder = new Folder(service);
                    folder.DisplayName = sTargetFolderName;
                    folder.Save(parent);
                }
                // Copies are new items built from the MIME content; the count grows once per
                // e-mail per target, so 3 e-mails to 2 mailboxes return 6.
                foreach (MimeContent content in contents)
                {
                    EmailMessage copy = new EmailMessage(service);
                    copy.MimeContent = content;
                    copy.Save(folder.Id);
                    nCounter++;
                }
            }
            return nCounter;
        }

        /// <summary>
        /// Puts a copy of each e-mail into the folder sTargetFolderName of its original mailbox;
        /// returns the number of copies.
        /// </summary>
        public int RestoreEmailsToOriginal(EmailEntity[] arrEmailEntity, String sTargetFolderName)
        {
            int nCounter = 0;
            // Groups by original SMTP address ignoring case, so each mailbox gets one call with
            // all its e-mails; each call still binds the ids in the mailbox of the last listing.
            foreach (IGrouping<string, EmailEntity> emails in arrEmailEntity.GroupBy(e => e.OriginalMailBox.SMTPAddress, StringComparer.OrdinalIgnoreCase))
            {
                // -1 puts the folder at the top of each original mailbox.
                nCounter += RestoreEmailsToTarget(emails.Select(e => e.Id).ToArray(), new[] { emails.First().OriginalMailBox }, -1, sTargetFolderName);
            }
            return nCounter;
        }

        /// <summary>
        /// Saves the file attachments of each e-mail under sDownloadPath; returns the number of
        /// e-mails handled.
        /// </summary>
        public int DownloadFileAttachments(EmailEntity[] arrEmailEntity, String sDownloadPath)
        {
            ExchangeService source = Service(sResultsMailbox ?? DiscoveryMailbox());
            // CreateDirectory makes any missing folders on the path and does nothing when it
            // exists.
            Directory.CreateDirectory(sDownloadPath);
            int nCounter = 0;
            foreach (EmailEntity email in arrEmailEntity)
            {
                // Only file attachments are saved, each under its own name in sDownloadPath; item
                // attachments are skipped.
                foreach (FileAttachment attachment in EmailMessage.Bind(source, new ItemId(email.Id)).Attachments.OfType<FileAttachment>())
                {
                    attachment.Load(Path.Combine(sDownloadPath, attachment.Name));
                }
                // Counts e-mails, not files: an e-mail with no file attachments still counts as
                // one.
                nCounter++;
            }
            return nCounter;
        }

        /// <summary>
        /// Deletes the folders that searches and restores made at the top of the Discovery Search
        /// Mailbox: all but its well-known folders.
        /// </summary>
        public void DeleteRecoveryFolders()
        {
            ExchangeService service = Service(DiscoveryMailbox());
            HashSet<string> wellKnown = new HashSet<string>();
            // Binds each value of the enum once and collects the ids of those the mailbox has;
            // absent names come back null and are skipped.
            foreach (WellKnownFolderName name in Enum.GetValues(typeof(WellKnownFolderName)))
            {
                Folder folder = WellKnownFolder(service, name);
                if (folder != null)
                {
                    wellKnown.Add(folder.Id.UniqueId);
                }
            }
            // Every top-level folder whose id is not in that set is hard deleted, which bypasses
            // Deleted Items.
            foreach (Folder folder in Folders(service, new FolderId(WellKnownFolderName.MsgFolderRoot), FolderTraversal.Shallow))
            {
                if (!wellKnown.Contains(folder.Id.UniqueId))
                {
                    folder.Delete(DeleteMode.HardDelete);
                }
            }
        }

        public void DeleteRecoveryFolder(String sFolderName)
        {
            ExchangeService service = Service(DiscoveryMailbox());
            // Only a top-level folder with exactly that name is deleted; when none is found
            // nothing happens.
            Folder folder = FindFolder(service, new FolderId(WellKnownFolderName.MsgFolderRoot), sFolderName);
            if (folder != null)
            {
                folder.Delete(DeleteMode.HardDelete);
            }
        }

        #endregion
    }
}
