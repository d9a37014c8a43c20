/*
 * Helpers shared by the test classes: running a method in a separate Mono process, temporary
 * folders and free ports, polling with a 30-second limit, starting and stopping local server
 * processes, a minimal HTTP file server, and zip writing. The assembly is also an executable: Main
 * is where the child process started by RunAsProgram enters, and it calls the method named on its
 * command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// The jobs share process-wide state (registry, singletons, current folder): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// Runs a static method of this assembly in a new Mono process, with this assembly as the
        /// running program (its folder, its version); fails with what the method threw.
        /// </summary>
        public static void RunAsProgram(Type type, string methodName)
        {
            // The child runs Tests.exe from this folder and gets the type's full name and the
            // method name as arguments, which Main reads.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" " + type.FullName + " " + methodName);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process program = Process.Start(start))
            {
                // Standard error is read to its end before WaitForExit, so a child that fills the
                // pipe can't stall both processes; whatever it wrote becomes the failure message.
                string errors = program.StandardError.ReadToEnd();
                program.WaitForExit();
                Assert.True(program.ExitCode == 0, errors);
            }
        }

        private static void Main(string[] args)
        {
            // Only static non-public methods are found, so the target must be static and private
            // or internal, like ProgressBarOnAForm. An exception it throws goes unhandled and ends
            // the process with a nonzero code.
            System.Reflection.MethodInfo method = typeof(TestSupport).Assembly.GetType(args[0]).GetMethod(args[1], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            method.Invoke(null, null);
        }

        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

        public static string NewFolder(string name)
        {
            // A GUID suffix without dashes keeps folders with the same name apart, as zip-<32 hex
            // digits> in the temp folder; nothing here deletes them.
            string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            // Port 0 asks the system for any free loopback port. Stop releases it, so the caller
            // binds a port that was free just before.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 30 seconds. The condition is tested once more after the
            // loop, so a success at the last moment still passes.
            while (!condition() && watch.Elapsed.TotalSeconds < 30)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "timed out waiting until " + what);
        }

        /// <summary>Starts a server program from Debian's python3 and waits for its port.</summary>
        public static Process StartServer(int port, string arguments)
        {
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false });
            // The server is also killed when the test process exits, in case no test stops it.
            AppDomain.CurrentDomain.ProcessExit += delegate { Stop(server); };
            // The server is ready once a TCP connection to the port succeeds; a refused connection
            // returns false and WaitUntil tries again.
            WaitUntil(delegate
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { return true; }
                }
                catch (SocketException)
                {
                    return false;
                }
            }, "the server listens on " + port);
            return server;
        }

        public static void Stop(Process server)
        {
            // Only a running process is killed, and WaitForExit makes sure it is gone before the
            // caller goes on.
            if (!server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        /// <summary>Serves the given paths over http on 127.0.0.1 until the listener is closed.</summary>
        public static HttpListener Serve(int port, IDictionary<string, byte[]> files)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Requests are answered one at a time on a background thread, which doesn't keep the
            // process alive.
            new Thread(delegate()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, and that ends the thread.
                    try { context = listener.GetContext(); } catch { return; }
                    byte[] body;
                    // Files are found by the URL's absolute path, such as "/hills.zip"; an unknown
                    // path gets 404 with an empty body.
                    context.Response.StatusCode = files.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>Writes a zip of (entry name, content) pairs.</summary>
        public static void MakeZip(string path, params object[] entries)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                // Entries come in pairs, name then content, so an odd count fails on entries[i +
                // 1]. Content is either a byte array or a string written as ASCII.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    byte[] content = entries[i + 1] as byte[] ?? System.Text.Encoding.ASCII.GetBytes((string)entries[i + 1]);
                    // Names are used as given, including folders such as data/alpha.ini or a
                    // leading "../".
                    zip.PutNextEntry(new ZipEntry((string)entries[i]));
                    zip.Write(content, 0, content.Length);
                }
            }
        }
    }
}
