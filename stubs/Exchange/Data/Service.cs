// Stand-in for the EWS managed client library (Microsoft.Exchange.WebServices.Data), which no
// package registry serves: only the members the project calls, written from those callers. It
// talks in process to the stand-in Exchange organization (ExchangeStandIn.Organization).
using System;
using System.Linq;
using ExchangeStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    public enum ConnectingIdType
    {
        PrincipalName,
        SID,
        SmtpAddress
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password, string domain)
        {
            Username = username;
            Password = password;
            Domain = domain;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    /// <summary>A failure to reach the server or to be let in.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    /// <summary>An error the server answered to a request.</summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    public partial class ExchangeService
    {
        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>Sets Url to the EWS address of the server that holds the mailbox.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            // The redirection callback is never called here, while the library calls it to approve
            // a redirection URL that Autodiscover meets; this stub makes no Autodiscover request
            // and takes the EWS URL of the server that the organization file puts the mailbox's
            // database on.
            Organization org = Organization.Current;
            Authenticate(org);
            Mailbox mailbox = org.Mailbox(emailAddress);
            StandInServer server = mailbox == null ? null : org.ServerOf(mailbox);
            if (server == null)
                throw new ServiceRequestException("The Autodiscover service couldn't be located.");
            Url = new Uri(server.EwsUrl);
        }

        public StreamingSubscription SubscribeToStreamingNotificationsOnAllFolders(params EventType[] eventTypes)
        {
            // The library refuses this call for earlier versions too, but with a
            // ServiceVersionException rather than a ServiceRequestException.
            if (RequestedServerVersion < ExchangeVersion.Exchange2010_SP1)
                throw new ServiceRequestException("Streaming notifications need Exchange2010_SP1 or later.");
            StreamingSubscription subscription = new StreamingSubscription(this, Connect(), eventTypes);
            Organization.Current.AddSubscription(subscription);
            return subscription;
        }

        private StandInUser Authenticate(Organization org)
        {
            WebCredentials credentials = Credentials as WebCredentials;
            StandInUser user = credentials == null ? null : org.Authenticate(credentials.Username, credentials.Password, credentials.Domain);
            if (user == null)
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            return user;
        }

        /// <summary>Opens a request to the server at Url: the mailbox that it works on.</summary>
        internal Mailbox Connect()
        {
            Organization org = Organization.Current;
            if (Url == null || !org.Servers.Any(s => string.Equals(s.EwsUrl, Url.ToString(), StringComparison.OrdinalIgnoreCase)))
                throw new ServiceRequestException("The request failed. Unable to connect to the remote server " + Url + ".");
            StandInUser user = Authenticate(org);
            string address = ImpersonatedUserId != null ? ImpersonatedUserId.Id : user.Address;
            Mailbox mailbox = org.Mailbox(address);
            if (ImpersonatedUserId != null && !user.Impersonation)
                throw new ServiceResponseException("The account does not have permission to impersonate the requested user.");
            if (mailbox == null)
                throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
            return mailbox;
        }
    }
}
