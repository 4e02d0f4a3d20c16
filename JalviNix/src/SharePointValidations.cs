/*
 * Runs the checks made before a farm backup or restore. It checks that the server has a local
 * farm, that the current or an impersonated user is a farm administrator, that the backup folder
 * exists with Full Control for a given identity, that a component name resolves to exactly one
 * object, and that the volume has room. Methods report through the static Controller.success and
 * Controller.statusMessage instead of throwing. Each message is placed in front of the earlier
 * text, so statusMessage reads newest first. A successful credential check leaves that user
 * impersonated, so checks that follow run under that identity.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.IO;
using System.Security.AccessControl;
using Microsoft.SharePoint.Administration;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Administration.Backup;

namespace JalviNix
{
    [Guid("7A5A39AD-32E4-49B8-A44B-24EE80F6221D")]
    public class SharePointValidations
    {
        /// <summary>
        /// Set by CheckSPFarm; no other member here reads it, since IsCurrentUserFarmAdmin goes to
        /// SPFarm.Local directly.
        /// </summary>
        private SPFarm myFarm;

        /// <summary>
        /// Returns the localized message that is also stored in Controller.success, so callers get
        /// text rather than a flag. An exception while reading the farm gives the same not-exist
        /// message as a null farm.
        /// </summary>
        public string CheckSPFarm()
        {
            Controller.success = string.Empty;
            try
            {
                // A server that is not joined to a farm has no local farm.
                myFarm = SPFarm.Local;
                Controller.success = Utility.GetString(myFarm != null ? "Success_SP_Farm_Exist" : "Error_SP_Farm_Not_Exist");
                // The new message goes in front of the old text, and a newline is appended at the
                // end as well. From an empty statusMessage, adding A gives A and two newlines.
                // Adding B after that gives B, a newline, A and three newlines, so trailing
                // newlines pile up.
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckSPFarm Exception:", ex);
                Controller.success = Utility.GetString("Error_SP_Farm_Not_Exist");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
            }
            return Controller.success;
        }


        /// <summary>
        /// Never throws. Any error is logged and reported as "not an administrator".
        /// </summary>
        private static bool IsCurrentUserFarmAdmin()
        {
            bool isFarmAdmin = false;
            try
            {
                // Both checks run as the caller (or the user impersonated for it): an elevated
                // block would check the application pool identity instead.
                isFarmAdmin = SPFarm.Local.CurrentUserIsAdministrator(true);
                // The Farm Administrators group is checked only when the farm-level test says no,
                // so either test alone can grant the result.
                if (!isFarmAdmin)
                {
                    SPAdministrationWebApplication webapp = SPAdministrationWebApplication.Local;
                    // The group is looked up in the first web of Central Administration's first
                    // site collection. Both objects are opened here, so the using blocks dispose
                    // them.
                    using (Microsoft.SharePoint.SPSite site = webapp.Sites[0])
                    using (Microsoft.SharePoint.SPWeb web = site.AllWebs[0])
                    {
                        // The group is looked up by its English name. An absent group throws, and
                        // the catch turns that into false.
                        Microsoft.SharePoint.SPGroup farmAdmGrp = web.SiteGroups["Farm Administrators"];
                        isFarmAdmin = farmAdmGrp.ContainsCurrentUser;
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("IsCurrentUserFarmAdmin Exception:", ex);
                // The exception text also goes into statusMessage, so the caller can see why the
                // check failed even though the result only says not an administrator.
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
            return isFarmAdmin;
        }

        /// <summary>
        /// When userType is true, the check runs against the identity already making the call. When
        /// it is false, the method logs on with domainName, userName and password and checks that
        /// account. Controller.success is not reset here, so if an exception escapes the branches,
        /// the return value is whatever the previous check left.
        /// </summary>
        public string CheckFarmAdministrator(string domainName, string userName, string password, bool userType)
        {
            try
            {                
  
                if (userType == true)
                {
                    if (!IsCurrentUserFarmAdmin())
                    {
                        Controller.success = Utility.GetString("Error_Current_User_Not_Farm_Admin");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                    }
                    else
                    {
                        Controller.success = Utility.GetString("Success_Current_User_Is_Farm_Admin");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                    }
                }
                else if (userType == false)
                {
                    // Missing, empty or whitespace-only credentials are rejected before any logon
                    // attempt.
                    if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
                    {
                        Controller.success = Utility.GetString("Error_Invaild_Credential");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                    }
                    else if (!Utility.ImpersonateValidUser(userName, domainName, password))
                    {
                        // ImpersonateValidUser returns false for a failed revert, a rejected
                        // logon, a failed token copy or an exception.
                        Controller.success = Utility.GetString("Error_Impers_Failed");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                    }
                    else if (!IsCurrentUserFarmAdmin())
                    {
                        Controller.success = Utility.GetString("Error_Current_User_Not_Farm_Admin");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                        // Only this branch reverts, so a non-admin account is not left
                        // impersonated. On success below, the impersonation stays in effect for
                        // whatever runs next on this thread.
                        Utility.UndoImpersonation();
                    }
                    else
                    {
                        Controller.success = Utility.GetString("Success_Current_User_Is_Farm_Admin");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckFarmAdministrator Exception:", ex);
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
            return Controller.success;

        }

        /// <summary>
        /// Makes sure path exists and that userIdentity has Full Control on it, creating the folder
        /// and adding an Allow rule when needed. Status lines go into statusMessage as each step
        /// happens. The returned string, also copied into Controller.success, is the completion
        /// message when nothing throws; otherwise it is the last message set before the exception.
        /// </summary>
        public string CheckBackupLoc(string path, string userIdentity)
        {            
            string success = string.Empty;
            try
            {
                if (!Directory.Exists(path))
                {
                    success = Utility.GetString("Error_Invalid_Backup_Path");
                    Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    success = Utility.GetString("Info_Creating_New_Folder");
                    Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    // Try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(path);
                    // CreateDirectory also creates any missing parent folders, and throws into the
                    // catch when the path cannot be created.
                    if (di.Exists)
                    {
                        success = Utility.GetString("Info_New_Folder_Created");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                        success = Utility.GetString("Info_Setting_New_Folder_Permission");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                        // Add Access rule for the inheritance                       
                        DirectorySecurity ds = di.GetAccessControl();

                        // ObjectInherit|ContainerInherit without InheritOnly grants Full Control on
                        // the folder itself and on the files and subfolders created inside.
                        ds.AddAccessRule(new FileSystemAccessRule(userIdentity,
                                                               FileSystemRights.FullControl,
                                                               InheritanceFlags.ObjectInherit |
                                                               InheritanceFlags.ContainerInherit,
                                                               PropagationFlags.None,
                                                               AccessControlType.Allow));
                        // Writing the ACL back is what applies the rule; AddAccessRule alone only
                        // changes the in-memory DirectorySecurity. A userIdentity that cannot be
                        // resolved to an account throws and ends in the catch.
                        di.SetAccessControl(ds);
                        success = Utility.GetString("Info_New_Folder_Permission_Given");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    }
                    else
                    {
                        success = Utility.GetString("Error_Folder_Not_Created");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    }
                }
                else
                {
                    success = Utility.GetString("Success_Valid_Backup_Path");
                    Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    success = Utility.GetString("Info_Checking_Folder_Permission");
                    Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    // When the permission probe fails, the same rule is added, as for a new
                    // folder. Setting the ACL needs rights to change permissions, or it throws
                    // into the catch.
                    if (!CheckBackupFolderPermission(path, userIdentity))
                    {
                        // Also reached when the ACL could not be read at all, since the probe
                        // counts that as not permitted.
                        success = Utility.GetString("Error_User_Have_No_Permission");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";

                        // This branch has no DirectoryInfo yet, so one is built from path to read
                        // and write the ACL.
                        DirectoryInfo di = new DirectoryInfo(path);
                        success = Utility.GetString("Info_Setting_New_Folder_Permission");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                        DirectorySecurity ds = di.GetAccessControl();
                        ds.AddAccessRule(new FileSystemAccessRule(userIdentity,
                                                           FileSystemRights.FullControl,
                                                           InheritanceFlags.ObjectInherit |
                                                           InheritanceFlags.ContainerInherit,
                                                           PropagationFlags.None,
                                                           AccessControlType.Allow));
                        di.SetAccessControl(ds);
                        success = Utility.GetString("Info_New_Folder_Permission_Given");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    }
                    else
                    {
                        // Nothing is changed on the folder when the permission is already present.
                        success = Utility.GetString("Success_User_Have_Permission");
                        Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
                    }
                }

                // Every path that does not throw ends here, including the one where the folder was
                // not created. The returned text is therefore the completion message in both
                // cases, and the actual outcome shows only in statusMessage.
                success = Utility.GetString("Success_Backup_Loc_Completed");
                Controller.statusMessage = success + "\n" + Controller.statusMessage + "\n";
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckBackupLoc Exception:", ex);
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
            // This runs after the catch, so Controller.success also receives the partial message
            // when an exception stopped the checks.
            Controller.success = success;
            return success;
        }

        /// <summary>
        /// Returns true as soon as an Allow rule, explicit or inherited, gives userIdentity (a user
        /// name, with or without its domain) Full Control. Unreadable ACLs, such as a network
        /// share the caller cannot read, count as not permitted.
        /// </summary>
        public bool CheckBackupFolderPermission(string directoryPath, string userIdentity)
        {
            bool folderPermitted = false;
            string success = string.Empty;
            try
            {
                // Rules are read with both explicit and inherited entries and mapped to account
                // names. Only the part after the last backslash is compared, case-insensitively,
                // so a rule for DOMAIN\backupuser matches userIdentity backupuser and also
                // OTHER\backupuser.
                foreach ( FileSystemAccessRule rule in 
                    System.IO.Directory.GetAccessControl(directoryPath).GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Deny rules are skipped rather than counted against the user. A group's rule
                    // matches only if the group's name equals the user name. Modify without Full
                    // Control fails the bit test, because all FullControl bits must be set.
                    if (rule.AccessControlType == AccessControlType.Allow
                        && rule.IdentityReference.Value.Split('\\').Last().Equals(userIdentity.Split('\\').Last(), StringComparison.OrdinalIgnoreCase)
                        && (rule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                    {
                        folderPermitted = true;
                        break;
                    }
                }
            }                        
            catch (UnauthorizedAccessException uae)
            {
                SeldaraTrace.Trace("CheckBackupFolderPermission Exception:", uae);
                folderPermitted = false; // no permission on network share location - throws UnauthorizedAccessException
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckBackupFolderPermission Exception:", ex);
                // Any other failure, such as a folder that does not exist, also gives false.
                folderPermitted = false;
            }
            if (!folderPermitted)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// check that there is one valide component name
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="operationGUID"></param>
        /// <returns></returns>
        public static SPBackupRestoreObject EnsureUniqueValidComponentName(SPBackupRestoreSettings settings, ref Guid operationGUID)
        {
            // Stays null unless exactly one component matches, so callers must check for null.
            // Zero matches, several matches and exceptions each leave a different message in
            // statusMessage.
            SPBackupRestoreObject component = null;
            string success = string.Empty;
            try
            {
                // call findItems to validate the GUID
                SPBackupRestoreObjectCollection components = SPBackupRestoreConsole.FindItems(operationGUID, settings.IndividualItem);

                // FindItems looks up settings.IndividualItem within the operation identified by
                // operationGUID. operationGUID is passed by ref but is only read here.
                if (components.Count <= 0)
                {
                    Controller.statusMessage = Utility.GetString("Error_No_Compnt") + "\n" + Controller.statusMessage + "\n";
                }
                else if (components.Count > 1)
                {
                    // For example, a name shared by two components lands here, and the method
                    // returns null rather than picking one.
                    Controller.statusMessage = Utility.GetString("Error_Ambiguous_Compnt_Name") + "\n" + Controller.statusMessage + "\n";
                }
                else
                {
                    //this is what we're looking for   
                    component = components[0];
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("EnsureUniqueValidComponentName Exception:", ex);
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
            return component;
        }

        /// <summary>
        /// Check disk space at given location.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="backup"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool EnsureEnoughDiskSpace(string location, Guid backup, SPBackupRestoreObject node)
        {
            string success = string.Empty;
            // Starts as true; only the too-small branches and the outer catch set it to false.
            bool retVal = true;
            try
            {
                Controller.statusMessage = Utility.GetString("Info_Checking_Disk_Space") + "\n" + Controller.statusMessage + "\n";
                // DiskSizeRequired estimates the bytes that the operation identified by backup
                // needs for node. An exception from it is not caught locally; it reaches the outer
                // catch and gives false.
                ulong required = SPBackupRestoreConsole.DiskSizeRequired(backup, node);
                ulong totalCapacity = 0;
                ulong freeDiskSpace = 0;

                try
                {
                    SPBackupRestoreConsole.DiskSize(location, out totalCapacity, out freeDiskSpace);
                }
                catch
                {
                    // If the disk size cannot be read, both values become ulong.MaxValue. Then
                    // required can never exceed freeDiskSpace, so the first test passes and only
                    // the later checks can reject.
                    freeDiskSpace = ulong.MaxValue;
                    totalCapacity = ulong.MaxValue;
                }

                // The backup must fit into the space still free on the volume.
                if (required > freeDiskSpace)
                {
                    // For example, 10 GB required against 4 GB free lands here, and the method
                    // returns false.
                    Controller.statusMessage = Utility.GetString("Error_Size_Of_Backup_Loc_Small") + "\n" + Controller.statusMessage + "\n";
                    retVal = false;
                }
                else
                {
                    // A required size of ulong.MaxValue means the size could not be computed. Zero
                    // capacity means an unreadable volume. Both are treated as too small.
                    if (required == ulong.MaxValue || (totalCapacity == 0))
                    {
                        Controller.statusMessage = Utility.GetString("Error_Size_Of_Backup_Loc_Small") + "\n" + Controller.statusMessage + "\n";
                        retVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("EnsureEnoughDiskSpace Exception:", ex);
                // Any exception outside the disk-size read gives false after its message is
                // recorded.
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
                retVal = false;
            }
            return retVal;
        }

    }
}
