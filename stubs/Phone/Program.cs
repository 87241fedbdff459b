// Stand-in for the phone: starts PhotoBooth under PhoneHost and reads touches, one a line.
// Options: --pictures DIR (the media library's folder, ./Pictures by default) and token=NAME
// (started from the Pictures hub with that picture).
using System;
using WindowsPhone;

namespace Phone
{
    static class Program
    {
        static void Main(string[] args)
        {
            var pictures = "Pictures";
            string token = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--pictures" && i + 1 < args.Length)
                    pictures = args[++i];
                else if (args[i].StartsWith("token=", StringComparison.Ordinal))
                    token = args[i].Substring(6);
            }

            var host = new PhoneHost(Console.Out, pictures);
            host.Launch(token);
            for (var line = Console.ReadLine(); line != null && (host.Running || host.Tombstoned); line = Console.ReadLine())
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    host.Execute(line);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is FormatException || ex is IndexOutOfRangeException || ex is System.IO.IOException)
                {
                    Console.WriteLine("? " + ex.Message);
                }
            }
        }
    }
}
