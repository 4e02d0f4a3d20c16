/*
 * Collects PowerShell runspace Command objects for one named cmdlet, keeping the most recently set
 * command and an ordered list of every command set since the last Clear.
 */
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace BribeVio
{
    class EMSCmdLet
    {
        public CmdLetName CmdletName { get; set; }

        private Command command;

        private Collection<Command> commands = new Collection<Command>();

        public void Clear()
        {
            // A new collection is created, so any collection returned earlier by GetCommands keeps
            // its old entries.
            commands = new Collection<Command>();
            command = null;
        }

        public void SetCommand(Command command)
        {
            this.command = command;
            // Duplicates are appended again.
            SetCommands(command);
        }

        private Command GetCommand()
        {
            return command;
        }

        private void SetCommands(Command command)
        {
            commands.Add(command);
        }

        /// <summary>
        /// Returns the live field, so changes by callers affect this instance.
        /// </summary>
        public Collection<Command> GetCommands()
        {
            return commands;
        }
    }
}
