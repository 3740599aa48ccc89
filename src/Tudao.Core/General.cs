using System;
using System.Collections.Generic;

namespace Tudao.Core.General.Text
{
    /// <summary>
    /// Builds a text line by line; Detail joins the lines with line breaks.
    /// </summary>
    public class Strings
    {
        private readonly List<string> _lines = new List<string>();

        public void Add(string line)
        {
            _lines.Add(line);
        }

        public void Clear()
        {
            _lines.Clear();
        }

        public string Detail
        {
            get { return string.Join("\r\n", _lines); }
        }

        public override string ToString()
        {
            return Detail;
        }
    }
}

namespace Tudao.Core.General
{
    /// <summary>
    /// Writes log lines to the console, each with its time.
    /// </summary>
    public static class Logger
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff}]{text}");
        }

        public static void Add(string text)
        {
            WriteLine(text);
        }
    }
}
