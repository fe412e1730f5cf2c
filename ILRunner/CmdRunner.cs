/*
 * Runs a .NET assembly's entry point under the IL interpreter from the command line. Parse splits
 * the arguments into leading /out= switches, an assembly path and the program's own arguments, and
 * it wraps output in a CapturingTextWriter. Main prints a banner and times MainInternal.
 * MainInternal loads the assembly into a VirtualHost and runs its entry point on a VirtualMachine
 * whose console output goes to that writer. It closes the writer when the entry point returns,
 * then hands back the result slot for Main to print.
 */
namespace ILRunner
{
#pragma warning disable 0162
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.IO;

    using System.Reflection.Adds;

    using Microsoft.VisualStudio.Debugger.Metadata;

    using Ilrun;
    using LmrHost;
    using CmdTests;

    using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
    using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;






    //---------------------------------------------

    internal class Options
    {
        /// <summary>
        /// The process console is only a default; Parse always replaces it with a
        /// CapturingTextWriter.
        /// </summary>
        public Options()
        {
            this.OutputConsole = System.Console.Out;
        }

        public TextWriter OutputConsole { get; set; }
        /// <summary>
        /// These are the arguments after the assembly path, which the entry point receives as its
        /// string array.
        /// </summary>
        public string[] Arguments { get; set; }
        /// <summary>
        /// This is null when every argument is an /out= switch.
        /// </summary>
        public string AssemblyPath { get; set; }
    }



    // capture output
    internal class CapturingTextWriter : TextWriter
    {
        /// <summary>
        /// Collects every character written, in addition to the copies sent to OtherWriter and the
        /// console.
        /// </summary>
        private StringBuilder m_sb = new StringBuilder();
        public TextWriter OtherWriter { get; set; }

        public override Encoding Encoding
        {
            get
            {
                return System.Text.Encoding.Default;
            }
        }

        /// <summary>
        /// Only Write(char) is overridden, so the base TextWriter sends string and array writes
        /// through here one character at a time. Each character is buffered, copied to OtherWriter
        /// when it is set, and echoed in yellow, with the previous colour restored after each one.
        /// </summary>
        override public void Write(char value)
        {
            m_sb.Append(value);
            if (this.OtherWriter != null)
            {
                this.OtherWriter.Write(value);
            }

            // Write to console in a color
            {
                ConsoleColor saveColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Yellow;

                Console.Write(value);
                Console.ForegroundColor = saveColor;
            }
        }
        /// <summary>
        /// Flushes only the file copy, because the console echo is written directly.
        /// </summary>
        override public void Flush()
        {
            if (this.OtherWriter != null)
            {
                this.OtherWriter.Flush();
            }
        }

        /// <summary>
        /// Disposing also disposes OtherWriter, so closing this writer flushes and closes the /out=
        /// file.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.OtherWriter != null)
            {
                this.OtherWriter.Dispose();
            }
            base.Dispose(disposing);
        }

    }




    public class Program
    {
        private static void PrintBanner()
        {
            Console.WriteLine("Command-line runner for IL interpreter");

            // Reports the runner's own assembly version and the interpreter assembly's version.
            Version vCmd = typeof(Program).Assembly.GetName().Version;
            Version vInterpret = typeof(VirtualMachine).Assembly.GetName().Version;

            Console.WriteLine("Version={0}, interpreter version={1}", vCmd, vInterpret);
            Console.WriteLine("Host clr:{0}", typeof(object).Assembly.Location);
        }

        static public void Main(string[] args)
        {
            PrintBanner();            

            Options options = Parse(args);
            // A null result means help was shown or the arguments were rejected, so nothing runs.
            if (options == null)
            {
                return;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                Slot slotRet = MainInternal(options);

                if (slotRet == null)
                {
                    System.Console.WriteLine("Main method has no return value.");
                    return;
                }

                Console.WriteLine("Main method returned:{0}", slotRet);
            }
            finally
            {
                sw.Stop();
                long ms = sw.ElapsedMilliseconds;
                // The division is on integers, so 1999 ms prints "Time:1s".
                System.Console.WriteLine("Time:{0}s", ms / 1000);
            }
        }

        static internal Slot MainInternal(Options options)
        {
            TextWriter console = options.OutputConsole;

            string sCorasmLocation = typeof(object).Assembly.Location;

            using (VirtualHost host = new VirtualHost(ClrVersion.V40, Processor.X86))
            {
                // Load assemblies
                Assembly a = host.LoadAssemblyFromFile(options.AssemblyPath);

                using (VirtualMachine vm = new VirtualMachine(host))
                {
                    MethodInfo entryPoint = a.EntryPoint;

                    DefaultHostUtility.SetConsoleOutput(vm, console);


                    CallArgs args = new CallArgs();

                    // An entry point taking one parameter gets a string array built inside the VM
                    // from Options.Arguments. Any other entry point gets an empty CallArgs.
                    if (entryPoint.GetParameters().Length == 1)
                    {
                        int length = options.Arguments.Length;
                        Type t = host.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING);
                        Slot arrayObj = Utility.GetSlotForArray(vm.SlotFactory, t, length);
                        for (int i = 0; i < length; i++)
                        {
                            Slot str = Utility.GetSlotForString(vm.SlotFactory, options.Arguments[i]);

                            arrayObj.StoreElement(i, str);
                        }

                        args = new CallArgs(null, arrayObj);
                    }

                    // A null slot means the entry point returned nothing, which Main reports as
                    // having no return value.
                    Slot slotRet = vm.ExecuteMethod(entryPoint, args);
                    // Closing the writer here disposes the /out= file stream. Main's later
                    // messages go straight to the real console.
                    console.Close();

                    return slotRet;
                }
            }
        }
        private static void PrintHelp()
        {
            System.Console.WriteLine(
@"CmdRunner: Executes an .NET assembly via the Interpreter
 /? - shows this message
/out=filename  - copies Console.WriteLine output to the given filename.

Usage: 
   CmdRunner x.exe  arg1 arg2
will run X.exe under the interpreter, passing arg1 and arg2 as arguments to main

   CmdRunner /out=a.txt x.exe arg1 arg2
will run X.exe as above, but also send Console output to file a.txt
");
        }
        /// <summary>
        /// Returns null after printing help or an error; otherwise it returns Options whose
        /// OutputConsole is always a CapturingTextWriter.
        /// </summary>
        static private Options Parse(string[] args)
        {
            string sAssemblyPath = null;

            string sOutputFile = null;
            int count = 0;

            if (args.Length == 0)
            {
                PrintHelp();
                return null;
            }

            foreach (string s in args)
            {
                count++;
                // "/?" is recognised only before the assembly path. After the path it is passed to
                // the program.
                if (s == "/?")
                {
                    PrintHelp();
                    return null;
                }

                if (s.StartsWith("/out="))
                {
                    // A second /out= switch is rejected rather than overriding the first.
                    if (sOutputFile != null)
                    {
                        System.Console.WriteLine("output already specified");
                        return null;
                    }
                    else
                    {
                        sOutputFile = s.Substring("/out=".Length);
                        continue;
                    }
                }
                // The first argument that is not a switch becomes the assembly path and ends the
                // scan.
                sAssemblyPath = s;
                break;
            }

            // count includes the assembly path, so leftover covers only the arguments after it.
            // For example, ["/out=a.txt","x.exe","p","q"] gives count 2 and appArgs ["p","q"].
            int leftover = args.Length - count;
            string[] appArgs = new string[leftover];
            for (int i = 0; i < leftover; i++)
            {
                appArgs[i] = args[i + count];
            }



            Options opts = new Options
            {
                AssemblyPath = sAssemblyPath
            };

            var writer = new CapturingTextWriter();

            opts.OutputConsole = writer;
            if (sOutputFile != null)
            {
                // FileMode.Create overwrites an existing file of the same name.
                writer.OtherWriter = new StreamWriter(new FileStream(sOutputFile, FileMode.Create));
            }

            opts.Arguments = appArgs;

            return opts;

        }
    }
}
