// Stand-in for SharePoint farm backup and restore (Microsoft.SharePoint.Administration.Backup):
// a backup job writes the farm (or only its configuration) into a spbrNNNN folder of the backup
// directory, and a restore job reads the newest one back into the farm. Only the members the
// project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration.Backup
{
    public enum SPBackupMethodType { Full, Differential, None }
    public enum SPRestoreMethodType { New, Overwrite, RepairForFullFarm }

    public abstract class SPBackupRestoreSettings
    {
        internal string Directory;

        public string IndividualItem { get; set; }
        public bool IsVerbose { get; set; }
        public int UpdateProgress { get; set; }
        public int BackupThreads { get; set; } = 1;
        public bool ConfigurationOnly { get; set; }

        public static SPBackupSettings GetBackupSettings(string directory, string backupMethod)
        {
            return new SPBackupSettings { Directory = directory, Method = (SPBackupMethodType)Enum.Parse(typeof(SPBackupMethodType), backupMethod) };
        }

        public static SPRestoreSettings GetRestoreSettings(string directory, string restoreMethod)
        {
            return new SPRestoreSettings { Directory = directory, Method = (SPRestoreMethodType)Enum.Parse(typeof(SPRestoreMethodType), restoreMethod) };
        }
    }

    public class SPBackupSettings : SPBackupRestoreSettings
    {
        internal SPBackupMethodType Method;
    }

    public class SPRestoreSettings : SPBackupRestoreSettings
    {
        internal SPRestoreMethodType Method;
    }

    /// <summary>A component of the farm that a job can back up or restore.</summary>
    public class SPBackupRestoreObject
    {
        internal SPBackupRestoreObject(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class SPBackupRestoreObjectCollection : List<SPBackupRestoreObject>
    {
    }

    public static class SPBackupRestoreConsole
    {
        private static readonly Dictionary<Guid, SPBackupRestoreSettings> jobs = new Dictionary<Guid, SPBackupRestoreSettings>();
        private static Guid active = Guid.Empty;

        public static Guid CreateBackupRestore(SPBackupRestoreSettings settings)
        {
            Guid id = Guid.NewGuid();
            lock (jobs)
                jobs.Add(id, settings);
            return id;
        }

        private static SPBackupRestoreSettings Job(Guid id)
        {
            lock (jobs)
            {
                if (!jobs.ContainsKey(id))
                    throw new SPException("The backup or restore job " + id + " does not exist.");
                return jobs[id];
            }
        }

        /// <summary>The farm's components with this name: the farm and its web applications.</summary>
        public static SPBackupRestoreObjectCollection FindItems(Guid id, string item)
        {
            Job(id);
            SPBackupRestoreObjectCollection found = new SPBackupRestoreObjectCollection();
            // Only the name Farm and the names of web applications match here, compared without
            // regard to case; SharePoint finds other components of its backup tree as well.
            found.AddRange(new[] { "Farm" }.Concat(SPFarm.Local.Applications.Select(a => a.Name))
                .Where(n => string.Equals(n, item, StringComparison.OrdinalIgnoreCase)).Select(n => new SPBackupRestoreObject(n)));
            return found;
        }

        /// <summary>The bytes a backup of the component takes.</summary>
        public static ulong DiskSizeRequired(Guid id, SPBackupRestoreObject node)
        {
            return (ulong)Content(Job(id).ConfigurationOnly).ToString().Length;
        }

        public static void DiskSize(string path, out ulong totalBytes, out ulong freeBytes)
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(path));
            totalBytes = (ulong)drive.TotalSize;
            freeBytes = (ulong)drive.AvailableFreeSpace;
        }

        /// <summary>Makes the job the active one; false while another job is active.</summary>
        public static bool SetActive(Guid id)
        {
            Job(id);
            lock (jobs)
            {
                if (active != Guid.Empty && active != id)
                    return false;
                active = id;
                return true;
            }
        }

        /// <summary>Runs the backup or restore; false when it fails.</summary>
        public static bool Run(Guid id, SPBackupRestoreObject node)
        {
            SPBackupRestoreSettings job = Job(id);
            if (node == null)
                return false;
            // Apart from the null check, node is ignored. Every backup writes the whole farm (or
            // its configuration), and a differential backup writes a full copy rather than only
            // the changes since the last full backup, as SharePoint would.
            if (job is SPBackupSettings)
            {
                // A differential backup needs a full one in the folder to build on.
                if (((SPBackupSettings)job).Method == SPBackupMethodType.Differential && !Backups(job.Directory).Any())
                    return false;
                int next = Backups(job.Directory).Select(d => int.Parse(Path.GetFileName(d).Substring(4))).DefaultIfEmpty(-1).Max() + 1;
                string folder = Path.Combine(job.Directory, "spbr" + next.ToString("0000"));
                System.IO.Directory.CreateDirectory(folder);
                Content(job.ConfigurationOnly).Save(Path.Combine(folder, "Farm.xml"));
                return true;
            }
            // The restore method (New, Overwrite and so on) is not read; the newest spbr folder is
            // always restored over the live farm.
            string newest = Backups(job.Directory).OrderBy(d => d).LastOrDefault();
            if (newest == null)
                return false;
            Restore(XElement.Load(Path.Combine(newest, "Farm.xml")), job.ConfigurationOnly);
            return true;
        }

        public static void Remove(Guid id)
        {
            lock (jobs)
            {
                jobs.Remove(id);
                if (active == id)
                    active = Guid.Empty;
            }
        }

        private static IEnumerable<string> Backups(string directory)
        {
            return System.IO.Directory.GetDirectories(directory, "spbr????").Where(d => File.Exists(Path.Combine(d, "Farm.xml")));
        }

        /// <summary>The farm, or only its configuration: all but the content web applications' sites.</summary>
        private static XElement Content(bool configurationOnly)
        {
            XElement farm = new XElement(SPFarm.Local.E);
            if (configurationOnly)
                farm.Elements("WebApplication").Where(a => (bool?)a.Attribute("Administration") != true).Elements("Site").Remove();
            return farm;
        }

        private static void Restore(XElement backup, bool configurationOnly)
        {
            XElement farm = SPFarm.Local.E;
            foreach (XElement app in backup.Elements("WebApplication"))
            {
                XElement current = farm.Elements("WebApplication").FirstOrDefault(a => (string)a.Attribute("Name") == (string)app.Attribute("Name"));
                if (configurationOnly && current != null)
                {
                    current.ReplaceAttributes(app.Attributes());
                    if ((bool?)app.Attribute("Administration") == true)
                        current.ReplaceNodes(app.Nodes());
                }
                else
                {
                    if (current != null)
                        current.Remove();
                    farm.Add(new XElement(app));
                }
            }
            farm.ReplaceAttributes(backup.Attributes());
        }
    }
}
