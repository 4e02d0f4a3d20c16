using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using Microsoft.Exchange.WebServices.Data;

namespace BribeVio
{
    /// <summary>
    /// Summary description for Controller.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Controller")]
    [Guid("A51CD1BA-1E00-44C8-B3C9-D4874F953C5C")]

    public class Controller : IController
    {

        #region Validation of UI
        /// <summary>
        /// This function is to validate the mail server starting UI.
        /// </summary>
        /// <param name="mailServernm">Email server name.</param>
        /// <param name="mailServerunm">Mail server user name.</param>
        /// <param name="mailServerpwd">Email server password.</param>
        /// <param name="casNm">CAS server name.</param>
        /// <param name="casUsernm">CAS server user name.</param>
        /// <param name="casPwd">CAS server password.</param>
        /// <param name="curtCultureNm">Current culture name.</param>
        /// <param name="sDomain">Domain name.</param>
        /// <returns>bool value with success or failure.</returns>
        public bool ValidateStartUI(string mailServernm, string mailServerunm, string mailServerpwd, string casNm, string casUsernm, string casPwd, string curtCultureNm, string sDomain)
        {
            //All code is put into try catch clause with message handling.
            try
            {
                statusMessage = string.Empty;
                Utility.SetResource(curtCultureNm);
                // The checks run in a fixed order and only the first failure is reported. Both
                // statusMessage and validationFlag are shared state that returnStatus and later
                // calls read.
                if (casNm == "")
                {
                    //Cas server name cannot be empty.
                    statusMessage = Utility.GetString("Error_Cas_Name_Cannot_Empty");
                    validationFlag = false;
                }


                else if (casUsernm == "")
                {
                    //Cas server user name cannot be empty.
                    statusMessage = Utility.GetString("Error_Cas_UserName_Cannot_Empty");
                    validationFlag = false;
                }
                else if (casPwd == "")
                {
                    //Cas server password cannot be empty.

                    statusMessage = Utility.GetString("Error_Cas_Password_Cannot_Empty");
                    validationFlag = false;
                }
                else if (mailServernm == "")
                {
                    //Mail server name cannot be empty.

                    statusMessage = Utility.GetString("Error_Mailserver_Name_Cannot_Empty");
                    validationFlag = false;
                }

                else if (mailServerunm == "")
                {
                    //Mail server user name cannot be empty.

                    statusMessage = Utility.GetString("Error_Mailserver_UserName_Cannot_Empty");
                    validationFlag = false;
                }

                else if (mailServerpwd == "")
                {
                    //Mail server password cannot be empty.

                    statusMessage = Utility.GetString("Error_Mailserver_Password_Cannot_Empty");
                    validationFlag = false;
                }
                else
                {
                    // Everything below is stored in static fields, so one successful call
                    // configures every Controller instance in the process.
                    Controller.mailServernm = mailServernm;
                    // change for domain user
                    string[] arrdomainuser = mailServerunm.Split('\\');
                    if (arrdomainuser.Length == 1)
                    {
                        Controller.mailServerunm = mailServerunm;
                    }
                    else if (arrdomainuser.Length == 2)
                    {
                        Controller.mailServerunm = arrdomainuser[1];
                    }
                    else {

                        Controller.mailServerunm = "";

                    }

                    // end change

                    mailServerpassword = mailServerpwd;
                    // The domain is pushed to CmdLet as well, so commands built by CmdLet use the
                    // domain entered here.
                    CmdLet.sDomainName = sDomain;
                    domainName = sDomain;
                    validationFlag = true;
                    statusMessage = ""; //Empty the status message.
                    CASNodeName = casNm;
                    CASUserName = casUsernm;
                    CASPassword = casPwd;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateStartUI", ex);
                SeldaraTrace.Trace("ValidateStartUI: mailServernm=", mailServernm,
                    ",mailServerunm=", mailServerunm, ",casNm=", casNm);
                SeldaraTrace.Trace("ValidateStartUI: casUsernm=", casUsernm,
                    ",curtCultureNm=", curtCultureNm, ",sDomain=", sDomain);
                // Every wrapper in this class rethrows a new Exception. Its message is the
                // localized prefix plus the inner message and stack trace, and the original
                // exception object is not attached.
                throw new Exception(Utility.GetString("Exception_validateStartUI")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return validationFlag; //Return validation flag.
        }//method ValidateStartUI.


        /// <summary>
        /// This function is to validate the restore mail box input UI.
        /// </summary>
        /// <param name="iSourceMailboxIndex">Source mail box index.</param>
        /// <param name="iSourceFolderIndex">Source folder box index.</param>
        /// <param name="iTargetMailboxIndex">Target mail box index.</param>
        /// <param name="iTargetFolderIndex">Target folder box index.</param>
        /// <returns>bool value with success or failure.</returns>
        public bool ValidateRestoreMailbox(Int32 iSourceMailboxIndex,
            Int32 iSourceFolderIndex, Int32 iTargetMailboxIndex, Int32 iTargetFolderIndex)
        {
            //All code is put into try catch clause with message handling.
            try
            {
                statusMessage = "";
                // Index 0 is taken to mean nothing is selected, so real choices start at 1. Only
                // the first missing selection is reported.
                if (iSourceMailboxIndex == 0)
                {
                    //Means source mailbox is not selected so throw exception.
                    statusMessage = Utility.GetString("Error_Select_Source_Mailbox")
                                       + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (iSourceFolderIndex == 0)
                {
                    //Means source folder is not selected so throw exception.

                    statusMessage = Utility.GetString("Error_Select_Source_Folders")
                                       + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (iTargetMailboxIndex == 0)
                {
                    //Means target mailbox is not selected so throw exception.

                    statusMessage = Utility.GetString("Error_Select_Target_Mailbox")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (iTargetFolderIndex == 0)
                {
                    // Means target folder is not selected. so throw exception.
                    statusMessage = Utility.GetString("Error_Select_Target_Folder")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else
                {
                    statusMessage = ""; //Empty the status message.
                    validationFlag = true;
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateRestoreMailbox", ex);
                SeldaraTrace.Trace("ValidateRestoreMailbox: iSourceMailboxIndex="
                    , iSourceMailboxIndex, ",iSourceFolderIndex=", iSourceFolderIndex);
                SeldaraTrace.Trace("ValidateRestoreMailbox: iTargetMailboxIndex="
                    , iTargetMailboxIndex, ",iTargetFolderIndex=", iTargetFolderIndex);
                throw new Exception(Utility.GetString("Exception_ValidateRestoreMailbox")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return validationFlag; //Returning flag.
        }//method ValidateRestoreMailbox

        /// <summary>
        /// Check if restored to new folder is matched.
        /// </summary>
        /// <param name="bIsNewFolder">Is restoring to new folder.</param>
        /// <param name="sTargetFolderName">Target folder name.</param>
        /// <returns>string with success or failure.</returns>
        public bool ValidateNewTargetFolder(Boolean bIsNewFolder, String sTargetFolderName)
        {
            try
            {
                statusMessage = "";
                // An existing folder needs no name, so only a new one can fail.
                validationFlag = true;
                if (bIsNewFolder)
                {
                    if (sTargetFolderName == "")
                    {
                        statusMessage = Utility.GetString("Error_Select_Target_Folder")
                                          + "\n" + statusMessage;
                        validationFlag = false;
                    }
                    else
                    {
                        validationFlag = true;
                    }
                }
                return validationFlag;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateNewTargetFolder", ex);
                SeldaraTrace.Trace("ValidateNewTargetFolder: bIsNewFolder=", bIsNewFolder
                    , ",sTargetFolderName=", sTargetFolderName);
                throw new Exception(Utility.GetString("Exception_ValidateNewTargetFolder")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// This function is used to validate the restore to new mailbox validation flag.
        /// </summary>
        /// <param name="sName">Name of the mail box.</param>
        /// <param name="sUserLogonName">User logon name for mail box.</param>
        /// <param name="iDomainNameIndex">Domain name index.</param>
        /// <param name="sPassword">Password for mailbox.</param>
        /// <param name="sConfirmPassword">Confirmation password.</param>
        /// <returns>string with success or failure.</returns>
        public bool ValidateNewMailboxCreation(String sName, String sUserLogonName,
            Int32 iDomainNameIndex, String sPassword, String sConfirmPassword)
        {
            try
            {
                statusMessage = "";
                if (sName == "")
                {
                    //Means mail box name cannot be emptry.
                    statusMessage = Utility.GetString("Error_Name_Cannot_Empty")
                                       + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (sUserLogonName == "")
                {
                    //Means mail box user logon name cannot be empty.

                    statusMessage = Utility.GetString("Error_UserLogon_Name_Cannot_Empty")
                                       + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (iDomainNameIndex == 0)
                {
                    // Means mail box domain name is in-correct.

                    statusMessage = Utility.GetString("Error_Domain_Name")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (sPassword == "")
                {
                    //Means mail box password cannot be empty.

                    statusMessage = Utility.GetString("Error_Password_Cannot_Empty")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (sConfirmPassword == "")
                {
                    //Means mail box confirm passowrd cannot be empty.

                    statusMessage = Utility.GetString("Error_Confirm_Password_Cannot_Empty")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else if (sPassword.Trim() != sConfirmPassword.Trim())
                {
                    // Means mail box password/ Confirm password cant be mismatched.

                    statusMessage = Utility.GetString("Error_Passwords_Mismatched")
                                           + "\n" + statusMessage;
                    validationFlag = false;
                }
                else
                {
                    statusMessage = ""; //Empty the status message.
                    validationFlag = true;
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateNewMailboxCreation", ex);
                SeldaraTrace.Trace("ValidateNewMailboxCreation: sName=", sName,
                    ",sUserLogonName=", sUserLogonName);
                SeldaraTrace.Trace("ValidateNewMailboxCreation: iDomainNameIndex=", iDomainNameIndex);
                throw new Exception(Utility.GetString("Exception_ValidateNewMailboxCreation")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return validationFlag; //Return validation flag.
        }//method ValidateNewMailboxCreation.

        /// <summary>
        /// Check if  Mailbox Database Selected.
        /// </summary>
        /// <param name="iMailboxDBIndex">index of mail box database.</param>
        /// <returns>string with success or failure.</returns>
        public bool ValidateMailboxDBSelection(Int32 iMailboxDBIndex)
        {
            try
            {
                statusMessage = "";
                if (iMailboxDBIndex == 0)
                {
                    statusMessage = Utility.GetString("Error_Mailbox_Database")
                                      + "\n" + statusMessage;
                    validationFlag = false;
                }
                else
                {
                    statusMessage = ""; //Empty the status message.
                    validationFlag = true;
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateMailboxDBSelection", ex);
                SeldaraTrace.Trace("ValidateMailboxDBSelection: iMailboxDBIndex=", iMailboxDBIndex);
                throw new Exception(Utility.GetString("Exception_ValidateMailboxDBSelection")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return validationFlag; //Return validation flag.
        }

        /// <summary>
        /// Validate mail address used for sender.
        /// </summary>
        /// <param name="inputEmail">input mail string.</param>
        /// <returns>string with success or failure.</returns>
        public Boolean isValidEmail(string inputEmail)
        {
            try
            {
                // An empty string skips the pattern and the method returns true, so an empty
                // address is treated as valid. A null input throws and is rewrapped by the catch
                // below.
                if (inputEmail.Length > 0)
                {
                    string strRegex = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
                    Regex re = new Regex(strRegex);
                    return re.IsMatch(inputEmail);
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("isValidEmail", ex);
                SeldaraTrace.Trace("isValidEmail: inputEmail=", inputEmail);
                throw new Exception(Utility.GetString("Exception_isValidEmail")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return true;
        }//emd method isValidEmail.

        #endregion

        #region Restore Mail Box and Create New Mail Box
        /// <summary>
        /// This method is to restore mail box.
        /// </summary>
        /// <param name="sRDBName">Name of the RDB.</param>
        /// <param name="sSourceMailBox">Source Mailbox Object.</param>
        /// <param name="sTargetMailbox">Target Mailbox Object.</param>
        /// <param name="sTargetFolder">Target Folder Object.</param>
        /// <param name="sIncludeFolders">Array of folder inclusions.</param>
        /// <returns>string request status.</returns>
        public string RestoreMailBox(string sRDBName, string sSourceMailBox,
            string sTargetMailbox, string sTargetFolder, string[] sIncludeFolders)
        {
            String sStatus = string.Empty;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                sStatus = objCmdLet.RestoreMailBox(sRDBName, sSourceMailBox, sTargetMailbox,
                    sTargetFolder, sIncludeFolders);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreMailBox", ex);
                SeldaraTrace.Trace("RestoreMailBox: sRDBName=", sRDBName,
                    ",sSourceMailBox=", sSourceMailBox);
                SeldaraTrace.Trace("RestoreMailBox: sTargetMailbox=", sTargetMailbox,
                    ",sTargetFolder=", sTargetFolder);
                SeldaraTrace.Trace("RestoreMailBox: sIncludeFolders=", sIncludeFolders);
                throw new Exception(Utility.GetString("Exception_RestoreMailBox")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return sStatus;

        }//method RestoreMailBox.


        /// <summary>
        /// Using this method we are going to check the restore status.
        /// </summary>
        /// <param name="sRequestId">Restore mail box request id.</param>
        /// <returns>IMailboxRestoreRequestEntity entity reference.</returns>
        public IMailboxRestoreRequestEntity MailboxRestoreRequestStatistics(String sRequestId)
        {
            MailboxRestoreRequestEntity objMailboxRestoreRequestEntity = null;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                objMailboxRestoreRequestEntity = objCmdLet.MailboxRestoreRequestStatistics(sRequestId);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("MailboxRestoreRequestStatistics", ex);
                SeldaraTrace.Trace("MailboxRestoreRequestStatistics: sRequestId=", sRequestId);
                throw new Exception(Utility.GetString("Exception_MailboxRestoreRequestStatistics")
                + ex.Message + "\n" + ex.StackTrace);
            }

            return objMailboxRestoreRequestEntity;
        }//method MailboxRestoreRequestStatistics.


        /// <summary>
        /// Used to remove the mail box restore request.
        /// </summary>
        /// <param name="sRequestId">Mail box request id.</param>
        public void RemoveMailboxRestoreRequest(String sRequestId)
        {
            try
            {
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.RemoveMailboxRestoreRequest(sRequestId);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RemoveMailboxRestoreRequest", ex);
                SeldaraTrace.Trace("RemoveMailboxRestoreRequest: sRequestId=", sRequestId);
                throw new Exception(Utility.GetString("Exception_RemoveMailboxRestoreRequest")
                    + ex.Message + "\n" + ex.StackTrace);
            }

        }//method RemoveMailboxRestoreRequest.

        /// <summary>
        /// This method will return the list of wellknown folders.
        /// </summary>
        /// <returns>string list with all well known folders.</returns>
        public string[] WellKnownFolders()
        {
            string[] folderNames = null;

            try
            {
                CmdLet objCmdLet = new CmdLet();
                folderNames = objCmdLet.WellKnownFolders();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("WellKnownFolders", ex);
                throw new Exception(Utility.GetString("Exception_WellKnownFolders")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return folderNames;
        }//method WellKnownFolders.


        /// <summary>
        /// This method will return the list of wellknown folder names.
        /// </summary>
        /// <returns>int[] with list of well known limited folder names.</returns>
        public int[] WellKnownFolderNames()
        {
            int[] wellKnownFolderNames = null;

            try
            {
                CmdLet objCmdLet = new CmdLet();
                wellKnownFolderNames = objCmdLet.WellKnownFolderNames();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("WellKnownFolderNames", ex);
                throw new Exception(Utility.GetString("Exception_WellKnownFolders") + ex.Message + "\n" + ex.StackTrace);
            }
            return wellKnownFolderNames;
        }//method WellKnownFolderNames

        #endregion

        #region RDB Creation

        /// <summary>
        /// Validating the RDB creation.
        /// </summary>
        /// <param name="edbFilePath">EDB file path name.</param>
        /// <param name="logFilePath">Log folder path.</param>
        /// <returns>bool true/false validated.</returns>
        public Boolean ValidateOpenEDBUI(string edbFilePath, string logFilePath)
        {
            String sCASServerName = string.Empty;
            String UNCFilePath = "";
            String UNCLogPath = "";

            try
            {
                sCASServerName = mailServernm;
                // change drivename to drive$ path
                UNCFilePath = edbFilePath.Replace(':', '$');
                UNCLogPath = logFilePath.Replace(':', '$');
                // change to unc path use remote server name
                UNCFilePath = "\\\\" + sCASServerName + "\\" + UNCFilePath;
                UNCLogPath = "\\\\" + sCASServerName + "\\" + UNCLogPath;
                edbFilePath = UNCFilePath;
                logFilePath = UNCLogPath;
                // The prefix was added above, so this path is never empty here. An empty input
                // ends up at "\\server\" and is caught by the File.Exists check instead.
                if (edbFilePath == "")
                {
                    //Means edb file path cannot be empty.
                    statusMessage = Utility.GetString("Error_EDB_File_Path_Cannot_Empty");
                    validationFlag = false;
                }
                else if (!System.IO.File.Exists(edbFilePath))
                {
                    //Means edb file does not exist.
                    statusMessage = Utility.GetString("Error_EDB_File_Path_Not_Exist");
                    validationFlag = false;
                }
                else if (logFilePath == "")
                {
                    // Means log file path cannot be empty. so throwing exception.

                    statusMessage = Utility.GetString("Error_Log_File_Path_Cannot_Empty");
                    validationFlag = false;
                }
                else if (!System.IO.Directory.Exists(logFilePath))
                {
                    // Means log file path does not exist.
                    statusMessage = Utility.GetString("Error_Log_File_Path_Not_Exist");
                    validationFlag = false;
                }
                else
                {
                    statusMessage = ""; //Empty the status message.
                    validationFlag = true;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateOpenEDBUI", ex);
                SeldaraTrace.Trace("ValidateOpenEDBUI: edbFilePath=", edbFilePath,
                    ",logFilePath=", logFilePath);
                throw new Exception(Utility.GetString("Exception_validateOpenEDBUI")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            // Only validated paths are kept for CleanUp. A failed validation clears both fields,
            // so a later CleanUp does not act on stale paths.
            if (validationFlag)
            {
                m_sEDBFilePath = edbFilePath;
                // The stored log path is the share form, the same value as logFilePath after the
                // rewrite above.
                m_sLogFolderPath = UNCLogPath;
            }
            else
            {
                m_sEDBFilePath = string.Empty;
                m_sLogFolderPath = string.Empty;
            }
            return validationFlag; //Returning validation flag.
        }


        #endregion

        #region Search
        /// <summary>
        /// Used to check the email string if it is right.
        /// </summary>
        /// <param name="mailTo">Emails list comma seperated.</param>
        /// <returns>status string with result success/failure.</returns>
        public string mailreceiverMailID_Check(string mailTo)
        {
            string sStatus = "";
            try
            {
                if (mailTo != "")
                {

                    string[] arraymailTo = mailTo.Split(',');
                    // Split always returns at least one element, so this test is always true.
                    // Single and multiple addresses go through the same per-item check.
                    if (arraymailTo.Length != 0)
                    {
                        if (arraymailTo.Length == 1)
                        {
                            // Validate the Sender-To  mail address.
                            if (!isValidEmail(arraymailTo[0]))
                            {
                                statusMessage = Utility.GetString("Error_Email_Invaild");
                                sStatus = "error";
                            }
                        }
                        else
                        {
                            for (int i = 0; i < arraymailTo.Length; i++)
                            {
                                // Validate the Sender-To  mail address.
                                if (!isValidEmail(arraymailTo[i].Trim()))
                                {
                                    statusMessage = Utility.GetString("Error_Email_Invaild");
                                    sStatus = "error";
                                }
                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("mailreceiverMailID_Check", ex);
                SeldaraTrace.Trace("mailreceiverMailID_Check: mailTo=", mailTo);
                throw new Exception(Utility.GetString("Exception_mailreceiverMailID_Check")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return sStatus;
        }//method mailreceiverMailID_Check.

        /// <summary>
        /// Used to check the sender id is correct.
        /// </summary>
        /// <param name="mailFrom">string with comma seperated values.</param>
        /// <returns>string with success or failure.</returns>
        public string mailsenderMailID_Check(string mailFrom)
        {
            string sStatus = "";
            try
            {
                if (mailFrom != "")
                {

                    string[] arraymailFrom = mailFrom.Split(',');
                    if (arraymailFrom.Length != 0)
                    {
                        if (arraymailFrom.Length == 1)
                        {
                            // Validate the Sender-From  mail address.
                            if (!isValidEmail(arraymailFrom[0]))
                            {
                                statusMessage = Utility.GetString("Error_Email_Invaild");
                                // This method also clears validationFlag, which the receiver check
                                // does not do. ValidateSearchUI sets the flag itself in either
                                // case.
                                validationFlag = false;
                                sStatus = "error";
                            }
                        }
                        else
                        {
                            for (int i = 0; i < arraymailFrom.Length; i++)
                            {
                                // Validate the Sender-From  mail address.
                                if (!isValidEmail(arraymailFrom[i].Trim()))
                                {
                                    statusMessage = Utility.GetString("Error_Email_Invaild");
                                    validationFlag = false;
                                    sStatus = "error";
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("mailsenderMailID_Check", ex);
                SeldaraTrace.Trace("mailsenderMailID_Check: mailFrom=", mailFrom);
                throw new Exception(Utility.GetString("Exception_mailsenderMailID_Check")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return sStatus;
        }//method mailsenderMailID_Check.

        /// <summary>
        /// Validate the email header string properly.
        /// </summary>
        /// <param name="mailSubject">Mail subject</param>
        /// <param name="mailTo">Mail to comma seperated list.</param>
        /// <param name="mailFrom">Mail from string string.</param>
        /// <param name="toDate">To date DateTime parameter.</param>
        /// <param name="fromDate">From date DateTime parameter.</param>
        /// <param name="mailBody">the search text string.</param>
        /// <returns>string with success or failure.</returns>
        public bool ValidateSearchUI(string mailSubject, string mailTo, string mailFrom,
            DateTime toDate, DateTime fromDate, String mailBody)
        {

            try
            {
                // The receiver list is checked before the sender list, so when both are bad only
                // one message is reported. An empty list passes both checks.
                if (mailreceiverMailID_Check(mailTo) == "error")
                {
                    validationFlag = false;
                }
                else if (mailsenderMailID_Check(mailFrom) == "error")
                {
                    validationFlag = false;
                }

                    /*End Validation of mailFrom and mailTo*/
                else if (fromDate.CompareTo(toDate) < 0)//If from date is before the to date.
                {
                    //Means date is invalid.
                    statusMessage = Utility.GetString("Error_Date_Invalid");
                    validationFlag = false;
                }
                else
                {
                    statusMessage = "";
                    validationFlag = true;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateSearchUI", ex);
                SeldaraTrace.Trace("ValidateSearchUI: mailSubject=", mailSubject, ",mailTo=", mailTo,
                    ",mailFrom=", mailFrom);
                SeldaraTrace.Trace("ValidateSearchUI: toDate=", toDate, ",fromDate=", fromDate,
                    ",mailBody=", mailBody);
                throw new Exception(Utility.GetString("Exception_validateSearchUI")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return validationFlag; //Returning validation flag.
        }//method ValidateSearchUI.

        /// <summary>
        /// This function is used to get the last status of the function.
        /// </summary>
        /// <returns>string with success or failure.</returns>
        public string returnStatus()
        {
            #region returnStatus

            return statusMessage;
            #endregion

        }//method returnStatus.


        /// <summary>
        /// This method used to initialize powershell engine.
        /// </summary>
        /// <param name="sServerName">Server Name.</param>
        /// <param name="sUserName">User name to use.</param>
        /// <param name="sPassword">Password.</param>
        /// <returns>bool true or false.</returns>
        public bool Initialize(String sServerName, String sUserName, String sPassword)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.Initialize(sServerName, sUserName, sPassword);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Initialize", ex);
                SeldaraTrace.Trace("Initialize: sServerName=", sServerName,
                ",sUserName=", sUserName);
                throw new Exception(Utility.GetString("Exception_Initialize")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method Initialize.
        #endregion

        /// <summary>
        /// This method will create RDB database using the input path.
        /// </summary>
        /// <param name="sMailBoxServerName">Mail Boxserver name.</param>
        /// <param name="edbFilePath">EDB path to restore</param>
        /// <param name="edbLogFolderPath">log folder path to restore.</param>
        /// <returns>string RDB database name created.</returns>
        public string CreateRecoveryDB(string sMailBoxServerName, string edbFilePath,
            string edbLogFolderPath)
        {
            string sRDBName = "";
            try
            {
                CmdLet objCmdLet = new CmdLet();
                sRDBName = objCmdLet.CreateRecoveryDB(sMailBoxServerName, edbFilePath,
                    edbLogFolderPath);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CreateRecoveryDB", ex);
                SeldaraTrace.Trace("CreateRecoveryDB: sMailBoxServerName=", sMailBoxServerName,
                ",edbFilePath=", edbFilePath);
                SeldaraTrace.Trace("CreateRecoveryDB: edbLogFolderPath=", edbLogFolderPath);
                throw new Exception(Utility.GetString("Exception_CreateRecoveryDB")
                + ex.Message + "\n" + ex.StackTrace);
            }

            return sRDBName;

        }//method CreateRecoveryDB.


        /// <summary>
        /// Get the EWS service URL for 2013.
        /// </summary>
        /// <param name="sServerName">server name.</param>
        /// <returns>string url string.</returns>
        public String GetEWSURL(String sServerName)
        {
            try
            {
                // The parameter is reused to hold the result, so the catch trace shows the server
                // name only if the call threw before assignment.
                CmdLet objCmdLet = new CmdLet();
                sServerName = objCmdLet.GetEWSURL(sServerName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetEWSURL", ex);
                SeldaraTrace.Trace("GetEWSURL: sServerName=", sServerName);
                throw new Exception(Utility.GetString("Exception_GetEWSURL")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return sServerName;
        }//method GetEWSURL.


        /// <summary>
        /// Check If EWS service is avaialble.
        /// </summary>
        /// <param name="sServerName">Server name.</param>
        /// <returns>True or false..</returns>
        public Boolean CheckEWSPermissions(String sServerName)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.CheckEWSPermissions(sServerName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckEWSPermissions", ex);
                SeldaraTrace.Trace("CheckEWSPermissions: sServerName=", sServerName);
                throw new Exception(Utility.GetString("Exception_CheckEWSPermissions")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method CheckEWSPermissions.

        /// <summary>
        /// Check if user is part of Discovery Management Group.
        /// </summary>
        /// <param name="sUser">Discovery Management user string.</param>
        public Boolean CheckDiscoveryManagementMembership(String sUser)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.CheckDiscoveryManagementMembership(sUser);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckDiscoveryManagementMembership", ex);
                SeldaraTrace.Trace("CheckDiscoveryManagementMembership: sUser=", sUser);
                throw new Exception(Utility.GetString("Exception_CheckDiscoveryManagementMembership")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;

        }//method CheckDiscoveryManagementMembership.

        /// <summary>
        /// Check if user is part of Organization Management Group.
        /// </summary>
        /// <param name="sUser">Organization Management user string.</param>
        public Boolean CheckOrganizationManagementMembership(String sUser)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.CheckOrganizationManagementMembership(sUser);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckOrganizationManagementMembership", ex);
                SeldaraTrace.Trace("CheckOrganizationManagementMembership: sUser=", sUser);
                throw new Exception(Utility.GetString("Exception_CheckOrganizationManagementMembership")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method CheckOrganizationManagementMembership

        /// <summary>
        /// Check impersonation permissions for the expecied user.
        /// </summary>
        /// <param name="sUser">User string.</param>
        /// <returns>True or false.</returns>
        public Boolean CheckImpersonationPermissions(String sUser)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.CheckImpersonationPermissions(sUser);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckImpersonationPermissions", ex);
                SeldaraTrace.Trace("CheckImpersonationPermissions: sUser=", sUser);
                throw new Exception(Utility.GetString("Exception_CheckImpersonationPermissions")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method CheckImpersonationPermissions.

        /// <summary>
        /// Check if it is SP2 exchange server 2010.
        /// </summary>
        /// <param name="sServerName">Server name string.</param>
        public Boolean IsExchange2010SP2(String sServerName)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.IsExchange2010SP2(sServerName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("IsExchange2010SP2", ex);
                SeldaraTrace.Trace("IsExchange2010SP2: sServerName=", sServerName);
                throw new Exception(Utility.GetString("Exception_IsExchange2010SP2")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method IsExchange2010SP2.

        /// <summary>
        /// Check if it is the exchange 2013.
        /// </summary>
        /// <param name="sServerName">String server name.</param>
        public Boolean IsExchange2013(String sServerName)
        {
            bool bStatus = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bStatus = objCmdLet.IsExchange2013(sServerName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("IsExchange2013", ex);
                SeldaraTrace.Trace("IsExchange2013: sServerName=", sServerName);
                throw new Exception(Utility.GetString("Exception_IsExchange2013")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method IsExchange2013.

        /// <summary>
        /// Used to mount RDB database.
        /// </summary>
        /// <param name="sRDBName">RDB database name.</param>
        public void MountRDB(String sRDBName)
        {
            try
            {
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.MountRDB(sRDBName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("MountRDB", ex);
                SeldaraTrace.Trace("MountRDB: sRDBName=", sRDBName);
                throw new Exception(Utility.GetString("Exception_MountRDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }

        }//method MountRDB.

        /// <summary>
        /// Used to dis mount RDB database.
        /// </summary>
        /// <param name="sRDBName">RDB database name as string.</param>
        public void DisMountRDB(String sRDBName)
        {
            try
            {
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.DisMountRDB(sRDBName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DisMountRDB", ex);
                SeldaraTrace.Trace("DisMountRDB: sRDBName=", sRDBName);
                throw new Exception(Utility.GetString("Exception_DisMountRDB") + ex.Message + "\n" + ex.StackTrace);
            }

        }//method DisMountRDB.


        /// <summary>
        /// This function is used to remove the already created RDB databases.
        /// </summary>
        public void RemoveRecoveryDBs()
        {
            try
            {
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.RemoveRecoveryDBs();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RemoveRecoveryDBs", ex);
                throw new Exception(Utility.GetString("Exception_RemoveRecoveryDBs")
                    + ex.Message + "\n" + ex.StackTrace);
            }

        }//method RemoveRecoveryDBs.

        /// <summary>
        /// This method will gets mail boxes of the RDB databases.
        /// </summary>
        /// <param name="sDataBase">database name.</param>
        /// <returns>array of  string mailboxes.</returns>
        public String[] GetMailBoxes(string sDataBase)
        {
            // The array comes straight from CmdLet, and a null result is passed through unchanged.
            string[] arrayStrMBName = null;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                arrayStrMBName = objCmdLet.GetMailBoxes(sDataBase);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetMailBoxes", ex);
                SeldaraTrace.Trace("GetMailBoxes: sDataBase=", sDataBase);
                throw new Exception(Utility.GetString("Exception_GetMailBoxes")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return arrayStrMBName;
        }//method GetMailBoxes.

        /// <summary>
        /// This method will gets mail boxes of the RDB databases.
        /// </summary>
        /// <returns>MailBoxEntity[].</returns>
        public MailBoxEntity[] GetExchangeMailBoxes()
        {
            MailBoxEntity[] arrayMailBoxEntity = null;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                arrayMailBoxEntity = objCmdLet.GetExchangeMailBoxes();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetExchangeMailBoxes", ex);
                throw new Exception(Utility.GetString("Exception_GetExchangeMailBoxes")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return arrayMailBoxEntity;
        }//method GetExchangeMailBoxes.

        /// <summary>
        /// Using this method we are going to search the RDB recovery database.
        /// </summary>
        /// <param name="search">ISearchRecoveryDBEntity entity object.</param>
        /// <returns>string array result status.</returns>
        public String SearchRecoveryDB(ISearchRecoveryDBEntity search)
        {
            string sSearchStatus = string.Empty;

            try
            {
                CmdLet objCmdLet = new CmdLet();
                sSearchStatus = objCmdLet.SearchRecoveryDB((SearchRecoveryDBEntity)search);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("SearchRecoveryDB", ex);
                SeldaraTrace.Trace("SearchRecoveryDB: search=", search);
                // Cancellation is recognized by exact message text from CmdLet. If that text
                // changes, a cancel is reported as a general search failure.
                if (ex.Message == "user cancelled the search operation.")
                {
                    throw new Exception(Utility.GetString("Info_User_Cancel_Search"));
                }
                else
                {
                    throw new Exception(Utility.GetString("Exception_SearchRecoveryDB")
                        + ex.Message + "\n" + ex.StackTrace);
                }
            }

            return sSearchStatus;
        }//method SearchRecoveryDB.

        /// <summary>
        /// Using this method we are going to search the RDB recovery database.
        /// </summary>
        /// <param name="search">ISearchRecoveryDBEntity entity object.</param>
        /// <param name="sFolder">destination folder.</param>
        /// <returns>string array result status.</returns>
        public String SearchRecoveryDBToFolder(ISearchRecoveryDBEntity search, String sFolder)
        {
            string sSearchStatus = string.Empty;

            try
            {
                CmdLet objCmdLet = new CmdLet();
                sSearchStatus = objCmdLet.SearchRecoveryDB((SearchRecoveryDBEntity)search, sFolder);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("SearchRecoveryDBToFolder", ex);
                SeldaraTrace.Trace("SearchRecoveryDBToFolder: search=", search, ",sFolder=", sFolder);
                if (ex.Message == "user cancelled the search operation.")
                {
                    throw new Exception(Utility.GetString("Info_User_Cancel_Search"));
                }
                else
                {
                    throw new Exception(Utility.GetString("Exception_SearchRecoveryDB")
                        + ex.Message + "\n" + ex.StackTrace);
                }
            }

            return sSearchStatus;
        }//method SearchRecoveryDBToFolder.

        /// <summary>
        /// This method will  check/detect the mail Box corruption status of the recovery DB.
        /// </summary>
        /// <param name="repairEntity">INewMailboxRepairRequestDetectEntity repair entity object.</param>
        /// <returns> true or false.</returns>
        public Boolean NewMailboxRepairRequestDetect(INewMailboxRepairRequestDetectEntity repairEntity)
        {
            bool bResult = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bResult = objCmdLet.NewMailboxRepairRequestDetect((NewMailboxRepairRequestDetectEntity)repairEntity);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("NewMailboxRepairRequestDetect", ex);
                SeldaraTrace.Trace("NewMailboxRepairRequestDetect: repairEntity=", repairEntity);
                throw new Exception(Utility.GetString("Exception_NewMailboxRepairRequestDetect")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bResult;
        }//method NewMailboxRepairRequestDetect.


        /// <summary>
        /// Used for repairing event log.
        /// </summary>
        /// <param name="getEventLogEntity">IGetEventLogEntity getEventLogEntity entity object.</param>
        /// <param name="eventID">string event id.</param>
        /// <returns>true or false.</returns>
        public Boolean GetEventLog(IGetEventLogEntity getEventLogEntity, String eventID)
        {
            bool bResult = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                bResult = objCmdLet.GetEventLog((GetEventLogEntity)getEventLogEntity, eventID);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetEventLog", ex);
                SeldaraTrace.Trace("GetEventLog: getEventLogEntity=", getEventLogEntity,
                    ",eventID=", eventID);
                throw new Exception(Utility.GetString("Exception_GetEventLog")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bResult;
        }//method GetEventLog.


        /// <summary>
        /// Used for detecting repairing of RDB.
        /// </summary>
        /// <param name="repairEntity">INewMailboxRepairRequestEntity repairEntity entity object.</param>
        /// <returns>true or false.</returns>
        public Boolean NewMailboxRepairRequest(INewMailboxRepairRequestEntity repairEntity)
        {
            bool bResult = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                // A pending cancel request is consumed here. The flag is reset before throwing, so
                // only one operation is cancelled.
                if (bCancelRDBcorruptDetectRepair)
                {
                    bCancelRDBcorruptDetectRepair = false;
                    throw new Exception("User cancelled the recovery database corruption repair operation.");
                }
                bResult = objCmdLet.NewMailboxRepairRequest((NewMailboxRepairRequestEntity)repairEntity);
                // A false result is turned into an exception, so callers see either true or a
                // thrown error, never false.
                if (bResult == true)
                {
                    sCorruptedRDBrepair = "repaired";
                    // tGetEventLogEntity is set by DetectRDBCorruption. Calling this method first,
                    // while that field is still null, throws a NullReferenceException, which is
                    // reported through the catch.
                    tGetEventLogEntity.instanceID = "";
                }
                else
                {
                    throw new Exception("New mailbox repair request failed.");
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("NewMailboxRepairRequest", ex);
                SeldaraTrace.Trace("NewMailboxRepairRequest: repairEntity=", repairEntity);
                // The two fixed texts thrown above are matched here and replaced by localized
                // messages without a stack trace. Any other error gets the generic prefix.
                if (ex.Message == "User cancelled the recovery database corruption repair operation.")
                {
                    throw new Exception(Utility.GetString("Info_RDB_Repair_Request_Canceled"));
                }
                else if (ex.Message == "New mailbox repair request failed.")
                {
                    throw new Exception(Utility.GetString("Error_Newmailbox_Repair_Request_Failed"));
                }
                throw new Exception(Utility.GetString("Exception_NewMailboxRepairRequest")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return bResult;
        }//method NewMailboxRepairRequest.

        /// <summary>
        /// This method will check and repair RDB mail box corruption.
        /// </summary>
        /// <param name="repairEntity">NewMailboxRepairRequestDetectEntity object.</param>
        /// <param name="getEventLogEntity">request repair entity.</param>
        /// <returns>true or false.</returns>
        public Boolean DetectRDBCorruption(INewMailboxRepairRequestDetectEntity repairEntity,
            IGetEventLogEntity getEventLogEntity)
        {
            bool bResult = false;
            try
            {
                //for cancel rdb corrupt decting or repair request
                if (bCancelRDBcorruptDetectRepair)
                {
                    bCancelRDBcorruptDetectRepair = false;
                    throw new Exception("User cancelled the recovery database corruption detection operation.");
                }
                bResult = this.NewMailboxRepairRequestDetect(repairEntity);
                // The entity is cached in a static field so that NewMailboxRepairRequest can reach
                // it later. Its instanceID is reset on both outcomes.
                tGetEventLogEntity = (GetEventLogEntity)getEventLogEntity;
                // A true result means the database was found not corrupted, and sRDBCorrupted
                // records the textual outcome for other code to read.
                if (bResult == true)
                {
                    sRDBCorrupted = "not corrupted";
                    tGetEventLogEntity.instanceID = "";
                }
                else
                {
                    sRDBCorrupted = "corrupted";
                    tGetEventLogEntity.instanceID = "";
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DetectRDBCorruption", ex);
                SeldaraTrace.Trace("DetectRDBCorruption: repairEntity=", repairEntity,
                    ",getEventLogEntity=", getEventLogEntity);
                if (ex.Message == "User cancelled the recovery database corruption detection operation.")
                {
                    throw new Exception(Utility.GetString("Info_RDB_Corruption_Detect_Canceled"));
                }
                else if (ex.Message.Contains("New mailbox repair detection request failed."))
                {
                    throw new Exception(Utility.GetString("Error_Newmailbox_Detection_Request_Failed"));
                }
                throw new Exception(Utility.GetString("Exception_DetectRDBCorruption")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return bResult;
        }//method DetectRDBCorruption.

        /// <summary>
        /// This method is to check the rest search index is valid and scripts are available.
        /// </summary>
        /// <param name="tscriptFile">string script file.</param>
        /// <returns>true or false.</returns>
        public Boolean isResetSearchIndexValid(string tscriptFile)
        {
            bool isValid = false;
            try
            {
                // Scripts are looked up in a "Scripts" folder under the application base
                // directory. A found path is cached in the static scriptFile for ResetSearchIndex.
                string sscriptFile = AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\" + tscriptFile;
                if (!System.IO.File.Exists(sscriptFile))
                {
                    isValid = false;
                }
                else
                {
                    scriptFile = sscriptFile;
                    isValid = true;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("isResetSearchIndexValid", ex);
                SeldaraTrace.Trace("isResetSearchIndexValid: tscriptFile=", tscriptFile);
                throw new Exception(Utility.GetString("Exception_isResetSearchIndexValid")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return isValid;
        }//method isResetSearchIndexValid.

        /// <summary>
        /// This method is used for resetting search index.
        /// </summary>
        /// <param name="tscriptFile">script file string.</param>
        /// <param name="param1">param1 string value.</param>
        /// <param name="param2">param2 string value.</param>
        /// <returns>true or false.</returns>
        public Boolean ResetSearchIndex(string tscriptFile, string param1, string param2)
        {
            bool bResult = false;
            try
            {
                CmdLet objCmdLet = new CmdLet();
                // The cached scriptFile is run, not tscriptFile, so isResetSearchIndexValid must
                // have succeeded first. Otherwise the script path is an empty string.
                bResult = objCmdLet.ResetSearchIndex(scriptFile, param1, param2);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ResetSearchIndex", ex);
                SeldaraTrace.Trace("ResetSearchIndex: tscriptFile=", tscriptFile,
                    ",param1=", param1, ",param2=", param2);
                throw new Exception(Utility.GetString("Exception_ResetSearchIndex")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bResult;
        }//method ResetSearchIndex.

        /// <summary>
        /// Used to get the database name of the mounted RDB database.
        /// </summary>
        /// <param name="sMailBoxServerName">Server name.</param>
        /// <returns>String RDB database name.</returns>
        public String GetMountedRecoveryDB(String sMailBoxServerName)
        {
            String sRDBName = null;
            try
            {
                SeldaraTrace.Trace("GetMountedRecoveryDB, sMailBoxServerName=", sMailBoxServerName);
                CmdLet objCmdLet = new CmdLet();
                sRDBName = objCmdLet.GetMountedRecoveryDB(sMailBoxServerName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetMountedRecoveryDB", ex);
                SeldaraTrace.Trace("GetMountedRecoveryDB: sMailBoxServerName=", sMailBoxServerName);
                throw new Exception(Utility.GetString("Exception_GetMountedRecoveryDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return sRDBName;
        }//method GetMountedRecoveryDB.

        /// <summary>
        /// Used to get the database name of the recovery DB if it exist.
        /// </summary>
        /// <param name="sMailBoxServerName">string server name.</param>
        /// <param name="sEdbFilePath">string edb file path.</param>
        /// <param name="sLogFolderPath">string log folder path.</param>
        /// <returns>RDB database name if exist or blank.</returns>
        public String IsExistingRecoveryDB(String sMailBoxServerName, String sEdbFilePath, String sLogFolderPath)
        {
            String sRDBName = "";
            try
            {

                // The trace call runs before the lookup, so the inputs are logged even when the
                // lookup succeeds.
                SeldaraTrace.Trace("IsExistingRecoveryDB, sMailBoxServerName="
                    , sMailBoxServerName, ", sEdbFilePath=", sEdbFilePath, ",sLogFolderPath=", sLogFolderPath);
                CmdLet objCmdLet = new CmdLet();
                sRDBName = objCmdLet.IsExistingRecoveryDB(sMailBoxServerName, sEdbFilePath, sLogFolderPath);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("IsExistingRecoveryDB", ex);
                SeldaraTrace.Trace("IsExistingRecoveryDB: sMailBoxServerName=", sMailBoxServerName,
                    ",sEdbFilePath=", sEdbFilePath, ",sLogFolderPath=", sLogFolderPath);
                throw new Exception(Utility.GetString("Exception_IsExistingRecoveryDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return sRDBName;
        }//method IsExistingRecoveryDB.

        /// <summary>
        /// This function is used to cleaup mounted RDB and corruption repair request.
        /// </summary>
        /// <param name="removePhysicalFile">bool flag for deleting physical mail box.</param>
        /// <returns>true or false.</returns>
        public Boolean CleanUp(Boolean removePhysicalFile)
        {
            CmdLet objCmdLet = null;
            RDBEntityCollection rdbEntityCollection = null;

            Boolean bStatus = false;
            int nCount = 0;
            try
            {
                SeldaraTrace.Trace("CleanUP");
                objCmdLet = new CmdLet();
                // Mounted databases are dismounted before dismounted ones are listed and removed.
                // The dismounts done here then show up in the second list.
                rdbEntityCollection = objCmdLet.ListRecoveryDBs(true);
                nCount = rdbEntityCollection.arrRDBEntity.Length;
                for (int i = 0; i < nCount; i++)
                {
                    // Only databases whose name contains "RDB_" are touched, so other recovery
                    // databases on the server are left alone.
                    if (rdbEntityCollection.arrRDBEntity[i].sRecoveryDB.Contains("RDB_"))
                    {
                        SeldaraTrace.Trace("CleanUP: dismount database="
                            , rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                        objCmdLet.DisMountRDB(rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                    }
                }

                rdbEntityCollection = objCmdLet.ListRecoveryDBs(false);
                nCount = rdbEntityCollection.arrRDBEntity.Length;
                for (int i = 0; i < nCount; i++)
                {
                    if (rdbEntityCollection.arrRDBEntity[i].sRecoveryDB.Contains("RDB_"))
                    {
                        SeldaraTrace.Trace("CleanUP: remove database="
                            , rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                        objCmdLet.RemoveRecoveryDB(rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                    }
                }

                // File cleanup needs a complete set of stored credentials from ValidateStartUI. If
                // any value is empty, this part is skipped silently and only the database and
                // folder cleanup run.
                if (domainName != "" && mailServernm != "" && mailServerunm != "" && mailServerpassword != "")
                {
                    Utility.CreateDelete(domainName, mailServerunm, mailServerpassword, mailServernm);
                    // The EDB and log paths are the share paths stored by ValidateOpenEDBUI. They
                    // are empty when that validation failed or never ran.
                    Utility.CleanDatabaseFolder(domainName, mailServerunm, mailServerpassword, mailServernm,
                        m_sEDBFilePath, m_sLogFolderPath);
                    SeldaraTrace.Trace("CleanUP: removePhysicalFile=", removePhysicalFile);
                    if (removePhysicalFile)
                    {
                        // The physical files are only handled when the caller asks for it, and the
                        // log path comes before the EDB path in this call.
                        Utility.CreateDelete(domainName, mailServerunm, mailServerpassword, mailServernm,
                            m_sLogFolderPath, m_sEDBFilePath);
                    }
                }
                // Recovery folders are deleted even when the credential block was skipped. Success
                // is reported only if every step before this one returned without throwing.
                objCmdLet.DeleteRecoveryFolders();
                bStatus = true;

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CleanUP", ex);
                SeldaraTrace.Trace("CleanUP: removePhysicalFile=", removePhysicalFile);
                throw new Exception(Utility.GetString("Exception_CleanUp") + ex.Message + "\n" + ex.StackTrace);
            }

            return bStatus;
        }//method CleanUp.

        /// <summary>
        /// This method is to used to dismount mounted RDB.
        /// </summary>
        public void DisMountMountedRDB()
        {
            CmdLet objCmdLet = null;
            RDBEntityCollection rdbEntityCollection = null;
            int nCount = 0;
            try
            {
                SeldaraTrace.Trace("DisMountMountedRDB");
                objCmdLet = new CmdLet();
                // This lists only mounted databases and applies the same "RDB_" name filter as
                // CleanUp.
                rdbEntityCollection = objCmdLet.ListRecoveryDBs(true);
                nCount = rdbEntityCollection.arrRDBEntity.Length;
                for (int i = 0; i < nCount; i++)
                {
                    if (rdbEntityCollection.arrRDBEntity[i].sRecoveryDB.Contains("RDB_"))
                    {
                        SeldaraTrace.Trace("DisMountMountedRDB, name="
                            , rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                        objCmdLet.DisMountRDB(rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DisMountMountedRDB", ex);
                throw new Exception(Utility.GetString("Exception_DisMountMountedRDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method DisMountMountedRDB.

        /// <summary>
        /// This method is to remove the not mounted RDB.
        /// </summary>
        public void RemoveDisMountedRDB()
        {
            CmdLet objCmdLet = null;
            RDBEntityCollection rdbEntityCollection = null;
            int nCount = 0;
            try
            {
                SeldaraTrace.Trace("RemoveDisMountedRDB");
                objCmdLet = new CmdLet();
                // This lists only dismounted databases. Mounted ones must be dismounted first to
                // be removed by this path.
                rdbEntityCollection = objCmdLet.ListRecoveryDBs(false);
                nCount = rdbEntityCollection.arrRDBEntity.Length;
                for (int i = 0; i < nCount; i++)
                {
                    if (rdbEntityCollection.arrRDBEntity[i].sRecoveryDB.Contains("RDB_"))
                    {
                        SeldaraTrace.Trace("RemoveDisMountedRDB: name="
                            , rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                        objCmdLet.RemoveRecoveryDB(rdbEntityCollection.arrRDBEntity[i].sRecoveryDB);
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RemoveDisMountedRDB", ex);
                throw new Exception(Utility.GetString("Exception_RemoveDisMountedRDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method RemoveDisMountedRDB.

        /// <summary>
        /// This method is to remove the recovery db for the input RDB.
        /// </summary>
        /// <param name="sRDBName">RDB database name string.</param>
        public void RemoveRecoveryDB(String sRDBName)
        {
            try
            {
                SeldaraTrace.Trace("RemoveRecoveryDB, sRDBName=", sRDBName);
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.RemoveRecoveryDB(sRDBName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RemoveRecoveryDB", ex);
                SeldaraTrace.Trace("RemoveRecoveryDB: sRDBName=", sRDBName);
                throw new Exception(Utility.GetString("Exception_RemoveDisMountedRDB")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method RemoveRecoveryDB.

        /// <summary>
        /// This method is used to delete temp log folder.
        /// </summary>
        public void DeleteTempLogFolder()
        {
            try
            {
                SeldaraTrace.Trace("DeleteTempLogFolder");
                if (domainName != "" && mailServernm != "" && mailServerunm != "" && mailServerpassword != "")
                {
                    Utility.CreateDelete(domainName, mailServerunm, mailServerpassword, mailServernm);
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DeleteTempLogFolder", ex);
                throw new Exception(Utility.GetString("Exception_DeleteTempLogFolder")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method DeleteTempLogFolder.

        /// <summary>
        /// This method is used to delete the disco search mail box.
        /// </summary>
        public void DeleteDiscoSearchMailbox()
        {
            try
            {
                SeldaraTrace.Trace("DeleteDiscoSearchMailbox");
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.DeleteRecoveryFolders();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DeleteDiscoSearchMailbox", ex);
                throw new Exception(Utility.GetString("Exception_DeleteDiscoSearchMailbox")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method DeleteDiscoSearchMailbox.

        /// <summary>
        /// This method is used for deleting recovery folders.
        /// </summary>
        public void DeleteRecoveryFolders()
        {
            try
            {
                SeldaraTrace.Trace("DeleteRecoveryFolders");
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.DeleteRecoveryFolders();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DeleteRecoveryFolders", ex);
                throw new Exception(Utility.GetString("Exception_DeleteRecoveryFolders")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method DeleteRecoveryFolders.

        /// <summary>
        /// This method is used to delete the recovery folder.
        /// </summary>
        /// <param name="sFolderName">folder name string.</param>
        public void DeleteRecoveryFolder(String sFolderName)
        {
            try
            {
                SeldaraTrace.Trace("DeleteRecoveryFolder: sFolderName=", sFolderName);
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.DeleteRecoveryFolder(sFolderName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DeleteRecoveryFolder(String)", ex);
                SeldaraTrace.Trace("DeleteRecoveryFolder: sFolderName=", sFolderName);
                throw new Exception(Utility.GetString("Exception_DeleteRecoveryFolders")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//End Method DeleteRecoveryFolder

        /// <summary>
        /// This method will restore emails from Source to Target.
        /// </summary>
        /// <param name="arrMailID">mail id array.</param>
        /// <param name="sTargetMailbox">Target mail box entity.</param>
        /// <param name="sTargetFolderName">Name of the target folder string.</param>
        /// <returns>counter.</returns>
        public Int32 RestoreEmailsToTarget(String[] arrMailID, MailBoxEntity[] sTargetMailbox,
            String sTargetFolderName)
        {
            int nCounter = 0;
            try
            {
                SeldaraTrace.Trace("RestoreEmailsToTarget: sTargetFolderName=",
                    sTargetFolderName);
                CmdLet objCmdLet = new CmdLet();

                // -1 is passed as the top folder id. RestoreEmailsToMailBoxes passes the same
                // value through the folder-id path.
                nCounter = objCmdLet.RestoreEmailsToTarget(arrMailID, sTargetMailbox, -1, sTargetFolderName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreEmailsToTarget", ex);
                SeldaraTrace.Trace("RestoreEmailsToTarget: arrMailID=", arrMailID,
                    ",sTargetMailbox=", sTargetMailbox, ",sTargetFolderName=", sTargetFolderName);
                throw new Exception(Utility.GetString("Exception_RestoreEmailsToTarget")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return nCounter;
        }//method RestoreEmailsToTarget.

        /// <summary>
        /// This method will restore emails from Source to Target.
        /// </summary>
        /// <param name="arrMailID">mail id array.</param>
        /// <param name="sTargetMailbox">Target mail box entity.</param>
        /// <param name="nTopFolderId">Top level folder ID to search in.</param>
        /// <param name="sTargetFolderName">Name of the target folder string.</param>
        /// <returns>counter.</returns>
        public Int32 RestoreEmailsToTargetFolderID(String[] arrMailID, MailBoxEntity[] sTargetMailbox,
            Int32 nTopFolderId, String sTargetFolderName)
        {
            int nCounter = 0;
            try
            {
                SeldaraTrace.Trace("RestoreEmailsToTargetFolderID: nTopFolderId=" + nTopFolderId);
                CmdLet objCmdLet = new CmdLet();

                nCounter = objCmdLet.RestoreEmailsToTarget(arrMailID, sTargetMailbox, nTopFolderId, sTargetFolderName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreEmailsToTargetFolderID", ex);
                SeldaraTrace.Trace("RestoreEmailsToTargetFolderID: arrMailID=", arrMailID,
                    ",sTargetMailbox=", sTargetMailbox);
                SeldaraTrace.Trace("RestoreEmailsToTargetFolderID: sTargetFolderName=", sTargetFolderName,
                    ",nTopFolderId=", nTopFolderId);
                throw new Exception(Utility.GetString("Exception_RestoreEmailsToTarget")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return nCounter;
        }//method RestoreEmailsToTargetFolderID.

        /// <summary>
        /// Used to split the mail box strings to MailBoxEntity [].
        /// </summary>
        /// <param name="sTargetMailboxes">target mail box string.</param>
        /// <returns>MailBoxEntity [] entity object array.</returns>
        private MailBoxEntity[] splitMailboxString(String sTargetMailboxes)
        {
            String[] tmpMailArray = sTargetMailboxes.Split(new char[]{';', ','});
            MailBoxEntity[] mailBoxEntityTemp = new MailBoxEntity[tmpMailArray.Length];
            for (int i = 0; i < tmpMailArray.Length; i++)
            {
                mailBoxEntityTemp[i] = new MailBoxEntity();
                // The last parentheses are used, so a display name that contains its own
                // parentheses still yields the trailing address. An entry with no "(" gives -1
                // here, and Substring then throws.
                int nSMTPstart = tmpMailArray[i].LastIndexOf('(');
                int nSMTPend = tmpMailArray[i].LastIndexOf(')');

                mailBoxEntityTemp[i].Name = tmpMailArray[i].Substring(0, nSMTPstart).Trim();
                nSMTPstart = nSMTPstart + 1;
                mailBoxEntityTemp[i].SMTPAddress = tmpMailArray[i].Substring(nSMTPstart, nSMTPend - nSMTPstart);
            }
            return mailBoxEntityTemp;
        }//method splitMailboxString.

        /// <summary>
        /// This method will restore emails to mail box folder.
        /// </summary>
        /// <param name="arrMailID">mail id string array.</param>
        /// <param name="sTargetMailboxes">Target Mail box string.</param>
        /// <param name="nTopFolderId">Target folder id.</param>
        /// <param name="sTargetFolderName">Target folder name.</param>
        /// <returns>int 0 success raw.</returns>
        public Int32 RestoreEmailsToMailBoxFolder(String[] arrMailID, String sTargetMailboxes, Int32 nTopFolderId,
            String sTargetFolderName)
        {
            // The target string must follow the "Name (address)" format that splitMailboxString
            // requires. Parse errors are thrown from here without the usual localized wrapping.
            MailBoxEntity[] sTargetMailbox = splitMailboxString(sTargetMailboxes);
            return this.RestoreEmailsToTargetFolderID(arrMailID, sTargetMailbox, nTopFolderId, sTargetFolderName);
        }//method RestoreEmailsToMailBoxFolder.

        /// <summary>
        /// This method will restore emails to mailboxes.
        /// </summary>
        public Int32 RestoreEmailsToMailBoxes(String[] arrMailID, String sTargetMailboxes,
            String sTargetFolderName)
        {
            // -1 means no specific top folder, the same value RestoreEmailsToTarget uses.
            Int32 nTopFolderId = -1;

            MailBoxEntity[] sTargetMailbox = splitMailboxString(sTargetMailboxes);
            return this.RestoreEmailsToTargetFolderID(arrMailID, sTargetMailbox, nTopFolderId, sTargetFolderName);
        }//method RestoreEmailsToMailBoxes.

        /// <summary>
        /// This method will restore emails to original file.
        /// </summary>
        /// <param name="arrEmailEntity">email entity array.</param>
        /// <param name="sTargetFolderName">target folder name.</param>
        /// <returns>integer counter.</returns>
        public Int32 RestoreEmailsToOriginal(IEmailEntity[] arrEmailEntity, String sTargetFolderName)
        {
            int nCounter = 0;
            try
            {
                SeldaraTrace.Trace("RestoreEmailsToOriginal: sTargetFolderName="
                    , sTargetFolderName);
                CmdLet objCmdLet = new CmdLet();
                // The cast needs the array's runtime type to be EmailEntity[]. An array created as
                // IEmailEntity[] throws InvalidCastException here, even when it holds EmailEntity
                // objects.
                nCounter = objCmdLet.RestoreEmailsToOriginal((EmailEntity[])arrEmailEntity, sTargetFolderName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreEmailsToOriginal", ex);
                SeldaraTrace.Trace("RestoreEmailsToOriginal: arrEmailEntity=", arrEmailEntity,
                    ",sTargetFolderName=", sTargetFolderName);
                throw new Exception(Utility.GetString("Exception_RestoreEmailsToOriginal")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return nCounter;
        }

        /// <summary>
        /// Used to prase the email address array to string.
        /// </summary>
        /// <param name="addresses">EmailAddress[] addresses array</param>
        private String MergeEMailArray2String(EmailAddress[] addresses)
        {
            string strEmailAddress = "";
            for (int arrCounter = 0; arrCounter < addresses.Length; arrCounter++)
            {
                if (arrCounter == 0)
                {
                    strEmailAddress = addresses[arrCounter].Address;
                }
                else
                {
                    strEmailAddress = strEmailAddress + "; " + addresses[arrCounter].Address;
                }
            }
            return strEmailAddress;
        }//method MergeEMailArray2String.

        /// <summary>
        /// This method will check if string is empty.
        /// </summary>
        /// <param name="s">string to verify.</param>
        /// <returns>Bool string empty or not .</returns>
        private bool IsEmpty(string s)
        {
            return s == null || s.Length == 0;
        }//method IsEmpty.

        /// <summary>
        /// This method is used to download files.
        /// </summary>
        /// <param name="arrEmailEntity">email entity array.</param>
        /// <param name="sDownloadPath">String path where file to be stored.</param>
        /// <returns>integer counter.</returns>
        public Int32 DownloadFileAttachments(IEmailEntity[] arrEmailEntity, String sDownloadPath)
        {

            int nCounter = 0;
            try
            {
                SeldaraTrace.Trace("DownloadFileAttachments: sDownloadPath=", sDownloadPath);
                CmdLet objCmdLet = new CmdLet();
                nCounter = objCmdLet.DownloadFileAttachments((EmailEntity[])arrEmailEntity, sDownloadPath);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("DownloadFileAttachments", ex);
                SeldaraTrace.Trace("DownloadFileAttachments: arrEmailEntity=", arrEmailEntity,
                    ",sDownloadPath=", sDownloadPath);
                throw new Exception(Utility.GetString("Exception_DownloadFileAttachments")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return nCounter;
        }//method DownloadFileAttachments.

        /// <summary>
        /// This method returns the mail art object with details.
        /// </summary>
        /// <returns>IEmailEntity [] object array.</returns>
        public IEmailEntity[] GetEmailsFromSearchResults(String sFolderName)
        {
            EmailEntity[] objEmailEntity = null;
            try
            {
                SeldaraTrace.Trace("GetEmailsFromSearchResults: sFolderName=", sFolderName);
                CmdLet objCmdLet = new CmdLet();
                objEmailEntity = objCmdLet.GetEmailsFromSearchResults(sFolderName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetEmailsFromSearchResults", ex);
                SeldaraTrace.Trace("GetEmailsFromSearchResults: sFolderName=", sFolderName);
                // Search cancellation can also surface while results are read, and it is mapped to
                // the same localized message.
                if (ex.Message == "user cancelled the search operation.")
                {
                    throw new Exception(Utility.GetString("Info_User_Cancel_Search"));
                }
                else
                {
                    throw new Exception(Utility.GetString("Exception_RestoreEmailsToOriginal")
                        + ex.Message + "\n" + ex.StackTrace);
                }
            }
            return objEmailEntity;//return email entity with fetched values.
        }//method GetEmailsFromSearchResults.


        /// <summary>
        /// This method returns the mail art object with details.
        /// </summary>
        /// <returns>IEmailEntity [] object array.</returns>
        public IEmailEntity[] GetEmailsFromSearchResults(String sFolderName, Int32 sAttachmentStatus)
        {
            EmailEntity[] objEmailEntity = null;
            try
            {
                SeldaraTrace.Trace("GetEmailsFromSearchResults: sFolderName="
                    , sFolderName, ",sAttachmentStatus=", sAttachmentStatus);
                CmdLet objCmdLet = new CmdLet();
                objEmailEntity = objCmdLet.GetEmailsFromSearchResults(sFolderName, sAttachmentStatus);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetEmailsFromSearchResults", ex);
                SeldaraTrace.Trace("GetEmailsFromSearchResults: sFolderName=", sFolderName,
                    ",sAttachmentStatus=", sAttachmentStatus);
                if (ex.Message == "user cancelled the search operation.")
                {
                    throw new Exception(Utility.GetString("Info_User_Cancel_Search"));
                }
                else
                {
                    throw new Exception(Utility.GetString("Exception_RestoreEmailsToOriginal")
                        + ex.Message + "\n" + ex.StackTrace);
                }
            }

            return objEmailEntity;//return email entity with fetched values.
        }//method GetEmailsFromSearchResults.


        /// <summary>
        /// This method checks the inputs in the Login dialog.
        /// </summary>
        /// Input parameters:
        /// domainName :a String
        /// userName   :a String
        /// password   :a String
        /// 
        /// Return:
        /// bool type
        /// It returns true if inputs are OK.
        ///            false if any input is wrong.
        public bool ValidateUser(String domainName, String userName, String password)
        {
            bool bResult = false;
            try
            {
                SeldaraTrace.Trace("ValidateUser: domainName=", domainName,
                    ",userName=", userName);
                // The password is passed on but is never written to the trace.
                bResult = Utility.ValidateUser(domainName, userName, password);

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ValidateUser", ex);
                SeldaraTrace.Trace("ValidateUser: domainName=", domainName,
                    ",userName=", userName);
                throw new Exception(Utility.GetString("Exception_Impersonation")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return bResult;

        }//method ValidateUser.


        /// <summary>
        /// This method is used to close all the powershell session.
        /// </summary>
        public void Close()
        {
            try
            {
                SeldaraTrace.Trace("Close");
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.Close();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Close", ex);
                throw new Exception(Utility.GetString("Exception_Close") + ex.Message + "\n"
                + ex.StackTrace);
            }
        }//method Close.


        /// <summary>
        /// This mthod is used to create new mail box.
        /// </summary>
        /// <param name="sName">Create new mail box with name.</param>
        /// <param name="sPassword">Password for creeating new mailbox.</param>
        /// <param name="sSMTPAddress">SMTP string.</param>
        /// <param name="sMailboxDBName">Mail Box database name.</param>
        public void NewMailBox(String sName, String sPassword, String sSMTPAddress, String sMailboxDBName)
        {
            try
            {
                // The password is left out of the trace. Only the name and address are logged.
                SeldaraTrace.Trace("NewMailBox: Name=", sName, ", SMTP Address=", sSMTPAddress);
                CmdLet objCmdLet = new CmdLet();
                objCmdLet.NewMailBox(sName, sPassword, sSMTPAddress, sMailboxDBName);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("NewMailBox", ex);
                SeldaraTrace.Trace("NewMailBox: sName=", sName,
                    ",sSMTPAddress=", sSMTPAddress, ",sMailboxDBName=", sMailboxDBName);
                throw new Exception(Utility.GetString("Exception_NewMailBox")
                    + ex.Message + "\n" + ex.StackTrace);
            }
        }//method NewMailBox.


        /// <summary>
        /// This method will get exchange server domain names.
        /// </summary>
        /// <returns>String [] Domain names.</returns>
        public String[] GetExchangeDomainNames()
        {
            string[] domainNames = null;

            try
            {
                SeldaraTrace.Trace("GetExchangeDomainNames");
                CmdLet objCmdLet = new CmdLet();
                domainNames = objCmdLet.GetExchangeDomainNames();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetExchangeDomainNames", ex);
                throw new Exception(Utility.GetString("Exception_GetExchangeDomainNames")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return domainNames;
        }//method GetExchangeDomainNames.


        /// <summary>
        /// Used to get the mail box databases.
        /// </summary>
        /// <returns>IMailBoxDataBaseEntity object.</returns>
        public IMailBoxDataBaseEntity GetMailBoxDatabase()
        {
            MailBoxDataBaseEntity arrmbdb = null;

            try
            {
                SeldaraTrace.Trace("GetMailBoxDatabase");
                CmdLet objCmdLet = new CmdLet();
                arrmbdb = objCmdLet.GetMailBoxDatabase();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetMailBoxDatabase", ex);
                throw new Exception(Utility.GetString("Exception_GetExchangeDomainNames")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return arrmbdb;
        }//method GetMailBoxDatabase.


        /// <summary>
        /// This method is used to get mail box folders.
        /// </summary>
        /// <param name="sMailBox">String with mail box name.</param>
        /// <param name="sFolderScope">recon folder scope 0:File, 1:subfolder, 2 :WellKnown.</param>
        /// <param name="sSubFolderPath">sub folder path.</param>
        /// <returns>String [] with mail box folders.</returns>
        public String[] GetMailBoxFolders(String sMailBox, String sFolderScope, String sSubFolderPath)
        {
            string[] arraMBFolders = null;
            try
            {
                SeldaraTrace.Trace("GetMailBoxFolders: Mailbox="
                    , sMailBox, ", sFolderScope=", sFolderScope, ", sSubFolderPath=", sSubFolderPath);
                CmdLet objCmdLet = new CmdLet();
                arraMBFolders = objCmdLet.GetMailBoxFolders(sMailBox, sFolderScope, sSubFolderPath);
                // Folders are sorted in place by ordinal-culture string order before they are
                // returned. A null result from CmdLet makes Array.Sort throw, which the catch
                // rewraps.
                Array.Sort(arraMBFolders);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetMailBoxFolders", ex);
                SeldaraTrace.Trace("GetMailBoxFolders: sMailBox=", sMailBox,
                    ",sFolderScope=", sFolderScope, ",sSubFolderPath=", sSubFolderPath);

                throw new Exception(Utility.GetString("Exception_GetMailBoxFolders")
                    + ex.Message + "\n" + ex.StackTrace);
            }
            return arraMBFolders;
        }//method GetMailBoxFolders.


        /// <summary>
        /// This method is used to search 2013 recovery DB.
        /// </summary>
        /// <param name="search">ISearchRecoveryDBEntity search entity reference.</param>
        /// <param name="sMailbox">String mail box name.</param>
        /// <returns>String status of mail.</returns>
        public String SearchRecoveryDB2013(ISearchRecoveryDBEntity search, String sMailbox)
        {
            string sSearchStatus = "";
            try
            {
                SeldaraTrace.Trace("SearchRecoveryDB2013: Mailbox=", sMailbox);
                if (sMailbox.IndexOf("(") > 0)
                {
                    int nSMTPstart = sMailbox.LastIndexOf("(") + 1;
                    int nSMTPend = sMailbox.LastIndexOf(")");

                    sMailbox = sMailbox.Substring(nSMTPstart, nSMTPend - nSMTPstart);
                }
                // The recovery mailbox name on the entity gets the same treatment, and the entity
                // is updated in place. The caller's search object therefore leaves with the bare
                // address.
                String strTemp = search.getRecoveryMailboxName();
                // remove SMTP in open case
                if (strTemp.IndexOf("(") > 0)
                {
                    int nSMTPstart = strTemp.LastIndexOf("(") + 1;
                    int nSMTPend = strTemp.LastIndexOf(")");
                    strTemp = strTemp.Substring(nSMTPstart, nSMTPend - nSMTPstart);
                    search.setRecoveryMailboxName(strTemp);
                }

                SeldaraTrace.Trace("SearchRecoveryDB2013: Mailbox GUID=", sMailbox);
                CmdLet objCmdLet = new CmdLet();
                sSearchStatus = objCmdLet.SearchRecoveryDB2013((SearchRecoveryDBEntity)search, sMailbox);
            }

            catch (Exception ex)
            {
                SeldaraTrace.Trace("SearchRecoveryDB2013", ex);
                SeldaraTrace.Trace("SearchRecoveryDB2013: search=", search,
                    ",sMailbox=", sMailbox);
                throw new Exception(Utility.GetString("Exception_SearchRecoveryDB2013")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return sSearchStatus;
        }//method SearchRecoveryDB2013.

        /// <summary>
        /// Used to get the email restored mail boxes.
        /// </summary>
        /// <param name="search">search recovery entity.</param>
        /// <param name="sFolderName">Folder name as string.</param>
        /// <param name="iAttachmentStatus">attachment status as Integer.</param>
        /// <returns>EmailEntity[] email entity.</returns>
        public EmailEntity[] GetEmailsFromRestoredMailBoxes(SearchRecoveryDBEntity search, String sFolderName,
            Int32 iAttachmentStatus)
        {
            EmailEntity[] email = null;
            try
            {
                SeldaraTrace.Trace("GetEmailsFromRestoredMailBoxes");
                CmdLet objCmdLet = new CmdLet();
                email = objCmdLet.GetEmailsFromRestoredMailBoxes(search, sFolderName, iAttachmentStatus);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetEmailsFromRestoredMailBoxes", ex);
                SeldaraTrace.Trace("GetEmailsFromRestoredMailBoxes: search=", search,
                    ",sFolderName=", sFolderName, ",iAttachmentStatus=", iAttachmentStatus);
                throw new Exception(Utility.GetString("Exception_GetEmailsFromRestoredMailBoxes")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return email;
        }//method GetEmailsFromRestoredMailBoxes.

        #region Prerequisites check handling

        /// <summary>
        /// Used to get the Exchange Prerequisites check handling.
        /// </summary>
        /// <returns>return prerequisite rule entities.</returns>
        public ExchangePrerequisiteRuleEntity[] GetExchangePrerequisites()
        {
            // The rules are returned with IDs 1 to 5, all with Success false. Their order matches
            // the cases handled in CheckExchangePrerequisite.
            List<ExchangePrerequisiteRuleEntity> list = new List<ExchangePrerequisiteRuleEntity>();

            list.Add(new ExchangePrerequisiteRuleEntity
            {
                RuleID = (int)PrerequisiteRuleID.EWSPermissionRule,
                Name = "Exchange Web Service Permission",
                Message = "",
                Success = false
            });
            list.Add(new ExchangePrerequisiteRuleEntity
            {
                RuleID = (int)PrerequisiteRuleID.DiscoveryPermissionRule,
                Name = "Discovery Management Group Membership Permission",
                Message = "",
                Success = false
            });
            list.Add(new ExchangePrerequisiteRuleEntity
            {
                RuleID = (int)PrerequisiteRuleID.OrganizationPermissionRule,
                Name = "Organization Management Group Membership Permission",
                Message = "",
                Success = false
            });
            list.Add(new ExchangePrerequisiteRuleEntity
            {
                RuleID = (int)PrerequisiteRuleID.ImpersonationPermissionRule,
                Name = "Impersonation Permission",
                Message = "",
                Success = false
            });
            list.Add(new ExchangePrerequisiteRuleEntity
            {
                RuleID = (int)PrerequisiteRuleID.ExchangeVersionRule,
                Name = "Exchange Version",
                Message = "",
                Success = false
            });
            statusMessage = string.Empty;
            // statusMessage is cleared so the first rule check starts from an empty status.
            return list.ToArray();
        }//method GetExchangePrerequisites.


        /// <summary>
        /// Used to verify the exchange prerequisites.
        /// </summary>
        /// <param name="ruleID">input rule id.</param>
        /// <returns>true or false.</returns>
        public bool CheckExchangePrerequisite(int ruleID)
        {
            try
            {
                SeldaraTrace.Trace("CheckExchangePrerequisite: ruleID=", ruleID);
                statusMessage = string.Empty;
                // The ID is cast to PrerequisiteRuleID. An unknown value falls to the default case
                // and fails with the version message.
                switch ((PrerequisiteRuleID)ruleID)
                {
                    case PrerequisiteRuleID.EWSPermissionRule:
                        // The EWS and version checks use the CAS node name, and the group and
                        // impersonation checks use the CAS user name, both stored by
                        // ValidateStartUI.
                        if (!CheckEWSPermissions(CASNodeName))
                        {
                            statusMessage = Utility.GetString("Error_Exchange_WebService_Not_Found");
                            return false;
                        }
                        break;
                    case PrerequisiteRuleID.DiscoveryPermissionRule:
                        if (!CheckDiscoveryManagementMembership(CASUserName))
                        {
                            statusMessage = Utility.GetString("Error_Discovery_Management_Permission");
                            return false;
                        }
                        break;
                    case PrerequisiteRuleID.OrganizationPermissionRule:
                        if (!CheckOrganizationManagementMembership(CASUserName))
                        {
                            statusMessage = Utility.GetString("Error_Organization_Management_Permission");
                            return false;
                        }
                        break;
                    case PrerequisiteRuleID.ImpersonationPermissionRule:
                        if (!CheckImpersonationPermissions(CASUserName))
                        {
                            statusMessage = Utility.GetString("Error_Impersonate_Permission");
                            return false;
                        }
                        break;
                    case PrerequisiteRuleID.ExchangeVersionRule:
                        // The version rule passes if either check succeeds. The second check runs
                        // only when the first returns false.
                        if (!IsExchange2010SP2(CASNodeName) && !IsExchange2013(CASNodeName))
                        {
                            statusMessage = Utility.GetString("Error_Exchange_Version");
                            return false;
                        }
                        break;
                    default:
                        statusMessage = Utility.GetString("Error_Exchange_Version");
                        return false;
                }

                statusMessage = Utility.GetString("Success_Prerequisites_Checking_Successful");
                return true;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckExchangePrerequisite", ex);
                SeldaraTrace.Trace("CheckExchangePrerequisite: ruleID=", ruleID);
                statusMessage = ex.Message;
                return false;
            }
        }//method CheckExchangePrerequisite.

        #endregion

        #region EseUtil handling

        /// <summary>
        /// This method is used to detect and repair the RBD corruuption for the given RDB name.
        /// </summary>
        /// <param name="RDBName">String RDB database string.</param>
        /// <returns>true or false.</returns>
        public bool ValidateAndRepairRDB(string RDBName)
        {
            SeldaraTrace.Trace("ValidateAndRepairRDB: RDBName=", RDBName);
            statusMessage = string.Empty;
            bool rdbRepaired = false;

            //Detect RDB corruption
            NewMailboxRepairRequestDetectEntity objDetectEntity = new NewMailboxRepairRequestDetectEntity();
            objDetectEntity.rdbName = RDBName;
            GetEventLogEntity objEventLogEntity = new GetEventLogEntity();
            objEventLogEntity.computerName = CASNodeName;
            // The detection result doubles as the "good" flag. True means not corrupted, and a
            // repair is started only when detection returns false.
            rdbRepaired = DetectRDBCorruption(objDetectEntity, objEventLogEntity);
            if (!rdbRepaired)
            {
                //If rdb is corrupted then repair it.
                NewMailboxRepairRequestEntity objRepairEntity = new NewMailboxRepairRequestEntity();
                objRepairEntity.rdbName = RDBName;
                // The repair reuses the request id that the detect entity holds after detection,
                // so detection must run first.
                objRepairEntity.requestID = objDetectEntity.requestID;
                // Cancellation and failure here propagate as exceptions and are not caught by this
                // method.
                rdbRepaired = NewMailboxRepairRequest(objRepairEntity);
            }
            SeldaraTrace.Trace("ValidateAndRepairRDB: good=", rdbRepaired);
            return rdbRepaired;
        }//method ValidateAndRepairRDB.

        /// <summary>
        /// Used to verify the edb and file using ESEUtil.exe.
        /// </summary>
        /// <param name="sMailBoxServerName">Mail box server name as string.</param>
        /// <param name="sEdbFilePath">EDB file path as string.</param>
        /// <param name="sLogFolderPath">Log folder path as string.</param>
        /// <returns>true or false.</returns>
        public bool PrepareDBWithEseUtil(String sMailBoxServerName, string sEdbFilePath, string sLogFolderPath)
        {
            bool bResult = false;
            try
            {
                SeldaraTrace.Trace("PrepareDBWithEseUtil: MailBox Server Name=", sMailBoxServerName);
                SeldaraTrace.Trace("PrepareDBWithEseUtil: Edb File=", sEdbFilePath);
                SeldaraTrace.Trace("PrepareDBWithEseUtil: Log Folder=", sLogFolderPath);
                CmdLet objCmdLet = new CmdLet();
                bResult = objCmdLet.PrepareDBWithEseUtil(sMailBoxServerName, sEdbFilePath, sLogFolderPath);
                // The status message is cleared only on success. On failure the wrapped exception
                // carries the text instead.
                statusMessage = string.Empty;
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("PrepareDBWithEseUtil", ex);
                SeldaraTrace.Trace("PrepareDBWithEseUtil: sMailBoxServerName=", sMailBoxServerName,
                    ",sEdbFilePath=", sEdbFilePath, ",sLogFolderPath=", sLogFolderPath);
                // The failure prefix reuses the event log resource key.
                throw new Exception(Utility.GetString("Exception_GetEventLog")
                    + ex.Message + "\n" + ex.StackTrace);
            }

            return bResult;
        }//method PrepareDBWithEseUtil.

        #endregion

        #region Private Members Declaration

        /// <summary>
        /// statusMessage is static, while validationFlag belongs to each instance. Last-status
        /// reads are shared by all instances, and flags are not.
        /// </summary>
        private static string statusMessage = string.Empty;
        private bool validationFlag = true;
        public static string scriptFile = string.Empty;
        public static string requestID = string.Empty;

        public static string tempLogFolderPath = string.Empty;

        public static string mailServernm = string.Empty;

        public static string mailServerunm = string.Empty;

        public static string mailServerpassword = string.Empty;

        public static string sNewFolder = string.Empty;

        public static string CASNodeName = string.Empty;

        public static string CASUserName = string.Empty;

        public static string CASPassword = string.Empty;

        public static string m_sLogFolderPath = string.Empty;

        public static string m_sEDBFilePath = string.Empty;

        public static string domainName = string.Empty;

        public static bool bCancelSearch = false;

        //For corrupted detection
        public static string sRDBCorrupted = string.Empty;

        //For corrupted repair
        public static string sCorruptedRDBrepair = string.Empty;
        //for cancel
        public static bool bCancelRDBcorruptDetectRepair = false;

        /// <summary>
        /// This field holds the entity stored by DetectRDBCorruption and stays null until that
        /// method runs.
        /// </summary>
        public static GetEventLogEntity tGetEventLogEntity = null;

        #endregion



    }//class Controller.
}//namespace BribeVio.
