/*
 * Unit tests for the shared client helpers. Each test gets a fresh temporary folder: the
 * constructor creates it and Dispose deletes it recursively, and xUnit builds a new instance per
 * test. The tests check LogFile level filtering and two writers sharing one file, a session cookie
 * carried from a response to the next request, FileJanitor's age, extension and subfolder rules,
 * and ServerConfiguration trimming a trailing slash.
 */
using System;
using System.IO;
using System.Net.Http;
using selbeVio.Common.ClientTools;
using Xunit;

namespace selbeVio.Tests.ClientTools
{
    public class ClientToolsTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps concurrent runs from sharing a folder.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "clienttools-" + Guid.NewGuid().ToString("N"));

        public ClientToolsTests() => Directory.CreateDirectory(mRoot);

        public void Dispose() => Directory.Delete(mRoot, true);

        [Fact]
        public void LogFile_WritesOnlyMessagesAtOrBelowItsLevel()
        {
            // With level 2, messages at levels 1 and 2 are written and level 3 is dropped.
            var log = new LogFile(mRoot, 2, true);

            log.Write(1, "error line");
            log.Write(2, "trace line");
            log.Write(3, "detail line");
            log.Close();

            // The log file is named after the current date in yyyyMMdd form with a .log extension,
            // and each message follows a colon.
            string text = File.ReadAllText(Path.Combine(mRoot, DateTime.Today.ToString("yyyyMMdd") + ".log"));
            Assert.Contains(": error line", text);
            Assert.Contains(": trace line", text);
            Assert.DoesNotContain("detail line", text);
        }

        [Fact]
        public void LogFile_WritersSharingAnApplicationIdKeepEveryLine()
        {
            string id = "clienttools-" + Guid.NewGuid().ToString("N");
            // Both writers use the same application id and folder, and their writes interleave, so
            // all three lines must survive in the one dated file.
            var first = new LogFile(id, mRoot, 1, false);
            var second = new LogFile(id, mRoot, 1, false);

            first.Write(1, "line one");
            second.Write(1, "line two");
            first.Write(1, "line three");
            first.Close();
            second.Close();

            string text = File.ReadAllText(Path.Combine(mRoot, DateTime.Today.ToString("yyyyMMdd") + ".log"));
            Assert.All(new[] { "line one", "line two", "line three" }, line => Assert.Contains(": " + line, text));
        }

        [Fact]
        public void Cookies_ASessionCookieWithoutExpiryIsSentWithTheNextRequest()
        {
            var cookies = new CookieOperationContextScope(new Uri("http://127.0.0.1:8080"), "clienttools-" + Guid.NewGuid().ToString("N"), null);
            var response = new HttpResponseMessage();
            // There is no expires or max-age, so this is a session cookie. Only name=value goes
            // back in the request, without the path or HttpOnly attributes.
            response.Headers.Add("Set-Cookie", "EsignSession=1234; path=/; HttpOnly");
            cookies.GetResponseCookies(response);

            var request = new HttpRequestMessage();
            cookies.SetRequestCookies(request);
            Assert.Equal("EsignSession=1234", string.Join(";", request.Headers.GetValues("Cookie")));
        }

        [Fact]
        public void FileJanitor_DeletesFilesOfTheExtensionOlderThanTheDaysToKeep()
        {
            string sub = Directory.CreateDirectory(Path.Combine(mRoot, "user")).FullName;
            string File(string folder, string name, int daysOld)
            {
                string path = Path.Combine(folder, name);
                System.IO.File.WriteAllText(path, name);
                System.IO.File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
                System.IO.File.SetCreationTime(path, DateTime.Now.AddDays(-daysOld));
                return path;
            }
            // The limit is 120 days: the 121-day-old .log file is deleted, the 120-day-old one is
            // kept, and the .txt file stays whatever its age.
            string old = File(mRoot, "old.log", 121), kept = File(mRoot, "kept.log", 120), other = File(mRoot, "old.txt", 200);
            string oldInSub = File(sub, "old.log", 121);

            // Without the last argument, subfolders are not searched, so the old log in user
            // survives.
            FileJanitor.CleanUpFiles(mRoot, "log", 120);
            Assert.True(System.IO.File.Exists(oldInSub));

            // With true, the search reaches subfolders and removes both old .log files.
            FileJanitor.CleanUpFiles(mRoot, "log", 120, true);
            Assert.False(System.IO.File.Exists(old));
            Assert.False(System.IO.File.Exists(oldInSub));
            Assert.True(System.IO.File.Exists(kept));
            Assert.True(System.IO.File.Exists(other));
        }

        [Theory]
        [InlineData("http://127.0.0.1:5000/", "http://127.0.0.1:5000")]
        [InlineData("http://127.0.0.1:5000", "http://127.0.0.1:5000")]
        public void ServerConfiguration_DropsOneTrailingSlash(string url, string expected)
        {
            // The setter removes one trailing slash, and a URL without one is left unchanged.
            Assert.Equal(expected, new ServerConfiguration { ServerUrl = url }.ServerUrl);
        }
    }
}
