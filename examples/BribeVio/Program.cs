// Does the host's part for BribeVio: creates its Controller and calls it against the stand-in
// Exchange server (org.xml, with the shell module named by EXCHANGE_SHELL_MODULE), recovering
// e-mails from the EDB file in data/, and prints each result.
using System;
using System.IO;
using System.Linq;
using BribeVio;

class Program
{
    /// <summary>
    /// The same password serves for the domain account and the server login in the start checks,
    /// and again for the session Initialize opens.
    /// </summary>
    const string PASSWORD = "Adm1n!pass";

    static void Main()
    {
        // The EDB file and its log as the server keeps them: a working copy, reached by the share
        // path \\EX01\data that the checks of the EDB file look at.
        string work = Path.Combine(Path.GetTempPath(), "bribevio-example-" + Guid.NewGuid().ToString("N"));
        // The Guid in "N" form, 32 hex digits without hyphens, makes the working folder new on
        // each run, so the File.Copy calls in CopyFolder, which do not overwrite, meet no existing
        // files.
        CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(work, "data"));
        // The second argument is a rooted UNC path, so Path.Combine returns it unchanged: the link
        // is made at \\EX01\data itself and points at the working copy.
        Directory.CreateSymbolicLink(Path.Combine(work, "\\\\EX01\\data"), Path.Combine(work, "data"));
        // Makes relative paths such as data/Mailbox.edb resolve inside the working copy.
        Directory.SetCurrentDirectory(work);
        // The administrator's copy of the reset-index script, where the controller looks for it.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Scripts", "ResetSearchIndex.ps1"), AppContext.BaseDirectory + "\\Scripts\\ResetSearchIndex.ps1", true);

        Controller controller = new Controller();
        // C# evaluates concatenation operands and call arguments left to right, so returnStatus
        // runs after ValidateStartUI and reports on it; the prerequisite loop and the EDB checks
        // keep the same order.
        Console.WriteLine("start checks: " + controller.ValidateStartUI("EX01", "CONTOSO\\administrator", PASSWORD, "EX01", "administrator", PASSWORD, "en", "CONTOSO") + " " + controller.returnStatus());
        Console.WriteLine("session: " + controller.Initialize("EX01", "administrator", PASSWORD));
        foreach (ExchangePrerequisiteRuleEntity rule in controller.GetExchangePrerequisites())
            Console.WriteLine("prerequisite {0} {1}: {2} {3}", rule.RuleID, rule.Name, controller.CheckExchangePrerequisite(rule.RuleID), controller.returnStatus());
        Console.WriteLine("EWS: " + controller.GetEWSURL("EX01"));

        string edb = "data/Mailbox.edb", logs = "data/logs";
        Console.WriteLine("EDB checks: " + controller.ValidateOpenEDBUI(edb, logs) + " " + controller.returnStatus());
        Console.WriteLine("prepared with eseutil: " + controller.PrepareDBWithEseUtil("EX01", edb, logs));
        // The quotes make an empty result visible.
        Console.WriteLine("existing recovery database: '" + controller.IsExistingRecoveryDB("EX01", edb, logs) + "'");
        // The name returned here is passed to every later recovery-database call, down to
        // DisMountRDB.
        string rdb = controller.CreateRecoveryDB("EX01", edb, logs);
        controller.MountRDB(rdb);
        Console.WriteLine("mounted recovery database: " + controller.GetMountedRecoveryDB("EX01"));
        // An empty result makes mailboxes[0] in the restore request throw
        // IndexOutOfRangeException.
        string[] mailboxes = controller.GetMailBoxes(rdb);
        Console.WriteLine("its mailboxes: " + string.Join(", ", mailboxes));
        Console.WriteLine("good after detection and repair: " + controller.ValidateAndRepairRDB(rdb));
        Console.WriteLine("repair completion logged: " + controller.GetEventLog(new GetEventLogEntity { computerName = "EX01" }, "10048"));
        // With && the reset runs only when isResetSearchIndexValid returns true; otherwise False
        // is printed and ResetSearchIndex is never called.
        Console.WriteLine("search index reset: " + (controller.isResetSearchIndexValid("ResetSearchIndex.ps1") && controller.ResetSearchIndex("ResetSearchIndex.ps1", "-force", "DB01")));

        string request = controller.RestoreMailBox(rdb, mailboxes[0], "administrator@contoso.local", "Recovered Alice", new string[0]);
        IMailboxRestoreRequestEntity statistics = controller.MailboxRestoreRequestStatistics(request);
        Console.WriteLine("restore request {0}: {1} {2}%", request, statistics.getStatus(), statistics.getPercentComplete());
        controller.RemoveMailboxRestoreRequest(request);
        Console.WriteLine("folders restored: " + string.Join(", ", controller.GetMailBoxFolders("administrator@contoso.local", "1", "Recovered Alice")));

        // Search the restored mailbox for budget mail and bring two e-mails back.
        SearchRecoveryDBEntity search = new SearchRecoveryDBEntity();
        // The identity is the key under which GetEmailsFromSearchResults fetches this search's
        // results.
        search.setIdentity("Budget search");
        search.setSubject("budget");
        search.setSourceMailboxesEntity(new MailBoxCollection { arrMailBoxes = new[] { "Administrator" }, arrSMTPAddress = new[] { "administrator@contoso.local" } });
        Console.WriteLine("search results in: " + controller.SearchRecoveryDB(search));
        IEmailEntity[] found = controller.GetEmailsFromSearchResults("Budget search");
        foreach (IEmailEntity email in found)
            Console.WriteLine("found \"{0}\" from {1} in {2}, attachments: {3}", email.getSubject(), email.getFromAddress(), email.getParentFolderName(), email.isHasAttachments());
        // Take(2) yields fewer when fewer e-mails were found, and Cast throws InvalidCastException
        // if a found entity is not an EmailEntity.
        EmailEntity[] two = found.Take(2).Cast<EmailEntity>().ToArray();
        Console.WriteLine("copies to Bob: " + controller.RestoreEmailsToMailBoxes(two.Select(e => e.Id).ToArray(), "Bob Lee (bob@contoso.local)", "Recovered budget"));
        Console.WriteLine("copies to the original mailbox: " + controller.RestoreEmailsToOriginal(two, "Recovered budget"));
        Console.WriteLine("e-mails whose attachments were saved: " + controller.DownloadFileAttachments(two, Path.Combine(work, "attachments")));
        Console.WriteLine("attachments: " + string.Join(", ", Directory.GetFiles(Path.Combine(work, "attachments")).Select(Path.GetFileName)));

        // Dismounting comes before CleanUp, and the mounted list is read once more afterward to
        // show what is left.
        controller.DisMountRDB(rdb);
        Console.WriteLine("clean-up: " + controller.CleanUp(false));
        Console.WriteLine("recovery databases left: '" + controller.GetMountedRecoveryDB("EX01") + "'");
        controller.Close();
    }

    /// <summary>
    /// Depth-first copy: each target folder is created and its files copied, then each subfolder is
    /// handled by recursion.
    /// </summary>
    static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string folder in Directory.GetDirectories(from))
            CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
    }
}
