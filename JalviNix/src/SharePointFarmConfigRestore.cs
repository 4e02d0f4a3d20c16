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
    /// Restore follows the backup flow but has no disk space check and runs even when no component
    /// was found.
    /// </summary>
    [Guid("31FAA5A3-4380-41FF-BB87-38B4A353B492")]
    public class SharePointFarmConfigRestore
    {
        //Instance delegates to go with async operations against Farm Restore methods
        private delegate Guid CreateBackupRestoreDelegate(SPRestoreSettings restoreSettings);
        private delegate void RunDelegate(Guid guid, SPBackupRestoreObject restoreObject);

        /// <summary>
        /// This call creates a SPBackupRestoreSetting instance based on restore configuration,
        /// which will be used as method param for getting restore guid
        /// </summary>
        private Guid CallCreateBackupRestoreAsyn(SPRestoreSettings restoreSettings)
        {            
            return SPBackupRestoreConsole.CreateBackupRestore(restoreSettings);
        }

        /// <summary>
        /// This call is to actually create SPBackupRestoreObject and runs the validated operation
        /// </summary>
        /// <param name="guid">getting via previous call</param>
        private void CallRunAsyn(Guid guid, SPBackupRestoreObject obj_SPBackupRestoreObject)
        {
            string errorStr = string.Empty;

            try
            {
                // A false result is turned into an exception; the catch marks the restore failed
                // and hands the exception on through EndInvoke.
                if (!SPBackupRestoreConsole.Run(guid, obj_SPBackupRestoreObject))
                {
                    errorStr = Utility.GetString("Error_Full_Farm_Config_Restoration_Failed");
                    Controller.statusMessage = errorStr + "\n" + Controller.statusMessage + "\n";
                    throw new Exception(errorStr);
                }
            }
            catch (Exception exp)
            {
                SeldaraTrace.Trace("CallRunAsyn Exception:", exp);
                Controller.success = Utility.GetString("Error_Full_Farm_Config_Restoration_Failed");
                throw;
            }
        }

        /// <summary>
        /// Perform restore call
        /// </summary>
        public void RestoreFarmConfig(string backupDirpath, bool isConfigonly, bool isOverWriteonly)
        {
            try
            {
                Controller.success = Utility.GetString("Info_Restoration_Intializeed");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                string dirPath = backupDirpath;
                string methodType = string.Empty;

                // true selects Overwrite; false selects RepairForFullFarm.
                if (isOverWriteonly)
                {
                    methodType = SPRestoreMethodType.Overwrite.ToString();
                }
                else
                {
                    methodType = SPRestoreMethodType.RepairForFullFarm.ToString();
                }

                Controller.success = Utility.GetString("Info_Getting_Restoration_Settings");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
             

                // The method name is passed as the enum's string form, as GetRestoreSettings
                // requires.
                SPRestoreSettings restoreSettings = SPBackupRestoreSettings.GetRestoreSettings(dirPath,methodType);

                restoreSettings.IndividualItem = "Farm";
                restoreSettings.IsVerbose = true;
                restoreSettings.UpdateProgress = 10;
                // Unlike the backup path, BackupThreads is left at its default.
                restoreSettings.ConfigurationOnly = isConfigonly;

                //Prepare dummy delegate for async firing
                CreateBackupRestoreDelegate createBackupRestore = CallCreateBackupRestoreAsyn;           

                //Initial method call to get restore guid, this is needed to identify validate restore instance of SPBackrestoreObject to go
                IAsyncResult createResult = createBackupRestore.BeginInvoke(restoreSettings, null, null);

                Controller.success = Utility.GetString("Info_Getting_Restore_Guid");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                // Waits for the job id before any lookup, because FindItems needs it.
                createResult.AsyncWaitHandle.WaitOne();
                Guid operationGuid = createBackupRestore.EndInvoke(createResult);


                Controller.success = Utility.GetString("Info_Ensuring_User_Has_Valid_Compnt");
                Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                //Find the unique farm component to restore
                SPBackupRestoreObject obj_SPBackupRestoreObject = EnsureUniqueValidComponentName(restoreSettings, ref operationGuid);

                if (obj_SPBackupRestoreObject != null)
                {
                        Controller.success = Utility.GetString("Success_User_With_Valid_Compnt");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                }
                else
                {
                    // Without exactly one component there is nothing to restore; the lookup's
                    // message stays, and the job is removed.
                    SPBackupRestoreConsole.Remove(operationGuid);
                    return;
                }
               
                
                try
                {
                    Controller.success = Utility.GetString("Info_Excecuting_Restoration");
                    Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                    //SetActive sets a value that indicates whether the current job is enabled or not.
                    //This is typically used before runing a job (backup or restore) or obtaining job details
                    if (!SPBackupRestoreConsole.SetActive(operationGuid))
                    {
                        Controller.success = Utility.GetString("Info_Backup_Is_Already_Progress");
                        Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                        throw new Exception(Controller.success);
                    }

                    //Prepare the nondeligate instance to fire the restore based on guIdboperation
                    RunDelegate run = CallRunAsyn;

                    Controller.success = Utility.GetString("Info_Restoration_Running_Synchronously");
                    Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";

                    //Fire the restore run for the found SPBackupRestoreObject
                    IAsyncResult runResult = run.BeginInvoke(operationGuid, obj_SPBackupRestoreObject, null, null);

                    //Blocking process to wait till asyn operation gets over. Pretty safe
                    runResult.AsyncWaitHandle.WaitOne();
                    run.EndInvoke(runResult);

                    //Even if asyn operations completes successfully SDK provides an option to call this as a closing the job gracefully
                    SPBackupRestoreConsole.Remove(operationGuid);

                    Controller.success = Utility.GetString("Success_Full_Farm_Config_Restoration_Completed"); 
                    Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                }
                catch (Exception exp)
                {
                    SeldaraTrace.Trace("RestoreFarmConfig Exception:", exp);
                    Controller.statusMessage = exp.Message + "\n" + Controller.statusMessage + "\n";
                    SPBackupRestoreConsole.Remove(operationGuid);
                }
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("RestoreFarmConfig Exception:", e);
                Controller.statusMessage = e.Message + "\n" + Controller.statusMessage + "\n";       
            }  
        }

        /// <summary>
        /// Final Validation before actual restore/backup
        /// </summary>
        private static SPBackupRestoreObject EnsureUniqueValidComponentName(SPBackupRestoreSettings settings, ref Guid operationGUID)
        {
            // Returns null for zero, several or failing matches; callers must check for null
            // before using the result.
            SPBackupRestoreObject obj_SPBackupRestoreObject = null;
            try
            {
                //Gets the list of objects that can be protected or migrated by using SharePoint Backup or SharePoint Granular Backup.
                SPBackupRestoreObjectCollection obj_SPBackupRestoreObjectCollection = SPBackupRestoreConsole.FindItems(operationGUID, settings.IndividualItem);
                //Return with appropriate error when it is zero 
                if (obj_SPBackupRestoreObjectCollection.Count <= 0)
                {
                    Controller.success = Utility.GetString("Error_No_Compnt");
                    Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                }
                else if (obj_SPBackupRestoreObjectCollection.Count > 1)
                {
                    Controller.success = Utility.GetString("Error_Ambiguous_Compnt_Name");
                    Controller.statusMessage = Controller.success + "\n" + Controller.statusMessage + "\n";
                }
                else
                {
                    obj_SPBackupRestoreObject = obj_SPBackupRestoreObjectCollection[0];
                }
            }
            catch (Exception e)
            {
                
                SeldaraTrace.Trace("SPBackupRestoreObject Exception:", e);
                Controller.statusMessage = e.Message + "\n" + Controller.statusMessage + "\n";           
            }
            return obj_SPBackupRestoreObject;
        }
    }
}
