namespace BribeVio
{
    /// <summary>
    /// The Exchange Management Shell commands that CmdLet runs. The command text is the member's
    /// name with '_' read as '-', for example Get_MailboxDatabase runs Get-MailboxDatabase.
    /// </summary>
    enum CmdLetName
    {
        Get_ExchangeServer,
        Get_WebServicesVirtualDirectory,
        Get_RoleGroupMember,
        Get_ManagementRoleAssignment,
        Get_AcceptedDomain,
        Get_EventLog,
        New_MailboxDatabase,
        Get_MailboxDatabase,
        Mount_Database,
        Dismount_Database,
        Remove_MailboxDatabase,
        eseutil,
        New_MailboxRepairRequest,
        Get_MailboxRepairRequest,
        Get_Mailbox,
        New_Mailbox,
        Get_MailboxStatistics,
        New_MailboxRestoreRequest,
        Get_MailboxRestoreRequestStatistics,
        Remove_MailboxRestoreRequest,
        New_MailboxSearch,
        Start_MailboxSearch,
        Get_MailboxSearch,
        Stop_MailboxSearch,
        Remove_MailboxSearch
    }
}
