using System;
using StmParser;

// Runs the script named on the command line: path.stm, or path.stm#label to start at a label.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Example path.stm[#label]");
    return 1;
}
var script = new Script(args[0], new ExecParams());
script.Output = Console.WriteLine;
script.susp_called = () => Console.ReadLine();
script.Execute();
return 0;
