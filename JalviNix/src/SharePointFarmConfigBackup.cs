using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration.Backup;

namespace JalviNix
{
    /// <summary>
    /// The SharePoint calls here run on delegate threads while the calling worker thread blocks,
    /// and progress goes into the Controller statics.
    /// </summary>
    [Guid("296D61CD-A96E-49AA-924F-742036640A39")]
    public class SharePointFarmConfigBackup
    {
        //Instance delegates to go with async operations against Farm Backup methods
        private delegate Guid CreateBackupRestoreDelegate(SPBackupSettings backupSettings);
        private delegate void RunDelegate(Guid guid, SPBackupRestoreObject backupObject);

        /// <summary>
        /// Create backup settings needed for farm backup and return backupop GUID
        /// </summary>
        /// <param name="backupSettings">It holds backup settings like dir loc,verbose etc</param>
        private Guid CallCreateBackupRestoreAsyn(SPBackupSettings backupSettings)
        {           
            // Returns the id that every later SPBackupRestoreConsole call for this job must use.
            return SPBackupRestoreConsole.CreateBackupRestore(backupSettings);
        }

        /// <summary>
        /// Creates the SPBackrestoreObject which perform the actual backup of farm config/all
        /// </summary>
        /// <param name="guid">Backupop GUID needed for backup operation</param>
        private void CallRunAsyn(Guid guid, SPBackupRestoreObject obj_SPBackupRestoreObject)
        {
            string errorStr = string.Empty;

            try
            {
                // A false result is turned into an exception; the catch marks the backup failed and
                // hands the exception on through EndInvoke.
                if (!SPBackupRestoreConsole.Run(guid, obj_SPBackupRestoreObject))
                {
                    errorStr = Utility.GetString("Error_Full_Farm_Config_Backup_Failed");
                    Controller.statusMessage = errorStr + "\n" + Controller.statusMessage + "\n";
                    throw new Exception(errorStr);
                }
            }
            catch (Exception exp)
            {
                SeldaraTrace.Trace("CallRunAsyn Exception:", exp);
                Controller.success = Utility.GetString("Error_Full_Farm_Config_Backup_Failed");
                throw;
            }
        }

        /// <summary>
        /// Core backup process
        /// </summary>
        /// <param name="backupDirpath">backup location</param>
        /// <param name="isConfigonly">Backup of configuration file or all</param>
        public void ExecuteFarmBackup(string backupDirpath,bool isConfigonly)
        {
           
            try
            {
                Controller.success = Utility.GetString("Info_Intialize_Backup");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                string dirPath = backupDirpath;
                // Backup always uses the Full method, which needs no earlier backup in the folder.
                string methodType = SPBackupMethodType.Full.ToString();

                Controller.success = Utility.GetString("Info_Getting_Backup_Config_Settings");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                SPBackupSettings obj_backupSettings = SPBackupRestoreSettings.GetBackupSettings(dirPath, methodType);

                // "Farm" is the component name that FindItems must resolve to exactly one object.
                obj_backupSettings.IndividualItem = "Farm";
                obj_backupSettings.IsVerbose = true;
                obj_backupSettings.UpdateProgress = 10;
                // UpdateProgress and BackupThreads are both 10; the other settings come from
                // GetBackupSettings.
                obj_backupSettings.BackupThreads = 10;
                          
                obj_backupSettings.ConfigurationOnly = isConfigonly;

                //Prepare dummy delegate for async firing
                CreateBackupRestoreDelegate createBackupRestore = CallCreateBackupRestoreAsyn;

                //Initial method call to get backup guid, this is needed to identify validate backup instance of SPBackrestoreObject to go
                IAsyncResult createResult = createBackupRestore.BeginInvoke(obj_backupSettings, null, null);

                Controller.success = Utility.GetString("Info_Getting_Backup_Guid");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                // Blocks until the id is created, so BeginInvoke here gives no parallel work; it
                // just moves the call to a pool thread.
                createResult.AsyncWaitHandle.WaitOne();
                Guid operationGuid = createBackupRestore.EndInvoke(createResult);

                Controller.success = Utility.GetString("Info_Ensuring_User_Has_Valid_Compnt");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                //Transit the control to Farm validations where farm configuration file could be verified and inspected it before actual backup
                SharePointValidations obj_sharepointValidations = new SharePointValidations();
                // operationGuid is passed by ref, so the id used by SetActive and Run is the value
                // this call leaves.
                SPBackupRestoreObject obj_SPBackupRestoreObject = SharePointValidations.EnsureUniqueValidComponentName(
                               obj_backupSettings,
                               ref operationGuid);

                bool isFarmSpaceCompliant = false;
                if (obj_SPBackupRestoreObject != null)
                {
                        Controller.success = Utility.GetString("Success_User_With_Valid_Compnt");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                        // Disk space is only checked when one component was found; otherwise
                        // isFarmSpaceCompliant stays false and the backup is skipped.
                        isFarmSpaceCompliant = SharePointValidations.EnsureEnoughDiskSpace(backupDirpath, operationGuid, obj_SPBackupRestoreObject);
                }

                if (isFarmSpaceCompliant)
                {
                        Controller.success = Utility.GetString("Info_Disk_Space_Avail");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                        try
                        {
                            Controller.success = Utility.GetString("Info_Excecuting_Backup");
                            Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                            //SetActive sets a value that indicates whether the current job is enabled or not.
                            //This is typically used before runing a job (backup or restore) or obtaining job details
                            if (!SPBackupRestoreConsole.SetActive(operationGuid))
                            {
                                Controller.success = Utility.GetString("Info_Backup_Is_Already_Progress");
                                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                                throw new Exception(Controller.success);
                            }

                            //Prepare the nondeligate instance to fire the backup based on guIdboperation
                            RunDelegate run = CallRunAsyn;

                            Controller.success = Utility.GetString("Info_Backup_Running_Synchronously");
                            Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                            //Fire the backup run for the validated SPBackupRestoreObject
                            IAsyncResult runResult = run.BeginInvoke(operationGuid, obj_SPBackupRestoreObject, null, null);

                            //Blocking process to wait till asyn operation gets over. Pretty safe
                            // EndInvoke still runs after the wait because delegate BeginInvoke
                            // needs it to release resources and rethrow exceptions.
                            runResult.AsyncWaitHandle.WaitOne();
                            run.EndInvoke(runResult);

                            //Even if asyn operations completes successfully SDK provides an option to call this as a closing the job gracefully
                            SPBackupRestoreConsole.Remove(operationGuid);

                            Controller.success = Utility.GetString("Success_Full_Farm_Config_Backup_Completed");
                            Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                        }
                        catch (Exception exp)
                        {
                            // A failed job is removed too, so it does not block later ones.
                            SeldaraTrace.Trace("ExecuteFarmBackup Exception:", exp);
                            Controller.statusMessage = exp.Message + "\n" + Controller.statusMessage + "\n";
                            SPBackupRestoreConsole.Remove(operationGuid);
                        }
                }               
                else
                {
                    SPBackupRestoreConsole.Remove(operationGuid);
                }
          
            }
            catch (Exception e)
            {
                
                SeldaraTrace.Trace("ExecuteFarmBackup Exception:", e);
                Controller.statusMessage = e.Message + "\n" + Controller.statusMessage + "\n";       
            }
          
        }
    }
}
