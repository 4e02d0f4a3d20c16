using System;
using System.Runtime.InteropServices;

namespace BribeVio
{
    /// <summary>
    /// COM-visible prerequisite rule: its id (a PrerequisiteRuleID value), name, the message of
    /// its last check and whether that check passed.
    /// </summary>
    [Guid("9B4D2E71-3C5A-4F86-A1D7-2E8C6B5F9A03"), ComVisible(true)]
    public class ExchangePrerequisiteRuleEntity : IEntity
    {
        [MarshalAs(UnmanagedType.I4)]
        public int RuleID;

        [MarshalAs(UnmanagedType.BStr)]
        public string Name;

        [MarshalAs(UnmanagedType.BStr)]
        public string Message;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Success;
    }
}
