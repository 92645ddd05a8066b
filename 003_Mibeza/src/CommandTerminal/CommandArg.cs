// Stand-in for CommandTerminal's CommandArg: one word of a command line, read as text or number.
using System.Globalization;

namespace CommandTerminal
{
    /// <summary>
    /// A word that does not parse as an int issues an error on Terminal.Shell and reads 0.
    /// </summary>
    public struct CommandArg
    {
        public string String { get; set; }

        public int Int
        {
            get
            {
                if (!int.TryParse(String, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    Terminal.Shell.IssueErrorMessage("Incorrect type for " + String + ", expected <int>");
                }
                return value;
            }
        }

        public override string ToString()
        {
            return String;
        }
    }
}
