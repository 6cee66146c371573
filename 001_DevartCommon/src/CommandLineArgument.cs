/*
 * One parsed command-line token: its text and whether it was written with a command prefix.
 */
namespace Devart.Common {
    public struct CommandLineArgument {
        private string argumentName;
        private bool isCommand;

        /// <summary>
        /// CommandLineParser passes the name with any prefix already removed.
        /// </summary>
        public CommandLineArgument(string argumentName, bool isCommand) {
            this.argumentName = argumentName;
            this.isCommand = isCommand;
        }

        public string ArgumentName {
            get { return this.argumentName; }
        }

        public bool IsCommand {
            get { return this.isCommand; }
        }
    }
}
