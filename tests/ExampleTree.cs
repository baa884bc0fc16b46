/*
 * Tests derive from ExampleTree, so xUnit builds each test a new temp copy of the example, and
 * that test's Dispose restores the working directory and PATH before deleting the copy. Create
 * ties every task to a TestBuildEngine, whose Messages and Errors lists let a test check what the
 * task logged. The working directory and PATH belong to the whole process, so each test's setup
 * stays in force until its own Dispose.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The tasks read the current directory, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelnoZo.BuildTasks.Tests
{
    /// <summary>
    /// The least of MSBuild's engine that a task needs: keeps what it logs.
    /// </summary>
    public class TestBuildEngine : IBuildEngine
    {
        /// <summary>
        /// Holds each logged message's text in arrival order; tests pick out the lines that start
        /// with a tab and "=&gt; " to see which commands a task ran.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public bool ContinueOnError { get { return false; } }
        public int LineNumberOfTaskNode { get { return 0; } }
        public int ColumnNumberOfTaskNode { get { return 0; } }
        public string ProjectFileOfTaskNode { get { return "Client.proj"; } }
        /// <summary>
        /// Nested project builds always report failure, and warnings and custom events are dropped,
        /// so only messages and errors can be checked.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
        public void LogMessageEvent(BuildMessageEventArgs e) { Messages.Add(e.Message); }
        public void LogWarningEvent(BuildWarningEventArgs e) { }
    }

    /// <summary>
    /// Runs each test in a fresh temp copy of example/, less what a run of it writes, with
    /// client/src as the working directory, as MSBuild sets it for the example's project, and
    /// stubs/ first on PATH.
    /// </summary>
    public abstract class ExampleTree : IDisposable
    {
        private static readonly string RepoRoot = FindRepoRoot(AppContext.BaseDirectory);
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the directory and
        /// PATH as they were before the constructor changes them.
        /// </summary>
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");
        protected readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly TestBuildEngine Engine = new TestBuildEngine();

        protected ExampleTree()
        {
            CopyTree(Path.Combine(RepoRoot, "example"), Root);
            // Each .gitignore line that starts with example/ names something a run writes. For
            // example, a line example/out/ becomes Root/out once the prefix and the trailing slash
            // are cut, and it is removed so the copy starts unbuilt.
            foreach (var written in File.ReadAllLines(Path.Combine(RepoRoot, ".gitignore")).Where(l => l.StartsWith("example/")))
            {
                var path = Path.Combine(Root, written.Substring("example/".Length).TrimEnd('/'));
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                File.Delete(path);
            }
            Directory.SetCurrentDirectory(Path.Combine(Root, "client", "src"));
            PutFirstOnPath(Path.Combine(RepoRoot, "stubs"));
        }

        protected T Create<T>() where T : BrandedTask, new()
        {
            // IsInRoot true matches the client/src working directory set in the constructor; a
            // test that works from a deeper folder sets it to false.
            return new T { BuildEngine = Engine, IsInRoot = true };
        }

        protected static ITaskItem[] Items(params string[] specs)
        {
            return specs.Select(s => (ITaskItem)new TaskItem(s)).ToArray();
        }

        protected static void PutFirstOnPath(string folder)
        {
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Every file below folder, by its path relative to it, in order.
        /// </summary>
        protected static string[] Listing(string folder)
        {
            // Ordinal order puts digits before uppercase and uppercase before lowercase, so
            // 64bit/x sorts before Name.exe, and Name.exe before codecs/x.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            // The working directory lies inside Root, so it is restored before Root is deleted.
            Directory.SetCurrentDirectory(_oldDirectory);
            Environment.SetEnvironmentVariable("PATH", _oldPath);
            Directory.Delete(Root, true);
        }

        private static string FindRepoRoot(string folder)
        {
            // Climbs from the test binaries' folder until it reaches one that holds example/. The
            // trailing separator is trimmed first because GetDirectoryName of /a/b/ gives /a/b,
            // which would not move up a level.
            return Directory.Exists(Path.Combine(folder, "example")) ? folder : FindRepoRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }

        private static void CopyTree(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            foreach (var folder in Directory.GetDirectories(source))
                CopyTree(folder, Path.Combine(destination, Path.GetFileName(folder)));
        }
    }
}
