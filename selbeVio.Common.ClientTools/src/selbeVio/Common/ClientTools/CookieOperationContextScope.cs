/*
 * Carries HTTP cookies across calls, for WCF channels and for HttpClient messages, by storing them
 * as JSON in a memory-mapped file named from the user name and application context, so every
 * process and thread using the same names shares it, with a named mutex held around each read and
 * write. The WCF constructor opens an OperationContextScope and sets the stored cookies on the
 * outgoing request at once; Dispose merges the response's Set-Cookie header into the store before
 * closing that scope. With the channel-less constructor, callers call SetRequestCookies(request)
 * before sending and GetResponseCookies(response) after. Map and mutex handles are cached per
 * thread and per context.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;

namespace selbeVio.Common.ClientTools
{
    public class CookieOperationContextScope : IDisposable
    {
        /// <summary>
        /// Capacity of the shared map in bytes; the serialized JSON plus its single zero terminator
        /// must fit in it.
        /// </summary>
        private const int CookieContainerMemoryMappedFileSize = 8196; // Room for the stored cookies and their 0 terminator, may need adjusting if things get larger.

        /// <summary>
        /// Being thread-static, this starts as null on every thread, hence the lazy creation in
        /// LoadCookiesFromSharedMemory; entries are keyed by application context.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, MemoryMappedFile> mCookieContainerMMFiles;

        /// <summary>
        /// Per-thread cache of named mutexes keyed by application context, created lazily in
        /// GetCookieContainerMutex.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Mutex> mCookieContainerMutexes;

        /// <summary>
        /// Set after the first Dispose, so later calls neither read response cookies nor dispose
        /// the scope again.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// May be null; every log call goes through ?. so logging is then skipped.
        /// </summary>
        public LogFile mLog { get; set; }

        private OperationContextScope mOperationContextScope;
        private Uri mUrl;
        private string mApplicationContext;

        /// <summary>
        /// The scope makes OperationContext.Current refer to a context for this channel, so it must
        /// exist before SetRequestCookies writes the header into that context.
        /// </summary>
        public CookieOperationContextScope(IClientChannel innerChannel, Uri url, string applicationContext, LogFile logFile)
        {
            mOperationContextScope = new OperationContextScope(innerChannel);
            mUrl = url;
            mApplicationContext = applicationContext;
            mLog = logFile;
            SetRequestCookies();
        }

        /// <summary>
        /// Without a WCF scope Dispose does nothing; cookies move only through the
        /// HttpRequestMessage and HttpResponseMessage overloads.
        /// </summary>
        public CookieOperationContextScope(Uri url, string applicationContext, LogFile logFile)
        {
            mOperationContextScope = null; // Not a WCF connection so can't set this scope
            mUrl = url;
            mApplicationContext = applicationContext;
            mLog = logFile;
        }

        /// <summary>
        /// Called from Dispose while the scope is still open; merges the Set-Cookie header,
        /// resolved against mUrl, into the stored cookies and saves them back, even when no header
        /// came.
        /// </summary>
        private void GetResponseCookies()
        {
            if (OperationContext.Current.IncomingMessageProperties != null)
            {
                var httpResponseMessageProperty =
                    (HttpResponseMessageProperty)OperationContext.Current.IncomingMessageProperties[
                        HttpResponseMessageProperty.Name];
                if (httpResponseMessageProperty != null)
                {
                    var responseCookies = LoadCookiesFromSharedMemory();

                    var setCookieHeader = httpResponseMessageProperty.Headers[HttpResponseHeader.SetCookie];

                    LogResponseCookieHeader(setCookieHeader);

                    if (!string.IsNullOrEmpty(setCookieHeader))
                    {
                        responseCookies.SetCookies(mUrl, setCookieHeader);
                    }

                    SaveCookiesToSharedMemory(responseCookies);
                }
            }
        }

        public void GetResponseCookies(HttpResponseMessage response)
        {
            // Unlike the WCF path, the store is left untouched when the response has no Set-Cookie
            // header.
            if (response.Headers.Contains("Set-Cookie"))
            {
                var responseCookies = LoadCookiesFromSharedMemory();
                var cookieValues = response.Headers.GetValues("Set-Cookie");
                // Several Set-Cookie values are joined with commas, the list form
                // CookieContainer.SetCookies accepts; a=1 and b=2 become a=1,b=2.
                var setCookieHeader = string.Join(",", cookieValues.ToArray());

                LogResponseCookieHeader(setCookieHeader);

                if (!string.IsNullOrEmpty(setCookieHeader))
                {
                    responseCookies.SetCookies(mUrl, setCookieHeader);
                }

                SaveCookiesToSharedMemory(responseCookies);
            }
        }

        private void SetRequestCookies()
        {
            var cookies = LoadCookiesFromSharedMemory();
            var cookieHeader = GetCookieHeader(cookies);

            HttpRequestMessageProperty httpRequestMessageProperty = null;

            // An existing request property is reused so headers already set on it are kept;
            // otherwise a new one is registered.
            if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                httpRequestMessageProperty =
                    OperationContext.Current.OutgoingMessageProperties[
                        HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            }

            if (httpRequestMessageProperty == null)
            {
                httpRequestMessageProperty = new HttpRequestMessageProperty();
                OperationContext.Current.OutgoingMessageProperties.Add(
                    HttpRequestMessageProperty.Name, httpRequestMessageProperty);
            }

            LogRequestCookieHeader(cookieHeader);

            // Set cookies
            httpRequestMessageProperty.Headers.Add(HttpRequestHeader.Cookie, cookieHeader);
        }

        public void SetRequestCookies(HttpRequestMessage request)
        {
            var cookies = LoadCookiesFromSharedMemory();
            var cookieHeader = GetCookieHeader(cookies);

            LogRequestCookieHeader(cookieHeader);

            // Removing first keeps repeated calls on one request from leaving more than one Cookie
            // header.
            request.Headers.Remove("Cookie");
            request.Headers.Add("Cookie", cookieHeader);
        }

        /// <summary>
        /// Waits for the named mutex first and releases it in finally, so the read never overlaps a
        /// writer holding the same lock. The map is opened or created once per thread and context,
        /// and ReadCookies parses it into a new CookieContainer.
        /// </summary>
        internal CookieContainer LoadCookiesFromSharedMemory()
        {
            CookieContainer cookieContainer;
            Mutex cookieContainerMutex = GetCookieContainerMutex();

            try
            {
                // Checked inside try so the mutex already held is still released when this throws.
                if (string.IsNullOrEmpty(mApplicationContext))
                {
                    throw new Exception("ApplicationContext is required and has not been set");
                }

                if (mCookieContainerMMFiles == null)
                {
                    mCookieContainerMMFiles = new Dictionary<string, MemoryMappedFile>();
                }

                MemoryMappedFile cookieContainerMMFile;

                if (mCookieContainerMMFiles.ContainsKey(mApplicationContext))
                {
                    cookieContainerMMFile = mCookieContainerMMFiles[mApplicationContext];
                }
                else
                {
                    cookieContainerMMFile = MemoryMappedFile.CreateOrOpen(Environment.UserName + "." + mApplicationContext + ".CookieContainer",
                                                                            CookieContainerMemoryMappedFileSize);

                    mCookieContainerMMFiles[mApplicationContext] = cookieContainerMMFile;
                }

                using (MemoryMappedViewStream stream = cookieContainerMMFile.CreateViewStream())
                {
                    cookieContainer = ReadCookies(stream);
                }
            }
            finally
            {
                cookieContainerMutex.ReleaseMutex();
            }

            return cookieContainer;
        }

        /// <summary>
        /// Writes only through a map this thread has already opened for the context, so it relies
        /// on a prior LoadCookiesFromSharedMemory call on the same thread; both callers load first.
        /// If the thread has opened no map at all, nothing is written.
        /// </summary>
        internal void SaveCookiesToSharedMemory(CookieContainer container)
        {
            Mutex cookieContainerMutex = GetCookieContainerMutex();

            try
            {
                if (mCookieContainerMMFiles != null)
                {
                    using (MemoryMappedViewStream stream = mCookieContainerMMFiles[mApplicationContext].CreateViewStream())
                    {
                        WriteCookies(stream, container);
                    }
                }
            }
            finally
            {
                cookieContainerMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Bytes are read up to the first zero byte or the end of the view; nothing before the
        /// terminator means nothing is stored. Null entries and cookies the container rejects are
        /// skipped one by one, while unreadable JSON is treated as an empty store rather than
        /// thrown.
        /// </summary>
        private CookieContainer ReadCookies(Stream stream)
        {
            CookieContainer cookieContainer = new CookieContainer();

            using (MemoryStream buffer = new MemoryStream())
            {
                int value;

                while ((value = stream.ReadByte()) > 0)
                {
                    buffer.WriteByte((byte)value);
                }

                if (buffer.Length == 0)
                {
                    // There are no stored cookies
                    return cookieContainer;
                }

                try
                {
                    var storedCookies = JsonConvert.DeserializeObject<List<StoredCookie>>(Encoding.UTF8.GetString(buffer.ToArray()));

                    if (storedCookies != null)
                    {
                        foreach (var storedCookie in storedCookies)
                        {
                            if (storedCookie == null)
                            {
                                continue;
                            }

                            try
                            {
                                cookieContainer.Add(mUrl, new Cookie(storedCookie.Name, storedCookie.Value, storedCookie.Path, storedCookie.Domain)
                                {
                                    Expires = storedCookie.Expires,
                                    Secure = storedCookie.Secure,
                                    HttpOnly = storedCookie.HttpOnly
                                });
                            }
                            catch (CookieException)
                            {
                                // Skip cookies that can no longer be restored
                            }
                        }
                    }
                }
                catch (JsonException)
                {
                    // The stored cookies can't be read
                    cookieContainer = new CookieContainer();
                }
            }

            return cookieContainer;
        }

        /// <summary>
        /// Keeps only the cookies the container returns for mUrl. The zero written after the JSON
        /// marks its end, so bytes left from a longer earlier write are ignored by ReadCookies.
        /// </summary>
        private void WriteCookies(Stream stream, CookieContainer container)
        {
            var storedCookies = new List<StoredCookie>();

            foreach (Cookie cookie in container.GetCookies(mUrl))
            {
                storedCookies.Add(new StoredCookie
                {
                    Name = cookie.Name,
                    Value = cookie.Value,
                    Path = cookie.Path,
                    Domain = cookie.Domain,
                    Expires = cookie.Expires,
                    Secure = cookie.Secure,
                    HttpOnly = cookie.HttpOnly
                });
            }

            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(storedCookies));

            stream.Write(data, 0, data.Length);
            stream.WriteByte(0);
        }

        /// <summary>
        /// Each mutex name combines the user name and application context, matching the map name,
        /// so everything using that pair shares one lock. The mutex comes back owned by the calling
        /// thread, which must release it on that same thread, as both callers do in finally.
        /// </summary>
        private Mutex GetCookieContainerMutex()
        {
            if (mCookieContainerMutexes == null)
            {
                mCookieContainerMutexes = new Dictionary<string, Mutex>();
            }

            Mutex cookieContainerMutex;

            if (mCookieContainerMutexes.ContainsKey(mApplicationContext))
            {
                cookieContainerMutex = mCookieContainerMutexes[mApplicationContext];
            }
            else
            {
                // false means the current thread does not own the mutex. All thread get access in order of request.
                cookieContainerMutex = new Mutex(false, Environment.UserName + "." + mApplicationContext + ".CookieContainerMutex");
                mCookieContainerMutexes[mApplicationContext] = cookieContainerMutex;
            }

            // Blocks current thread untill it gets exclusive access to the mutex
            cookieContainerMutex.WaitOne();

            return cookieContainerMutex;
        }

        /// <summary>
        /// Joins the unexpired cookies for mUrl with ; using each Cookie's ToString form; expired
        /// ones are logged and left out, and no cookies give an empty string.
        /// </summary>
        private string GetCookieHeader(CookieContainer cookies)
        {
            StringBuilder cookieHeader = new StringBuilder();

            foreach (Cookie cookie in cookies.GetCookies(mUrl))
            {
                // If the cookie is not expired can can be sent in header.
                if (!cookie.Expired)
                {
                    if (cookieHeader.Length > 0)
                    {
                        cookieHeader.Append(";");
                    }

                    cookieHeader.Append(cookie.ToString());
                }
                else
                {
                    mLog?.Write(3, $"Excluding expired cookie, Name: {cookie.Name}, Expires: {cookie.Expires}");
                }
            }

            return cookieHeader.ToString();
        }

        private void LogRequestCookieHeader(string cookieHeader)
        {
            if (cookieHeader != null && !string.IsNullOrEmpty(cookieHeader))
            {
                mLog?.Write(3, "Request Cookies: " + GetCookieLogString(cookieHeader));
            }
            else
            {
                mLog?.Write(3, "No Request Cookies To Send");
            }
        }

        private void LogResponseCookieHeader(string cookieHeader)
        {
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                mLog?.Write(3, "Response Cookies: " + GetCookieLogString(cookieHeader));
                mLog?.Write(3, $"Cookie URL: {mUrl}");
            }
            else
            {
                mLog?.Write(3, "No Response Cookies Found");
            }
        }

        /// <summary>
        /// Shortens cookies for the log: in a name=value segment a value over 30 characters keeps
        /// its first 30 plus ..., and a segment without exactly one = is cut to 50 characters plus
        /// ... when longer. A 40-character value is thus logged as its first 30 characters and ...
        /// </summary>
        private string GetCookieLogString(string cookieHeader)
        {
            StringBuilder cookieLogText = new StringBuilder();

            foreach (var cookie in cookieHeader.Split(';'))
            {
                if (cookieLogText.Length > 0)
                {
                    cookieLogText.Append(";");
                }

                var cookieSegments = cookie.Split('=');

                if (cookieSegments.Length == 2)
                {
                    var cookieValue = string.Empty;

                    if (!string.IsNullOrEmpty(cookieSegments[1]) && cookieSegments[1].Length > 30)
                    {
                        cookieValue = cookieSegments[1].Substring(0, 30) + "...";
                    }
                    else if (!string.IsNullOrEmpty(cookieSegments[1]))
                    {
                        cookieValue = cookieSegments[1];
                    }

                    cookieLogText.Append(cookieSegments[0] + "=" + cookieValue);
                }
                else if (cookie.Length > 50)
                {
                    cookieLogText.Append(cookie.Substring(0, 50) + "...");
                }
                else
                {
                    cookieLogText.Append(cookie);
                }
            }

            return cookieLogText.ToString();
        }

        /// <summary>
        /// Response cookies are read before the scope is disposed, because OperationContext.Current
        /// refers to this scope's context only while it is open; finally disposes the scope even if
        /// cookie handling throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && mOperationContextScope != null)
                {
                    try
                    {
                        GetResponseCookies();
                    }
                    finally
                    {
                        mOperationContextScope.Dispose();
                    }
                }
            }

            disposedValue = true;
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// JSON shape of one cookie in the shared map; Newtonsoft serializes these public
        /// properties and ReadCookies rebuilds Cookie objects from them.
        /// </summary>
        private class StoredCookie
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public string Path { get; set; }

            public string Domain { get; set; }

            public DateTime Expires { get; set; }

            public bool Secure { get; set; }

            public bool HttpOnly { get; set; }
        }
    }
}
