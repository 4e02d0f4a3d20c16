/*
 * Declares a dual COM interface, callable early- or late-bound, that takes farm credentials, a
 * backup location and resource settings, and returns progress text, a final status string and a
 * background flag.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Administration;

namespace JalviNix
{
    [Guid("AB0FBE7E-0277-4D1B-B68E-A00261CDA840")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IController
    {
        [DispId(60041)]
        void setResourcePath(string resourcePath, string curtCultureNm);
        void InitFarmConfigBackupValidation(string domainName, string userName, string passWord, bool userType, string TbackupLoc);
        void InitFarmConfigRestoreValidation(string domainName, string userName, string passWord, bool userType, string TbackupLoc);
        string ReportProgress();
        string ReturnFinalStatus();
        bool ReturnStatusBackGround();
    }
}
