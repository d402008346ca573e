/*
 * Tests a spread of library utilities against real resources. These include a file-backed byte
 * cache in a temp folder, HTTP helpers against a loopback HttpListener, and plugin loading from an
 * assembly compiled at run time. Process and file lookups use a renamed copy of /bin/sleep.
 * Smaller tests cover typed XML attribute reads with defaults, numeric and string extension
 * methods, and small wrapper types. Each test that touches disk creates its own uniquely named
 * temp folder and deletes it in finally, so the tests share no files.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using NormeVex;
using NormeVex.Data;
using NormeVex.Extensions;
using NormeVex.Xml;
using Xunit;
using NvReflection = NormeVex.Reflection.Reflection;

namespace SuperTicker.Tests.NormeVex
{
    public class UtilityTests
    {
        /// <summary>
        /// The GUID suffix keeps repeated or parallel runs from colliding.
        /// </summary>
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "nv-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void FileCacheHitsFreshEntriesAndDropsStaleOnes()
        {
            var root = NewFolder();
            try
            {
                var cache = new FileCache();
                // Points the cache at root/cache; entries are stored there as key.bin files, as
                // the paths used later show.
                cache.Rebuild(root, "cache", null);
                Assert.True(cache.Add("k", new byte[] { 1, 2 }));
                Assert.True(cache.Add("k", new byte[] { 3 })); // replaces
                byte[] value;
                // The time argument is the oldest acceptable write time. MinValue accepts any
                // entry, while an hour ahead on the next call makes the entry stale.
                Assert.True(cache.TryGetItem("k", DateTime.MinValue, out value));
                Assert.Equal(new byte[] { 3 }, value);
                Assert.False(cache.TryGetItem("k", DateTime.Now.AddHours(1), out value)); // stale: removed
                Assert.False(cache.TryGetItem("k", DateTime.MinValue, out value));
                cache.Add("empty", new byte[0]);
                // A zero-length entry counts as a miss.
                Assert.False(cache.TryGetItem("empty", DateTime.MinValue, out value));
                Assert.False(cache.TryGetItem("nothing", DateTime.MinValue, out value));

                var folder = Path.Combine(root, "cache");
                cache.Add("old", new byte[] { 1 });
                cache.Add("new", new byte[] { 2 });
                // Age is simulated by backdating the file on disk; the cache judges freshness by
                // the file's write time.
                File.SetLastWriteTime(Path.Combine(folder, "old.bin"), DateTime.Now.AddDays(-2));
                var rebuilt = new FileCache();
                // Rebuilding with a cutoff one day back deletes files written before it, so
                // old.bin (two days old) goes and new.bin stays.
                rebuilt.Rebuild(root, "cache", DateTime.Now.AddDays(-1)); // cutoff time
                Assert.False(File.Exists(Path.Combine(folder, "old.bin")));
                Assert.True(rebuilt.TryGetItem("new", DateTime.MinValue, out value));
                File.SetLastWriteTime(Path.Combine(folder, "new.bin"), DateTime.Now.AddDays(-2));
                Assert.False(rebuilt.TryGetItem("new", DateTime.MinValue, out value)); // older than the cache's cutoff
                Assert.True(rebuilt.Remove("new"));
                rebuilt.Add("w1", new byte[] { 1 });
                rebuilt.Add("w2", new byte[] { 2 });
                Assert.False(rebuilt.TryGetItem("w?", DateTime.MinValue, out value)); // a wildcard key matching several removes them all
                Assert.Empty(Directory.GetFiles(folder, "w*"));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void HttpRequestReadsALoopbackListenerAndGivesNullOrEmptyOnFailure()
        {
            // Reuses the free-port helper, because an HttpListener prefix needs an explicit port.
            var port = TcpTests.FreePort();
            var prefix = string.Format("http://127.0.0.1:{0}/", port);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                // Only /secure requires Basic authentication. Every other path is anonymous, so
                // ctx.User stays null there.
                listener.AuthenticationSchemeSelectorDelegate = r => r.Url.AbsolutePath == "/secure" ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
                listener.Start();
                string contentType = null;
                // Serves one request at a time, echoing the path and, when authenticated, the user
                // name; /missing gets a 404.
                var serving = new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            var ctx = listener.GetContext();
                            contentType = ctx.Request.ContentType;
                            ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                            var body = Encoding.UTF8.GetBytes("hello " + ctx.Request.Url.AbsolutePath + (ctx.User == null ? "" : " " + ctx.User.Identity.Name));
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { } // listener stopped
                }) { IsBackground = true };
                serving.Start();

                Assert.Equal("hello /a", HttpRequest.SendRequest(new Uri(prefix + "a")));
                Assert.Equal("GET", contentType); // the default goes to Content-Type
                // A 404 gives null rather than an exception.
                Assert.Null(HttpRequest.SendRequest(prefix + "missing"));
                Assert.Equal("hello /b", HttpRequest.ReadResponse(HttpRequest.Get(prefix + "b")));
                Assert.Null(HttpRequest.Get(prefix + "missing"));
                // ReadResponse(null) gives an empty string, so a null from Get can be passed
                // straight in.
                Assert.Equal(string.Empty, HttpRequest.ReadResponse(null));
                Assert.Null(HttpRequest.SendRequest(prefix + "secure")); // 401 without credentials
                // With credentials, the listener's Basic identity name is the user name, so it
                // appears in the body.
                Assert.Equal("hello /secure user", HttpRequest.SendRequest(prefix + "secure", "GET", "user", "pw"));
                Assert.Equal("hello /secure user", HttpRequest.ReadResponse(HttpRequest.Get(prefix + "secure", "user")));
                listener.Stop();
            }
        }

        [Fact]
        public void LoadPluginsCreatesConcreteTypesFromMatchingFilesAndFindFunctionsMatchesParameters()
        {
            var folder = NewFolder();
            try
            {
                // Good is the only concrete IServiceProvider with a parameterless constructor.
                // Abstract and NoDefault cover the exclusions, and Other.Handle takes a long where
                // Good.Handle takes an int.
                var source = @"public class Good : System.IServiceProvider { public object GetService(System.Type t) { return null; } public static void Handle(string s, int n) { } }
                    public abstract class Abstract : System.IServiceProvider { public abstract object GetService(System.Type t); }
                    public class NoDefault : Good { public NoDefault(int x) { } }
                    public class Other { public void Handle(string s, long n) { } }";
                // Writing the output into the test folder gives LoadPlugins a real assembly to
                // find.
                var options = new CompilerParameters { OutputAssembly = Path.Combine(folder, "test-plugin.dll") };
                var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, source);
                Assert.False(compiled.Errors.HasErrors);
                // The copy's name does not match LoadPlugins' default pattern, so Good is found
                // only once.
                File.Copy(options.OutputAssembly, Path.Combine(folder, "ignored.dll"));

                var plugins = NvReflection.LoadPlugins<IServiceProvider>(folder);
                Assert.Equal(new[] { "Good" }, plugins.Select(p => p.GetType().Name));
                // An explicit pattern replaces the default; no file matches it here.
                Assert.Empty(NvReflection.LoadPlugins<IServiceProvider>(folder, "*.none"));

                File.WriteAllText(Path.Combine(folder, "bad-plugin.dll"), "not an assembly"); // one bad file stops the load
                // The bad file matches the default pattern, so loading it throws instead of
                // skipping it.
                Assert.ThrowsAny<BadImageFormatException>(() => NvReflection.LoadPlugins<IServiceProvider>(folder));

                // Matches methods whose parameters are exactly string then int;
                // Other.Handle(string, long) is not among them.
                var found = NvReflection.FindFunctions(plugins[0].GetType().Assembly, new[] { typeof(string), typeof(int) });
                // Distinct reduces the result to the set of matching methods before comparing.
                Assert.Equal(new[] { "Good.Handle" }, found.Select(m => m.DeclaringType.Name + "." + m.Name).Distinct());
            }
            finally { try { Directory.Delete(folder, true); } catch (IOException) { } }
        }

        [Fact]
        public void ToolsFindInnerMessagesProcessesAndTheLatestFile()
        {
            var ex = new Exception("outer", new Exception("middle", new Exception("inner")));
            // By default the innermost message is returned; passing false returns the next one in
            // from the outer exception.
            Assert.Equal("inner", Tools.GetInnerExceptionMessage(ex));
            Assert.Equal("middle", Tools.GetInnerExceptionMessage(ex, false));
            // With no inner exception, the outer message itself is returned.
            Assert.Equal("outer", Tools.GetInnerExceptionMessage(new Exception("outer")));

            var folder = NewFolder();
            try
            {
                // a copy of sleep with a name of our own, so only our process is found and killed
                var name = "nv" + Guid.NewGuid().ToString("N").Substring(0, 10);
                var program = Path.Combine(folder, name);
                File.Copy("/bin/sleep", program);
                // Waits for chmod to finish so the copy can be executed before StartProcess runs
                // it.
                Process.Start("chmod", "+x " + program).WaitForExit();
                Assert.False(Tools.IsProcessRunning(name));
                Assert.True(Tools.StartProcess(program, "60"));
                // The lookup ignores the directory and the .exe extension, so this path-like form
                // finds the same process.
                Assert.True(Tools.IsProcessRunning(Path.Combine("somewhere", name + ".exe")));
                var process = Tools.FindProcess(name);
                Tools.KillProcess(name);
                // Waits on the handle found before the kill, for up to 20 seconds, so the null
                // check below sees the process gone.
                Assert.True(process.WaitForExit(20000));
                Assert.Null(Tools.FindProcess(name));

                File.WriteAllText(Path.Combine(folder, "a.txt"), "");
                File.WriteAllText(Path.Combine(folder, "b.log"), "");
                File.SetLastWriteTime(Path.Combine(folder, "a.txt"), DateTime.Now.AddDays(-1));
                // Backdating the sleep copy as well leaves b.log as the newest file in the folder.
                File.SetLastWriteTime(program, DateTime.Now.AddDays(-1));
                Assert.Equal("b.log", Tools.GetLatestFile(folder).Name);
                Assert.Equal("a.txt", Tools.GetLatestFile(folder, "*.txt").Name);
                Assert.Null(Tools.GetLatestFile(folder, "*.none"));
                // A folder that does not exist gives null instead of throwing.
                Assert.Null(Tools.GetLatestFile(Path.Combine(folder, "missing")));
            }
            finally { Directory.Delete(folder, true); }
        }

        private enum Mode { Off, On }

        /// <summary>
        /// Light carries a display-name attribute and Dark does not, so DisplayName is tested both
        /// with and without one.
        /// </summary>
        private enum Shade
        {
            [EnumDisplayName("Light grey")] Light,
            Dark,
        }

        [Fact]
        public void XmlUtilsWritesElementsAndReadsAttributesWithDefaults()
        {
            var doc = new XDocument();
            var root = XmlUtils.AddElement(doc, "root");
            var child = XmlUtils.AddElement(root, "child");
            XmlUtils.AddAttribute(child, "text", "t");
            // A null value is written as an empty attribute, as the serialized form below shows.
            XmlUtils.AddAttribute(child, "none", null);
            XmlUtils.AddAttribute(child, "num", 2.5);
            XmlUtils.AddAttribute(child, "count", 3);
            XmlUtils.AddAttribute(child, "mode", "On");
            XmlUtils.AddAttribute(child, "bad", "x");
            Assert.Equal("<root><child text=\"t\" none=\"\" num=\"2.5\" count=\"3\" mode=\"On\" bad=\"x\" /></root>", doc.ToString(SaveOptions.DisableFormatting));

            Assert.Equal("t", XmlUtils.ReadAttribute(child, "text", "d"));
            Assert.Equal("d", XmlUtils.ReadAttribute(child, "missing", "d"));
            Assert.Equal(2.5, XmlUtils.ReadAttribute(child, "num", 1.0));
            // Text that cannot be parsed falls back to the default for each type: double here,
            // then int and enum below.
            Assert.Equal(1.0, XmlUtils.ReadAttribute(child, "bad", 1.0));
            Assert.Equal(3, XmlUtils.ReadAttribute(child, "count", 1));
            Assert.Equal(1, XmlUtils.ReadAttribute(child, "bad", 1));
            Assert.Equal(Mode.On, XmlUtils.ReadAttribute(child, "mode", Mode.Off));
            Assert.Equal(Mode.Off, XmlUtils.ReadAttribute(child, "bad", Mode.Off));
            Assert.Equal(5, XmlUtils.ReadAttribute(root, "count", 5)); // no attributes at all
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // comma decimals, dot grouping
                // The text "2.5" still reads as 2.5 under this culture, so parsing does not follow
                // the current culture.
                Assert.Equal(2.5, XmlUtils.ReadAttribute(child, "num", 1.0));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ExtensionMethodsFollowTheirDocumentedExamples()
        {
            var data = new[] { 0, 1, 2, 3, 4 };
            // A length running past the end is cut to what remains: from index 3 only two items
            // exist.
            Assert.Equal(new[] { 3, 4 }, data.SubArray(3, 10));
            Assert.Equal(new[] { 1, 2 }, new Collection<int>(data).SubArray(1, 2));

            Assert.Equal(10, 15.Clamp(0, 10));
            Assert.Equal(0, (-5).Clamp(0, 10));
            // A null bound leaves that side unclamped.
            Assert.Equal(-5, (-5).Clamp(null, 10));
            // Loop wraps one past the maximum back to the minimum, so 11 in 1..10 gives 1; below
            // the range, -5 is returned unchanged.
            Assert.Equal(1, 11.Loop(1, 10));
            Assert.Equal(-5, (-5).Loop(1, 10));

            // With 25 items and pages of 10, the last page starts at 20 and holds 5, so pages 3
            // and 7 both clamp to it. Page 0 covers items 0 to 9, and with no items the result is
            // an empty page at 0.
            Assert.Equal(Tuple.Create(20, 5), 3.ClampPage(25, 10));
            Assert.Equal(Tuple.Create(20, 5), 7.ClampPage(25, 10));
            Assert.Equal(Tuple.Create(0, 10), 0.ClampPage(25, 10));
            Assert.Equal(Tuple.Create(0, 0), 2.ClampPage(0, 10));

            // Separators inside a quoted section do not split it, and the quotes are kept.
            Assert.Equal(new[] { "a", "\"b,c\"", "d" }, "a,\"b,c\",d".Split(",", "\"", false));
            // The true flag makes the separator match ignore case, so "x" splits at "X".
            Assert.Equal(new[] { "a", "b" }, "aXb".Split("x", "\"", true));

            Assert.Equal("Light grey", Shade.Light.DisplayName());
            Assert.Equal("Dark", Shade.Dark.DisplayName());
        }

        [Fact]
        public void SmallHelpersKeepTheirPromises()
        {
            // Round-trips through XmlSerializer to show Key and Value survive serialization.
            var pair = new StringPair("k", "v");
            var xml = new StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(StringPair)).Serialize(xml, pair);
            var back = (StringPair)new System.Xml.Serialization.XmlSerializer(typeof(StringPair)).Deserialize(new StringReader(xml.ToString()));
            Assert.Equal("k=v", back.Key + "=" + back.Value);

            // The implicit conversion wraps the object; converting back gives the same instance
            // while it is alive.
            WeakReferenceWrapper<StringPair> wrapper = pair;
            Assert.Same(pair, (StringPair)wrapper);
            Assert.Same(pair, wrapper.Target);
            // A null wrapper converts to null rather than throwing.
            Assert.Null((StringPair)(WeakReferenceWrapper<StringPair>)null);
            WeakReferenceWrapper<StringPair> lost = null;
            // Creating the pair on another thread leaves no local reference here, so the two
            // collections with finalizers between them can reclaim it.
            var maker = new Thread(() => lost = new StringPair()); // no stack of ours holds the target
            maker.Start();
            maker.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.Null((StringPair)lost);
            Assert.Null(lost.Target);
            // Keeps pair reachable up to this point, so only the lost target can have been
            // collected.
            GC.KeepAlive(pair);

            var ran = false;
            // The thrown exception is swallowed; reaching the assert shows SafeExecute did not
            // rethrow.
            Log.SafeExecute(() => { ran = true; throw new InvalidOperationException(); });
            Assert.True(ran);
        }
    }
}
