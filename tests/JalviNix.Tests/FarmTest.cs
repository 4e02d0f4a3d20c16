/*
 * Points SHAREPOINT_STANDIN_FARM at a per-test copy of farm.xml in a new temporary folder and
 * loads English resources. Dispose deletes that folder. Parallel runs are disabled because the
 * environment variable is shared by the whole process.
 */
using System;
using System.IO;
using JalviNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets its own copy of farm.xml and a folder for backups.</summary>
public abstract class FarmTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "jalvinix-" + Guid.NewGuid().ToString("N"));

    protected FarmTest()
    {
        Directory.CreateDirectory(Folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"), Path.Combine(Folder, "farm.xml"));
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", Path.Combine(Folder, "farm.xml"));
        Utility.setResourcePath(AppDomain.CurrentDomain.BaseDirectory, "en");
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
