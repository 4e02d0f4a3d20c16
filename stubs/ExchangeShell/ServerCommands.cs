// Stand-in for the Exchange Management Shell's organization commands (see Shell.cs), and for the
// server's application event log that Get-EventLog reads.
using System;
using System.Linq;
using System.Management.Automation;
using ExchangeStandIn;

namespace ExchangeShell
{
    [Cmdlet(VerbsCommon.Get, "ExchangeServer")]
    public class GetExchangeServer : PSCmdlet
    {
        [Parameter(Position = 0)]
        public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            foreach (StandInServer s in Shell.Org.Servers.Where(s => Identity == null || string.Equals(s.Name, Identity, StringComparison.OrdinalIgnoreCase)))
            {
                Version v = new Version(s.Version);
                // ServerRole is the same fixed value for every server, not the roles installed on
                // it.
                WriteObject(Shell.Obj("Name", s.Name, "ServerRole", "Mailbox, ClientAccess",
                    "AdminDisplayVersion", "Version " + v.Major + "." + v.Minor + " (Build " + v.Build + "." + Math.Max(v.Revision, 0) + ")"));
            }
            if (Identity != null && !Shell.Org.Servers.Any(s => string.Equals(s.Name, Identity, StringComparison.OrdinalIgnoreCase)))
                ThrowTerminatingError(new ErrorRecord(Shell.NotFound("server", Identity), "ServerNotFound", ErrorCategory.ObjectNotFound, Identity));
        }
    }

    [Cmdlet(VerbsCommon.Get, "WebServicesVirtualDirectory")]
    public class GetWebServicesVirtualDirectory : PSCmdlet
    {
        [Parameter]
        public string Server { get; set; }

        protected override void ProcessRecord()
        {
            // Name and a null ExternalUrl are fixed here, whereas Exchange reports each
            // directory's configured values.
            foreach (StandInServer s in Shell.Org.Servers.Where(s => Server == null || string.Equals(s.Name, Server, StringComparison.OrdinalIgnoreCase)))
                WriteObject(Shell.Obj("Server", s.Name, "Name", "EWS (Default Web Site)", "InternalUrl", new Uri(s.EwsUrl), "ExternalUrl", null));
        }
    }

    [Cmdlet(VerbsCommon.Get, "RoleGroupMember")]
    public class GetRoleGroupMember : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            foreach (StandInUser u in Shell.Org.Users.Where(u => u.RoleGroups.Contains(Identity, StringComparer.OrdinalIgnoreCase)))
                WriteObject(Shell.Obj("Name", u.Name, "SamAccountName", u.Name, "PrimarySmtpAddress", u.Address));
        }
    }

    [Cmdlet(VerbsCommon.Get, "ManagementRoleAssignment")]
    public class GetManagementRoleAssignment : PSCmdlet
    {
        [Parameter]
        public string Role { get; set; }

        protected override void ProcessRecord()
        {
            // Only ApplicationImpersonation assignments exist in this stub, so without Role it
            // writes those alone, unlike Exchange, which lists every role assignment.
            if (Role != null && !string.Equals(Role, "ApplicationImpersonation", StringComparison.OrdinalIgnoreCase))
                return;
            foreach (StandInUser u in Shell.Org.Users.Where(u => u.Impersonation))
                WriteObject(Shell.Obj("Name", "ApplicationImpersonation-" + u.Name, "Role", "ApplicationImpersonation", "RoleAssigneeName", u.Name));
        }
    }

    [Cmdlet(VerbsCommon.Get, "AcceptedDomain")]
    public class GetAcceptedDomain : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            foreach (string domain in Shell.Org.AcceptedDomains)
                WriteObject(Shell.Obj("Name", domain, "DomainName", domain));
        }
    }

    [Cmdlet(VerbsCommon.Get, "EventLog")]
    public class GetEventLog : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public string LogName { get; set; }

        /// <summary>
        /// Takes one computer name, whereas Get-EventLog's ComputerName accepts several.
        /// </summary>
        [Parameter]
        public string ComputerName { get; set; }

        [Parameter]
        public long[] InstanceId { get; set; }

        [Parameter]
        public string Message { get; set; }

        protected override void ProcessRecord()
        {
            WildcardPattern message = new WildcardPattern(Message ?? "*", WildcardOptions.IgnoreCase);
            lock (Shell.EventLog)
                WriteObject(Shell.EventLog.Where(e => string.Equals((string)Shell.Get(e, "LogName"), LogName, StringComparison.OrdinalIgnoreCase)
                    && (ComputerName == null || string.Equals((string)Shell.Get(e, "MachineName"), ComputerName, StringComparison.OrdinalIgnoreCase))
                    && (InstanceId == null || InstanceId.Contains((long)Shell.Get(e, "InstanceId")))
                    && message.IsMatch((string)Shell.Get(e, "Message"))).Reverse().ToList(), true);
        }
    }
}
