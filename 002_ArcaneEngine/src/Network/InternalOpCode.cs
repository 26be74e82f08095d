/*
 * Holds byte operation codes for the engine's internal messages, grouped first by server role
 * (Auth, World, Zone) and then into enums named H1, H2 and so on. Each enum numbers its members
 * from 0, so one number means different messages in different enums. A code is meaningful only
 * together with the enum it came from.
 */
namespace Arcane.Engine.Network
{
    public static class InternalOpCode
    {
        /// <summary>
        /// Auth's H1 puts AuthenticationResponse at 0, so Ping and Pong take 1 and 2.
        /// </summary>
        public static class Auth
        {
            public enum H1 : byte
            {
                AuthenticationResponse      = 0,
                Ping                        = 1,
                Pong                        = 2
            }

            public enum H2 : byte
            {
                GenerateClientTransfer      = 0
            }
        }

        /// <summary>
        /// World has H1 and H2, then jumps to H51 through H53; the same name differs by enum, for
        /// example Ping is 3 in H1 but 2 in H51, and UpdateWorldStatus is 2 in H1 but 1 in H51.
        /// </summary>
        public static class World
        {
            public enum H1 : byte
            {
                Authenticate                = 0,
                ServerReady                 = 1,

                UpdateWorldStatus           = 2,
                Ping                        = 3,
                Pong                        = 4
            }

            public enum H2 : byte
            {
                ClientTransferResponse      = 0
            }

            public enum H51 : byte
            {
                AuthenticationResponse      = 0,
                UpdateWorldStatus           = 1,
                Ping                        = 2,
                Pong                        = 3,
            }

            public enum H52 : byte
            {
                GenerateClientTransfer      = 0
            }

            public enum H53 : byte
            {
                MapListResponse             = 0,
                MapListEnd                  = 1,
                StartMap                    = 2,
                StopMap                     = 3
            }
        }

        /// <summary>
        /// Zone's H1 has no UpdateWorldStatus, so its Ping and Pong are 2 and 3, one lower than in
        /// World's H1.
        /// </summary>
        public static class Zone
        {
            public enum H1 : byte
            {
                Authenticate                = 0,
                ServerReady                 = 1,

                Ping                        = 2,
                Pong                        = 3
            }

            public enum H2 : byte
            {
                ClientTransferResponse      = 0
            }

            public enum H3 : byte
            {
                RequestMapList              = 0
            }
        }
    }
}
