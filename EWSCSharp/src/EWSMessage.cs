using System;


namespace EWSCSharp
{
    /// <summary>
    /// A progress or log message queued for the host's message callback.
    /// </summary>
    public class EWSMessage
    {
        public int eventNo;
        public int type;
        public string message;
        public float progress;

        public EWSMessage(int eventNo, int type, string message, float progress)
        {
            this.eventNo = eventNo;
            this.type = type;
            this.message = message;
            this.progress = progress;
        }
    }
}
