using System;
using SyneRel;

// Converts a layout silently to the target given as the second argument, or, given the layout
// alone, opens the dialog that asks for the target.
class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        CPrt2XLS conv = new CPrt2XLS();
        conv.Progresso += (line, count) => Console.WriteLine("Progresso: line {0} of {1}", line, count);
        conv.Erro += (code, message) => Console.WriteLine("Erro {0}: {1}", code, message);
        if (args.Length > 1)
        {
            Console.WriteLine("Converte: {0}", conv.Converte(args[0], args[1]));
        }
        else
        {
            Console.WriteLine("ConverteClean: \"{0}\"", conv.ConverteClean(args[0], "", "", "", "", "", "", ""));
        }
        Console.WriteLine("LastErrorNum: {0}, LastErrorMessage: {1}", conv.LastErrorNum, conv.LastErrorMessage);
    }
}
