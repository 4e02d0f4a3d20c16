using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Backup;



namespace JalviNix
{
    /// <summary>
    /// Exposed to COM clients by the given class id and ProgId; all status is read back through the
    /// interface getters, not returned from the Init calls.
    /// </summary>
    [Guid("4C8CA98F-49AB-49EF-8450-2EED00FF4CA8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Controller")]
    public class Controller : IController
    {   
        //The backround worker delegate instance to go for Backup Validations
        private BackgroundWorker bgWorkerFarmConfigBackupValidation = null;

        //The backround worker delegate instance to go for Restore Validations
        private BackgroundWorker bgWorkerFarmConfigRestoreValidation = null;

        //Instance mwmbers which we are going to use while initiating the async step to avoid cross-threading
        private bool userType = true;
        /// <summary>
        /// Credentials are kept on the instance so the worker thread reads the values captured by
        /// the latest Init call.
        /// </summary>
        private string userName = string.Empty;
        private string passWord = string.Empty;
        private string domainName = string.Empty;
        private string tDBServerName = string.Empty;

        /* Parameters used for farm config backup and restore */
        private bool isConfigonly = true;
        /// <summary>
        /// Both flags are never changed, so backup is always configuration-only
        /// and restore always uses the Overwrite method.
        /// </summary>
        private bool isOverWriteonly = true;


        //Instance to hold the progress report
        public static string statusMessage = string.Empty;
        //Instance to hold the summary of each backup/restore
        public static string success = string.Empty;
        //Instance variable to ensure the backup/restore background worker operartions are
        //either success/failed so that there will be no paradox while retreiving asyn results
        public static bool statusBackGround = false;

        //Delegated instances so that we can proceed with resource cleanup accordingly after background worker complated
        SharePointFarmConfigBackup obj_SharePointBackup = null;
        /// <summary>
        /// These belong to this Controller, so another Controller leaves the objects of this one's
        /// running worker alone.
        /// </summary>
        SharePointValidations obj_SharePointValidations = null;
        SharePointFarmConfigRestore obj_SharePointRestore = null;
        
        //Farmconfig backup location
        private string backupLoc = string.Empty;


        /// <summary>
        /// Constructing any Controller clears the shared static status, including the status of an
        /// operation another instance started.
        /// </summary>
        public Controller()
        {
            statusMessage = string.Empty;
            success = string.Empty;
            statusBackGround = false;
            obj_SharePointBackup = null;
            obj_SharePointValidations = null;
            obj_SharePointRestore = null;
            backupLoc = string.Empty;
        }

        /// <summary>
        /// Farm Config Backup Validation
        /// </summary>
        /// <param name="userType"> user is win/ db</param>
        /// <param name="TbackupLoc">backupLoc</param>
        public void InitFarmConfigBackupValidation(string domainName, string userName, string passWord, bool userType, string TbackupLoc)
        {

            // Errors are not rethrown across COM; they are prepended to statusMessage and stored
            // in success for the client to poll.
            try
            {
                this.domainName = domainName;
                this.userName = userName;
                this.passWord = passWord;
                this.userType = userType;
                backupLoc = TbackupLoc;

                //Create instance of Validations and Backup with generic BLL constructor
                obj_SharePointValidations = new SharePointValidations();
                // A new backup object is created on every call, even when the worker already
                // exists.
                obj_SharePointBackup = new SharePointFarmConfigBackup();

                //Ensure background worker is just intialized,if it is already in progress, do not touch it
                if (bgWorkerFarmConfigBackupValidation == null)
                {
                    // The worker is created only once per instance, but the Completed handler
                    // disposes it without setting the field to null, so later calls reuse the
                    // disposed instance.
                    bgWorkerFarmConfigBackupValidation = new BackgroundWorker();

                    //Spawn the Worker thread and let GUI Main thread continue with other actions to mimic an async operations
                    // Handlers are added with the worker, so a reused worker raises DoWork and
                    // RunWorkerCompleted once a run.
                    bgWorkerFarmConfigBackupValidation.DoWork += new DoWorkEventHandler(BgWorkerFarmConfigBackupValidation_DoWork);
                    bgWorkerFarmConfigBackupValidation.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorkerFarmConfigBackupValidation_RunWorkerCompleted);
                }

                //We need to monitor the backround worker instance asyn operatiosn
                bgWorkerFarmConfigBackupValidation.WorkerReportsProgress = true;

                // RunWorkerAsync throws InvalidOperationException if the worker is still busy; the
                // catch below turns that into status text.
                statusBackGround = false;
                bgWorkerFarmConfigBackupValidation.RunWorkerAsync();
            }
            catch (Exception e)
            {
                // The message is put in front of the old text, so the newest line always comes
                // first in statusMessage.
                SeldaraTrace.Trace("InitFarmConfigBackupValidation Exception:", e);
                statusMessage = e.Message + "\n" + statusMessage + "\n";
                success = Utility.GetString("Error_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
            }
        }


        /// <summary>
        /// Background worker work flow initialized by BgWorkerFarmConfigBackupValidation_RunWorkerAsync()
        /// Set statusMessage and success against each operation for progress reporter
        /// </summary>
        /// <param name="sender"> sender</param>
        /// <param name="e"> DoWorkEventArgs</param>
        private void BgWorkerFarmConfigBackupValidation_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each check runs only if the previous one passed, so success holds the result of the
            // first failing step or of the last step run.
            try
            {
                statusMessage = Utility.GetString("Info_Checking_SP_Farm") + "\n";
                // success is tested by Utility.CheckErrCode, so each check must return a string
                // that it can classify as good or as an error.
                success = obj_SharePointValidations.CheckSPFarm();

                if (!Utility.CheckErrCode(success))
                {
                    // The failed check has already put its message in front.
                    statusMessage = statusMessage + "\n";
                }
                else
                {
                    statusMessage = Utility.GetString("Info_Checking_farm_Admin") + "\n" + statusMessage + "\n";
                    success = obj_SharePointValidations.CheckFarmAdministrator(domainName, userName, passWord, userType);

                    if (!Utility.CheckErrCode(success))
                    {
                        
                        statusMessage = statusMessage + "\n";
                    }
                    else
                    {
                        statusMessage = Utility.GetString("Info_Checking_Backup_Loc") + "\n" + statusMessage + "\n";                        
                        string spUser =  userName;
                        // The backup folder is checked against the user name alone, without domain
                        // or password.
                        success = obj_SharePointValidations.CheckBackupLoc(backupLoc, spUser);

                        if (!Utility.CheckErrCode(success))
                        {
                          
                            statusMessage = statusMessage + "\n";
                        }
                        else
                        {
                            // ExecuteFarmBackup writes success and statusMessage itself and
                            // catches its own errors, so the outer catch seldom sees a backup
                            // failure.
                            obj_SharePointBackup.ExecuteFarmBackup(backupLoc, isConfigonly);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("BgWorkerFarmConfigBackupValidation_DoWork Exception:", ex);
                statusMessage = ex.Message + "\n" + statusMessage + "\n";
                success = Utility.GetString("Error_Exception") + ex.Message + Utility.GetString("StackTrace") + ex.StackTrace;
            }

        }

        /// <summary>
        /// Backround worker completed operation finalize the progress activities and perform resource cleanup if any
        /// Set global instance to true for main thread to know about asyn operation status
        /// </summary>
        /// <param name="sender"> background worker instance </param>
        private void BgWorkerFarmConfigBackupValidation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // statusBackGround becomes true whether the steps passed or failed; the client must
            // read ReturnFinalStatus to tell which.
            try
            {
                if (bgWorkerFarmConfigBackupValidation != null)
                {
                    // The worker is disposed but the field keeps the reference, so the null check
                    // in Init does not create a fresh one.
                    bgWorkerFarmConfigBackupValidation.Dispose();
                }

                //Free up the space
                ReleaseObjectMemory();

                //Finally made the asyn operation is success, we should come out of success status  anamolies becz progress bar job is only 99% in UI
                // Set after the cleanup, so a client that starts the next job at once keeps its objects.
                statusBackGround = true;

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("BgWorkerFarmConfigBackupValidation_RunWorkerCompleted Exception:", ex);
                statusMessage = ex.Message + "\n" + statusMessage + "\n";
                success = Utility.GetString("Error_Exception") + ex.Message + Utility.GetString("StackTrace") + ex.StackTrace;
            }
        }

        /// <summary>
        /// Restore Farm Config Validations
        /// </summary>
        public void InitFarmConfigRestoreValidation(string domainName, string userName, string passWord, bool userType, string TbackupLoc)
        {
            try
            {
                this.domainName = domainName;
                this.userName = userName;
                this.passWord = passWord;
                this.userType = userType;
                backupLoc = TbackupLoc;

                //Create instance of Validations and Backup with generic BLL constructor
                obj_SharePointValidations = new SharePointValidations();
                obj_SharePointRestore = new SharePointFarmConfigRestore();

                //Ensure backround wroker is alreayd in progress, do not touch it
                if (bgWorkerFarmConfigRestoreValidation == null)
                {
                    bgWorkerFarmConfigRestoreValidation = new BackgroundWorker();

                    //Spawn the Worker thread and let GUI Main thread continue with other actions to mimic an async operations
                    bgWorkerFarmConfigRestoreValidation.DoWork += new DoWorkEventHandler(BgWorkerFarmConfigRestoreValidation_DoWork);
                    bgWorkerFarmConfigRestoreValidation.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorkerFarmConfigRestoreValidation_RunWorkerCompleted);
                }

                //We need to monitor the backround worker instance asyn operatiosn
                bgWorkerFarmConfigRestoreValidation.WorkerReportsProgress = true;

                statusBackGround = false;
                bgWorkerFarmConfigRestoreValidation.RunWorkerAsync();
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("InitFarmConfigRestoreValidation Exception:", e);
                statusMessage = e.Message + "\n" + statusMessage + "\n";                
                success = Utility.GetString("Error_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
            }
        }



        /// <summary>
        /// Background worker work flow initialized by  BgWorkerFarmConfigRestoreValidation_RunWorkerAsync()
        /// Set statusMessage and success against each operation for progress reporter. 
        /// proceed with restore
        /// </summary>
        private void BgWorkerFarmConfigRestoreValidation_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                statusMessage = Utility.GetString("Info_Checking_SP_Farm") + "\n";
                success = obj_SharePointValidations.CheckSPFarm();

                if (!Utility.CheckErrCode(success))
                {
                    statusMessage = statusMessage + "\n";
                }
                else
                {
                    statusMessage = Utility.GetString("Info_Checking_farm_Admin") + "\n" + statusMessage + "\n";
                    success = obj_SharePointValidations.CheckFarmAdministrator(domainName, userName, passWord, userType);

                    if (!Utility.CheckErrCode(success))
                    {                        
                        statusMessage = statusMessage + "\n";
                    }
                    else
                    {
                        string spUser =  userName;
                        success = obj_SharePointValidations.CheckBackupLoc(backupLoc,spUser);

                        if (!Utility.CheckErrCode(success))
                        {                          
                            statusMessage = statusMessage + "\n";
                        }
                        else
                        {
                            // Restore uses the same folder that was validated; the restore method
                            // is chosen by isOverWriteonly.
                            obj_SharePointRestore.RestoreFarmConfig(backupLoc, isConfigonly, isOverWriteonly);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("BgWorkerFarmConfigRestoreValidation_DoWork Exception:", ex);
                statusMessage = ex.Message + "\n" + statusMessage + "\n";
                success = Utility.GetString("Error_Exception") + ex.Message + Utility.GetString("StackTrace") + ex.StackTrace;
            }

        }

        /// <summary>
        /// Backround worker completed operation, Perform resource cleanup if any
        /// </summary>
        /// <param name="sender"> background worker thread</param>
        private void BgWorkerFarmConfigRestoreValidation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (bgWorkerFarmConfigRestoreValidation != null)
                {
                    bgWorkerFarmConfigRestoreValidation.Dispose();
                }

                //Free up the space
                ReleaseObjectMemory();

                //Finally made the asyn operation is success, we should come out of success status  anamolies becz progress bar job is only 99% in UI
                // Set after the cleanup, so a client that starts the next job at once keeps its objects.
                statusBackGround = true;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("BgWorkerFarmConfigRestoreValidation_RunWorkerCompleted Exception:", ex);
                statusMessage = ex.Message + "\n" + statusMessage + "\n";
                success = Utility.GetString("Error_Exception") + ex.Message + Utility.GetString("StackTrace") + ex.StackTrace;
            }
        }

        /// <summary>
        /// This Function is used for Progress Reporter
        /// statusMessage is a static instance continuously updated by 
        /// Farmconfig backup and Farm Config restore process
        /// </summary>
        /// <returns>
        /// Returns the status message
        /// </returns>       
        public string ReportProgress()
        {
            // The text is read without a lock from a static field that the worker thread keeps
            // rebuilding, so a poll returns whichever string was stored last.
            return statusMessage;
        }

        /// <summary>
        /// Final Operation status message
        /// </summary>
        /// <returns>success</returns>
        public string ReturnFinalStatus()
        {           
            return success;
        }

        /// <summary>
        /// Check whether the background thread worker has completed successfully or not
        /// </summary>
        public bool ReturnStatusBackGround()
        {       
            // Reset to false by the constructor and by each Init that starts a job.
            return statusBackGround;
        }

        /// <summary>
        /// freeup the memory
        /// </summary>
        public void ReleaseObjectMemory()
        {
            obj_SharePointBackup = null;
            obj_SharePointRestore = null;
            obj_SharePointValidations = null;

        }

        public void setResourcePath(string resourcePath, string curtCultureNm)
        {
            // Resource strings fetched through Utility.GetString depend on this path and culture,
            // so call it before any Init.
            Utility.setResourcePath(resourcePath, curtCultureNm);
        }
    }
}
