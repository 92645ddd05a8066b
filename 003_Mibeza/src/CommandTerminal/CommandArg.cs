// Stand-in for CommandTerminal's CommandArg: one word of a command line, read as text, number or bool.
using System.Globalization;

namespace CommandTerminal
{
    /// <summary>
    /// A word that does not parse as the type asked for issues an error on Terminal.Shell and
    /// reads 0 or false.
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
                    Fail("int");
                }
                return value;
            }
        }

        public float Float
        {
            get
            {
                if (!float.TryParse(String, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    Fail("float");
                }
                return value;
            }
        }

        public bool Bool
        {
            get
            {
                if (!bool.TryParse(String, out bool value))
                {
                    Fail("bool");
                }
                return value;
            }
        }

        private void Fail(string type)
        {
            Terminal.Shell.IssueErrorMessage("Incorrect type for " + String + ", expected <" + type + ">");
        }

        public override string ToString()
        {
            return String;
        }
    }
}
