using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Xunit;

namespace SuperTicker.Tests.ReaderUtils
{
    /// <summary>
    /// ReaderUtils reads the entry assembly, which test hosts don't have. This compiles a small
    /// program with its own product name and Guid, runs it in a new AppDomain (which makes it that
    /// domain's entry assembly) and runs test bodies there; they return plain values to assert on.
    /// </summary>
    public class ProgramDomain : IDisposable
    {
        public readonly string Product = "SuperTicker Gears " + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Guid = System.Guid.NewGuid().ToString();
        readonly AppDomain domain;
        readonly string exe;

        public ProgramDomain()
        {
            exe = Path.Combine(Path.GetTempPath(), "st-program-" + Guid + ".exe");
            var source = "using System.Reflection;\n" +
                "[assembly: AssemblyProduct(\"" + Product + "\")]\n[assembly: AssemblyCompany(\"SuperTicker\")]\n" +
                "[assembly: AssemblyDescription(\"Ticker\")]\n[assembly: AssemblyVersion(\"2.1.0.7\")]\n" +
                "[assembly: System.Runtime.InteropServices.Guid(\"" + Guid + "\")]\nclass Program { static void Main() { } }";
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source);
            Assert.Empty(result.Errors);
            domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            domain.ExecuteAssembly(exe);
        }

        public object Run(Func<object> body)
        {
            var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            return runner.Run(body);
        }

        public void Dispose()
        {
            AppDomain.Unload(domain);
            File.Delete(exe);
        }

        public class Runner : MarshalByRefObject
        {
            public object Run(Func<object> body) => body();
        }
    }
}
