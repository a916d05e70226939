/*
 * Runs the example under mono in a temp folder and checks the proxy DLL it builds from the
 * template. The constructor copies the built example files in, Run captures exit code, stdout and
 * stderr, and Dispose deletes the folder. Tests cover first creation, recompiling by write time,
 * and a template that fails to compile.
 */
using System.Diagnostics;
using Xunit;

namespace Tests
{
    //Each test starts the example under Mono in a fresh folder, since the proxy DLL is made beside the library and loaded once a process
    public class ProxyTests : IDisposable
    {
        static readonly string BaseDirectory = AppContext.BaseDirectory;
        /// <summary>
        /// Climbs four levels to the repository root, then into
        /// example/bin/&lt;configuration&gt;/net48; for a base directory ending bin/Debug/net8.0
        /// the parent name gives Debug.
        /// </summary>
        static readonly string ExampleOutput = Path.GetFullPath(Path.Combine(BaseDirectory, "../../../../example/bin", new DirectoryInfo(BaseDirectory).Parent.Name, "net48"));

        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly string proxyDll;
        readonly string template;

        public ProxyTests()
        {
            foreach (string file in new[] { "Example.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(ExampleOutput, file), Path.Combine(folder, file));
            // The same hexadecimal id appears in each expected output line.
            proxyDll = Path.Combine(folder, "8b71dc322b5d452abe42f1bd7ae74d31_Proxy.dll");
            template = Path.Combine(folder, "ProxyDllTemplate.tpl");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        (int ExitCode, string Output, string Error) Run()
        {
            using Process process = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "Example.exe")) { RedirectStandardOutput = true, RedirectStandardError = true });
            // Reading stderr asynchronously while stdout is read synchronously keeps either pipe
            // from filling and stalling the child.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }

        [Fact]
        public void FreshFolderMakesProxyDllAndForwardsEachCall()
        {
            var run = Run();

            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(proxyDll));
            foreach (string call in new[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
                Assert.Contains(call + ": RStO12_Tafel_2_Zeile_1_2_V2020 8b71dc322b5d452abe42f1bd7ae74d31 13.0.613.0", run.Output);
        }

        [Fact]
        public void TemplateIsCompiledAgainOnlyWhenNewerThanProxyDll()
        {
            string first = Run().Output;
            File.WriteAllText(template, File.ReadAllText(template).Replace("Write(\"Draw\")", "Write(\"Drawn\")"));

            // With the template a minute older than the DLL, the edit must not be compiled, so
            // output matches the first run.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxyDll).AddMinutes(-1));
            Assert.Equal(first, Run().Output);

            // A minute newer forces recompilation, so the edited "Drawn" text appears.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxyDll).AddMinutes(1));
            Assert.Contains("Drawn: RStO12_Tafel_2_Zeile_1_2_V2020", Run().Output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileEndsTheRun()
        {
            File.WriteAllText(template, "not C#");

            var run = Run();

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Failed to compile assembly from source!", run.Error);
        }
    }
}
