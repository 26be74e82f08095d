/*
 * Event payloads that carry the session and, for close events, the reason; the generic versions
 * store the session again as pSessionType so handlers get the concrete type without casting.
 */
using System;
using Arcane.Engine.Network.Packets;

namespace Arcane.Engine.Network.Sessions
{
    public class SessionEventArgs : EventArgs
    {
        public iSession Session { get; private set; }

        public SessionEventArgs(iSession Session)
        {
            this.Session = Session;
        }

        ~SessionEventArgs()
        {
            Session = null;
        }
    }

    public class SessionCloseEventArgs : SessionEventArgs
    {
        public SessionCloseReason Reason { get; private set; }

        public SessionCloseEventArgs(iSession Session, SessionCloseReason Reason)
            : base(Session)
        {
            this.Reason = Reason;
        }
    }

    public class SessionCloseEventArgs<pSessionType> : SessionCloseEventArgs
        where pSessionType : iSession
    {
        /// <summary>
        /// This property hides the base iSession-typed Session; the constructor sets both to the
        /// same object, and which one a caller sees depends on the static type it uses.
        /// </summary>
        public pSessionType Session { get; private set; }

        public SessionCloseEventArgs(pSessionType Session, SessionCloseReason Reason)
            : base(Session, Reason)
        {
            this.Session = Session;
        }

        ~SessionCloseEventArgs()
        {
            Session = default(pSessionType);
        }
    }

    public class SessionEventArgs<pSessionType> : SessionEventArgs
        where pSessionType : iSession
    {
        /// <summary>
        /// Hides the base Session in the same way as SessionCloseEventArgs&lt;pSessionType&gt;.
        /// </summary>
        public pSessionType Session { get; private set; }

        public SessionEventArgs(pSessionType Session)
            : base(Session)
        {
            this.Session = Session;
        }

        ~SessionEventArgs()
        {
            Session = default(pSessionType);
        }
    }
}
