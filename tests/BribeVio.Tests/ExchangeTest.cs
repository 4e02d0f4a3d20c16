using System;
using System.IO;
using BribeVio;
using ExchangeStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh copy of org.xml and of the EDB file and log in a working folder, which
/// is also reached by the share path \\EX01\data, a shell session on EX01, and the start checks
/// passed with the administrator as mail server and CAS account.
/// </summary>
public abstract class ExchangeTest : IDisposable
{
    protected const string PASSWORD = "Adm1n!pass";
    protected const string EDB = "data/Mailbox.edb";
    protected const string LOGS = "data/logs";
    protected readonly string Work = Path.Combine(Path.GetTempPath(), "bribevio-" + Guid.NewGuid().ToString("N"));
    protected readonly Controller Controller = new Controller();

    protected ExchangeTest()
    {
        string from = AppContext.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(Work, LOGS));
        File.Copy(Path.Combine(from, EDB), Path.Combine(Work, EDB));
        File.Copy(Path.Combine(from, LOGS, "E0000000001.log"), Path.Combine(Work, LOGS, "E0000000001.log"));
        File.Copy(Path.Combine(from, "org.xml"), Path.Combine(Work, "org.xml"));
        Directory.CreateSymbolicLink(Path.Combine(Work, "\\\\EX01\\data"), Path.Combine(Work, "data"));
        Directory.SetCurrentDirectory(Work);
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_ORG", Path.Combine(Work, "org.xml"));
        Environment.SetEnvironmentVariable("EXCHANGE_SHELL_MODULE", Path.Combine(from, "ExchangeShell.dll"));
        Controller.bCancelSearch = false;
        Controller.bCancelRDBcorruptDetectRepair = false;
        Assert.True(Controller.ValidateStartUI("EX01", "CONTOSO\\administrator", PASSWORD, "EX01", "administrator", PASSWORD, "en", "CONTOSO"));
        Assert.True(Controller.Initialize("EX01", "administrator", PASSWORD));
    }

    protected static Mailbox MailboxOf(string address)
    {
        return Organization.Current.Mailbox(address);
    }

    /// <summary>A mounted recovery database over the test's EDB file, prepared with eseutil.</summary>
    protected string MountedRecoveryDatabase()
    {
        Assert.True(Controller.PrepareDBWithEseUtil("EX01", EDB, LOGS));
        string rdb = Controller.CreateRecoveryDB("EX01", EDB, LOGS);
        Controller.MountRDB(rdb);
        return rdb;
    }

    public void Dispose()
    {
        Controller.Close();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Work, true);
    }
}
