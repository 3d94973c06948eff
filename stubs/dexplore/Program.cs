// Stand-in for the help viewer (dexplore.exe), a host program that is not rebuilt here.
// It prints the arguments it was started with, one per line, so that what ShowHelp's HELP
// argument starts can be seen.
using System;

internal static class Program
{
    private static void Main(string[] args)
    {
        foreach (string arg in args)
            Console.WriteLine(arg);
    }
}
