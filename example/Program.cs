// The example: plays the Unity player's part for Mibeza and hands a person's input to the program, one line of standard input at a time.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Mibeza.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            UnityEngine.Debug.writer = args.Contains("--log") ? Console.Out : TextWriter.Null;
            if (args.Contains("--fresh"))
            {
                Directory.Delete(Application.persistentDataPath, true);
            }
            Host.Start();
            string line;
            while (!Host.Quit && (line = Console.ReadLine()) != null)
            {
                line = Regex.Replace(line, @"(^|\s)#.*$", "").Trim();
                if (line.Length > 0)
                {
                    if (Console.IsInputRedirected)
                    {
                        Console.WriteLine("> " + line);
                    }
                    Host.Run(line);
                }
            }
            if (!Host.Quit)
            {
                Host.Post(() => Application.Quit());
            }
            Environment.Exit(0);
        }
    }
}
