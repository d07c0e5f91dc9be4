/*
 * Carries one command message as settable string properties, with no validation or type
 * conversion.
 */
namespace SocketServer {
    using System;

    public class YcModel {
        public string Command {
            get;
            set;
        }

        public string Parameter {
            get;
            set;
        }

        public string Address {
            get;
            set;
        }

        public string IP {
            get;
            set;
        }

        public string Status {
            get;
            set;
        }

        public string Type {
            get;
            set;
        }

        /// <summary>
        /// Timeout is text like every other field, and nothing here checks that it holds a number.
        /// </summary>
        public string Timeout {
            get;
            set;
        }
    }
}
