/*
 * Builds a configuration in a temporary working folder, gives it three brackets and a second
 * product, saves it, then finds the dated copy and loads it back to print what was stored. Statics
 * must point at both folders before any Configuration is made, since construction and save use
 * them.
 */
using System;
using System.IO;
using SOLNONEX.COT.Shared;

// Keeps a configuration as a changeover program does: start, edit, save, load back.
// Usage: mono Example.exe <folder>
class Program
{
    static void Main(string[] args)
    {
        string root = Path.GetFullPath(args.Length > 0 ? args[0] : "example-data");
        Statics.TempLocation = Path.Combine(root, "TEMP");
        Statics.MIDLocation = root;

        Configuration config = new Configuration(null);
        config.name = "Line A";
        // Brackets must exist before their positions are set; index 0 of brackets is Product 1 and
        // index 1 the new Widget.
        config.machines[0].updateBracketCount(3);
        config.addNewProduct("Widget");
        for (int b = 0; b < 3; b++)
        {
            config.machines[0].brackets[0][b].SetTargetPosition(300 + b);
            config.machines[0].brackets[1][b].SetTargetPosition(400 + b);
        }
        config.machines[0].SetTolerance(0, 12);
        if (!config.save()) { Console.WriteLine("save failed"); return; }

        // Matches any saved folder whose name ends in the delimiter and this configuration's name;
        // the last match is the one loaded.
        string[] saved = Directory.GetDirectories(root, "*" + Statics.NameDelimitator + config.name);
        Configuration loaded = new Configuration(saved[saved.Length - 1]);
        Console.WriteLine("Configuration: " + loaded.name);
        foreach (Machine m in loaded.machines)
        {
            Console.WriteLine(m.name + ": " + m.bracketCount + " brackets");
        }
        for (int p = 0; p < loaded.products.Count; p++)
        {
            Console.Write(loaded.products[p].name + " on " + loaded.machines[0].name + ":");
            foreach (Bracket b in loaded.machines[0].brackets[p]) { Console.Write(" " + b.GetTargetPosition()); }
            Console.WriteLine();
        }
        Console.WriteLine("Tolerance of bracket 1: " + loaded.machines[0].GetTolerance(0));
    }
}
