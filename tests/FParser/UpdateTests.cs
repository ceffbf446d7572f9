/*
 * Tests the download of the book dump against DumpServer, an HttpListener on a free loopback port.
 * It serves in-memory files with Last-Modified and Content-Length and counts requests by name.
 * Update runs one refresh of the books tab and stops it in a finally, so an update left running
 * cannot outlast the test. A new file is expected to be fetched, an unchanged one to cost a single
 * further request, and an HTTP error to end without a retry. StopUpdate is expected to end the
 * retries against a port that does not answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests.FParser;

/// <summary>Downloading the dumps from a server on loopback that the test starts.</summary>
public class UpdateTests
{
    /// <summary>Serves the files it holds with Last-Modified and Content-Length; others are 404.</summary>
    sealed class DumpServer : IDisposable
    {
        readonly HttpListener listener = new();
        /// <summary>
        /// Maps a path without its leading slash to its bytes and modified time; tests change it
        /// while the server runs.
        /// </summary>
        public readonly Dictionary<string, (byte[] data, DateTime modified)> Files = new();
        /// <summary>
        /// Every requested path; it is locked on each access because the serving loop runs on
        /// another thread.
        /// </summary>
        public readonly List<string> Requests = new();
        public readonly string Root;

        public DumpServer()
        {
            // Port 0 lets the system pick a free port, which is read and then released for
            // HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = $"http://localhost:{port}/";
            listener.Prefixes.Add(Root);
            listener.Start();
            // Requests are served on a background task until the listener is closed.
            Task.Run(Serve);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends the loop.
                try { context = listener.GetContext(); } catch { return; }
                string name = context.Request.Url.AbsolutePath.TrimStart('/');
                // Each request is recorded before it is answered, whether or not the file exists.
                lock (Requests) Requests.Add(name);
                try
                {
                    if (Files.TryGetValue(name, out var file))
                    {
                        // The R format writes the time as an RFC 1123 date, the form HTTP headers
                        // use.
                        context.Response.AddHeader("Last-Modified", file.modified.ToString("R"));
                        context.Response.ContentLength64 = file.data.Length;
                        context.Response.OutputStream.Write(file.data, 0, file.data.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    // Close sends the response; errors from a client that has gone away are
                    // swallowed so the loop keeps serving.
                    context.Response.Close();
                }
                catch { }
            }
        }

        public int Count(string name) { lock (Requests) return Requests.Count(r => r == name); }

        public void Dispose() => listener.Close();
    }

    /// <summary>Runs the update of the books' tab, as the Update command does, bounded in time.</summary>
    static void Update(FParserLibrary lib)
    {
        // Only the books tab is set, so only its dump is fetched.
        lib.Model.SetTabs(new() { lib.Model.Books });
        lib.Model.RefreshTabs(true);
        // Waits at most 20 seconds; the finally stops the update even when the wait's assertion
        // fails.
        try { FParserLibrary.Wait(() => !lib.Model.IsUpdating, 20); }
        finally { lib.Model.Books.StopUpdate(); }
    }

    [Fact]
    public void ANewDumpIsDownloadedAndAnUnchangedOneIsNot()
    {
        using var server = new DumpServer();
        using var lib = new FParserLibrary();
        string name = lib.Name("libbook.sql");
        server.Files[name] = (new byte[] { 1, 2, 3 }, new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc));
        lib.Model.Books.Url = server.Root + name;

        Update(lib);
        FParserLibrary.Wait(() => File.Exists(lib.Model.Books.GetSqlPath()));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(lib.Model.Books.GetSqlPath()));
        Assert.True(lib.Model.Books.HasUpdated);
        // A new file is expected to cost two requests and to land at the tab's SQL path.
        Assert.Equal(2, server.Count(name));

        Update(lib);
        // With the same modified time, only one more request is expected.
        Assert.Equal(3, server.Count(name));
        Assert.True(lib.Model.Books.HasUpdated);

        server.Files[name] = (new byte[] { 4, 5, 6, 7 }, new DateTime(2024, 6, 2, 11, 0, 1, DateTimeKind.Utc));
        // A newer time and a 4-byte body bring the count to two more requests; the wait ends once
        // the file has the new length.
        Update(lib);
        FParserLibrary.Wait(() => File.Exists(lib.Model.Books.GetSqlPath()) && new FileInfo(lib.Model.Books.GetSqlPath()).Length == 4);
        Assert.Equal(5, server.Count(name));
    }

    [Fact]
    public void AnHttpErrorEndsTheUpdateWithoutRetrying()
    {
        using var server = new DumpServer();
        using var lib = new FParserLibrary();
        // The name is not in Files, so the server answers 404.
        lib.Model.Books.Url = server.Root + lib.Name("missing.sql");

        Update(lib);

        // A single request shows that no retry followed the error.
        Assert.Equal(1, server.Count(lib.Name("missing.sql")));
        Assert.False(lib.Model.Books.HasUpdated);
        Assert.False(File.Exists(lib.Model.Books.GetSqlPath()));
    }

    [Fact]
    public void StopUpdateEndsTheRetriesOfAnUnreachableServer()
    {
        using var lib = new FParserLibrary();
        // Nothing is expected to answer on port 1, so the update keeps retrying until it is
        // stopped.
        lib.Model.Books.Url = "http://localhost:1/" + lib.Name("libbook.sql");
        // RunUpdate runs on its own task so that the test can stop it while it retries.
        var run = Task.Run(() => lib.Model.Books.RunUpdate());
        FParserLibrary.Wait(() => lib.Model.Books.IsUpdating);

        lib.Model.Books.StopUpdate();

        // The task must end within 20 seconds of StopUpdate, and the tab must no longer be
        // updating.
        Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
        Assert.False(lib.Model.Books.IsUpdating);
    }
}
