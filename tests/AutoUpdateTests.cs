using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AutoUpdate;
using AutoUpdate.Function;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Serves the files of a temporary folder on 127.0.0.1, as an update host does.</summary>
    public sealed class UpdateHost : IDisposable
    {
        /// <summary>
        /// Started in the constructor and closed in Dispose; closing makes the pending
        /// GetContextAsync fail, and Serve treats that as the signal to stop.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();
        public string Folder { get; } = Directory.CreateTempSubdirectory("update").FullName;
        public string Url { get; }

        public UpdateHost()
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            // HttpListener only accepts prefixes that end with a slash.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // Runs in the background and is not awaited, so the constructor returns while requests
            // are served.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Any failure to get a request, including the one caused by Close in Dispose, ends
                // the loop.
                try { context = await listener.GetContextAsync(); } catch { return; }
                // A request for /update.json maps to Folder/update.json; the leading slash is
                // trimmed because Path.Combine keeps only a rooted second part.
                string path = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    await context.Response.OutputStream.WriteAsync(data);
                }
                else
                {
                    // Missing files get an empty 404, which the missing-configuration test depends
                    // on.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(Folder, true);
        }
    }

    public class AutoUpdateTests : IClassFixture<UpdateHost>
    {
        private readonly UpdateHost host;

        /// <summary>
        /// xUnit creates a new instance for every test, so update.json is rewritten before each
        /// one.
        /// </summary>
        public AutoUpdateTests(UpdateHost aHost)
        {
            host = aHost;
            File.WriteAllText(Path.Combine(host.Folder, "update.json"),
                "{\"appName\":\"Jalbetor for Outlook\",\"version\":\"1.3.0.0\",\"isMandatory\":true,\"updateMethod\":1,\"filesUrl\":\"" + host.Url + "/files\",\"files\":[]}");
        }

        private static JObject Check(string aVersion, string aUrl) => JObject.Parse(new OutlookUpdater().CheckUpdate(aVersion, aUrl));

        [Theory]
        [InlineData("1.2.9.0", true)]
        [InlineData("1.3.0.0", false)]
        public void CheckUpdateComparesWithServerVersion(string aVersion, bool aNeeded)
        {
            var result = Check(aVersion, host.Url);
            Assert.Equal(aNeeded, (bool)result["updateNeeded"]);
            Assert.True((bool)result["isMandatory"]);
            Assert.Equal("None", (string)result["errorCode"]);
        }

        [Fact]
        public void CheckUpdateReportsBadVersionAndMissingConfiguration()
        {
            // "one.two" cannot be parsed as a version, and /nowhere returns 404, so no
            // configuration is read and updateNeeded stays false.
            Assert.Equal("UpdateVersionFormat", (string)Check("one.two", host.Url)["errorCode"]);
            var missing = Check("1.0", host.Url + "/nowhere");
            Assert.Equal("UpdateConfigFailure", (string)missing["errorCode"]);
            Assert.False((bool)missing["updateNeeded"]);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(3, true)]
        public void RunUpdateStartsInstallerWithSevenArguments(int aExitCode, bool aNeeded)
        {
            string folder = Directory.CreateTempSubdirectory("installer").FullName;
            string app = Path.Combine(folder, "installer.sh");
            string argsFile = Path.Combine(folder, "args.txt");
            // The script writes each argument on its own line to args.txt, then exits with
            // aExitCode; here exit code 0 means no update is needed and 3 means one is.
            File.WriteAllText(app, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{argsFile}'\nexit {aExitCode}\n");
            File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var result = JObject.Parse(new OutlookUpdater().RunUpdate(app, "1033", "1.2", host.Url, folder, 1, 16, "42"));

            Assert.Equal(aNeeded, (bool)result["updateNeeded"]);
            Assert.Equal("None", (string)result["errorCode"]);
            // The expected order shows how RunUpdate passes its parameters on: the two numbers and
            // "42" come before the URL and the folder.
            Assert.Equal(new[] { "1033", "1.2", "1", "16", "42", host.Url, folder }, File.ReadAllLines(argsFile));
        }

        [Fact]
        public void RunUpdateWithoutInstallerReportsIt()
        {
            // A missing installer still reports that an update is needed.
            var result = JObject.Parse(new OutlookUpdater().RunUpdate("/no/such/installer", "1033", "1.2", host.Url, "/tmp", 1, 16, "0"));
            Assert.Equal("UpdateAppNotFound", (string)result["errorCode"]);
            Assert.True((bool)result["updateNeeded"]);
        }

        [Fact]
        public void FileStepsHashCompressAndDecompress()
        {
            string folder = Directory.CreateTempSubdirectory("files").FullName;
            string file = Path.Combine(folder, "AIService.dll");
            File.WriteAllText(file, "new build");

            // The helper is expected to return lowercase hex.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))).ToLowerInvariant(),
                FileHashGenerator.CalculateSHA256(file));

            string zip = Compression.CompressFile(file, Path.Combine(folder, "zips"));
            string target = Path.Combine(folder, "install");
            Directory.CreateDirectory(target);
            // The old content already in place shows that decompressing overwrites existing files.
            File.WriteAllText(Path.Combine(target, "AIService.dll"), "old build");
            Compression.DecompressFile(zip, target);
            Assert.Equal("new build", File.ReadAllText(Path.Combine(target, "AIService.dll")));
        }

        [Fact]
        public void GenerateFilesHashJsonListsRealNamesAndReportsFailure()
        {
            string folder = Directory.CreateTempSubdirectory("publish").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "sub dir"));
            File.WriteAllText(Path.Combine(folder, "sub dir", "My File.dll"), "build");
            // A folder and file name with spaces check that names are stored as they are, without
            // escaping.
            var configuration = new CreateUpdateConfiguration { UpdateMethod = UpdateMethod.FileComparison, LocalFiles = folder, SkipFolderList = new(), SkipSuffixList = new() };

            FileHashGenerator.GenerateFilesHashJson(configuration);
            var file = JObject.Parse(File.ReadAllText(Path.Combine(folder, "update.json")))["files"].Single();
            // A backslash separator is expected whatever the platform.
            Assert.EndsWith(@"sub dir\My File.dll", (string)file["name"]);

            configuration.LocalFiles = Path.Combine(folder, "missing");
            // A missing source folder throws rather than returning an error code.
            Assert.Throws<DirectoryNotFoundException>(() => FileHashGenerator.GenerateFilesHashJson(configuration));
        }

        [Fact]
        public void DecompressRefusesEntryOutsideFolder()
        {
            string folder = Directory.CreateTempSubdirectory("evil").FullName;
            string zip = Path.Combine(folder, "evil.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // An empty entry whose name climbs one level above the extraction folder.
                archive.CreateEntry("../escaped.txt");
            }
            Assert.Throws<IOException>(() => Compression.DecompressFile(zip, Path.Combine(folder, "target")));
            // Besides throwing, extraction must leave no file in the parent folder.
            Assert.False(File.Exists(Path.Combine(folder, "escaped.txt")));
        }
    }
}
