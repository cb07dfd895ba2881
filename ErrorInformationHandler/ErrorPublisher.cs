using System;

namespace ErrorInformationHandler
{
    /**
     * Error codes that can be reported through the ErrorPublisher.
     */
    public enum ErrorCodes
    {
        /// <summary>
        /// Non is 0, the enum default; OldTvSw is pinned at 10 and each later member counts up from
        /// it, so TvComm is 11 and AppHostIPs 12. Inserting or reordering members shifts every
        /// numeric value after that point.
        /// </summary>
        Non, OldTvSw = 10,TvComm, AppHostIPs, TvIpConfig, OsdOutOfRng, ExecuteCmd, GetState, SrcOutOfRng, NoChLstCfg, CouldNotZap, WolDisabled, ParentLock,ReadData, LnkOutOfRng
    }

    /**
     * This class is used to pass data through the event-subscription-system. 
     */
    public class InfoEventArg : EventArgs
    {
        /**
         * Representing the error caused when raising the event;
         */
        public ErrorCodes ErrorCode { get; set; }

        /**
         * The number of the tv if the error is related to this, or null (0).
         */
        public uint TvNumber { get; set; }
    }

    /**
     * This class is an eventpublisher for multiple error-codes.
     * 
     * NOTICE: Remember to -= the event when the consumer no longer need it (i.e. when deconstructing the consumer), 
     * otherwise the consumer stays referenced by the static event and is never released.
     */
    public static class ErrorPublisher
    {
        /**
         * Notifies every subscriber when an error is raised. It starts out with an empty handler, so raising is safe without subscribers.
         */
        public static event EventHandler WriteErrorOnCoEventHandler = delegate { };
        /**
         * Invoke the WriteErrorOnCoEventHandler
         */
        public static void Raise(object sender, ErrorCodes errorCode, uint tvNumber)
        {
            // The event is typed as plain EventHandler, so subscribers must cast the EventArgs to
            // InfoEventArg to read the code and TV number.
            var args = new InfoEventArg()
            {
                ErrorCode = errorCode,
                TvNumber = tvNumber
            };
            // No null check is needed because the empty initial handler keeps the event from ever
            // being null.
            WriteErrorOnCoEventHandler(sender, args);
        }
    }
}
