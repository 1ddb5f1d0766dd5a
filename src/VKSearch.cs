/*
 * Runs a vk.com audio search, or a fetch of one playlist, and collects the parsed tracks. The
 * public Search finds a playlist id in the query, stores Query, calls the inherited Start and Join
 * and then returns Files. Run, the overridden worker step, requests offset 0 and then further
 * offsets in steps of 100. The private Search posts one page, and ParsePage adds its rows to
 * _files. The fields _idplaylist, _found and _files are shared by these steps, and failures are
 * passed to occuredException instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web;

namespace VKMD
{
    class VKSearch : VKThreadBase
    {
        /// <summary>
        /// Default address to search application on vk.com
        /// </summary>
        const string AUDIOSEARCH = "http://vkontakte.ru/audiosearch.php";

        /// <summary>
        /// Endpoint used in playlist mode, posted with act=getpages, an offset and the playlist id.
        /// </summary>
        const string USERAUDIOSEARCH = "http://vkontakte.ru/audio.php";

        /// <summary>
        /// Searches audio file on vk.com
        /// </summary>
        /// <param name="limit">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="login">
        /// A <see cref="VKLogin"/>
        /// </param>
        public VKSearch(int limit, VKLogin login)
        {
            // limit is an exclusive upper bound on the page offsets that Run requests, and login
            // supplies the Cookie header for every request.
            _searchLimit = limit;
            _login = login;
        }

        int _searchLimit;
        /// <summary>
        /// Set from the page's summary total and then increased once for each matched row, and Run
        /// compares page offsets against it.
        /// </summary>
        int _found;
        /// <summary>
        /// Zero means plain search; once a query containing id=&lt;digits&gt; sets it, later calls
        /// on this instance stay in playlist mode, because no code here resets it.
        /// </summary>
        int _idplaylist;
        VKLogin _login;

        /// <summary>
        /// Serched query
        /// </summary>
        public string Query;
        
        /// <summary>
        /// Returns a new array copy, and _files is never cleared by the members here, so repeated
        /// searches on one instance append to earlier results.
        /// </summary>
        public AudioFile[] Files
        {
            get { return _files.ToArray(); }
        }

        public int Found
        {
            get { return _found; }
        }

        List<AudioFile> _files = new List<AudioFile>(100);

        /// <summary>
        /// Searches music file
        /// </summary>
        /// <param name="query">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// Arary of find file
        /// </returns>
        public AudioFile[] Search(string query)
        {
            /// check whether it is playlist			
            Regex pTest = new Regex(@"id=(\d+)");
            Match m = pTest.Match(query);
            // A failed match is Match.Empty, whose Groups.Count is 1, so only a query holding
            // "id=<digits>" reaches int.Parse; any other query is a plain search.
            if (m.Groups.Count > 1)
            {
                // For example, a query ending in "id=4521" gives 4521.
                _idplaylist = int.Parse(m.Groups[1].Value);
            }
            Query = query;
            if (query == string.Empty)
                return null;
            
             Start();
             Join();

            return Files;
        }

        /// <summary>
        /// Searches one result page.
        /// </summary>
        /// <param name="query">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="page">
        /// For example 20,40 and etc
        /// </param>
        private void Search(string query, int page)
        {
            string postData = string.Empty;
            string addr = string.Empty;
            // In search mode, the query "a b" at page 100 posts "add=1&gid=0&to_id=0&q=a+b&st=100"
            // to AUDIOSEARCH.
            if (_idplaylist != 0)
            {
                addr = USERAUDIOSEARCH;
                postData = "act=getpages&offset=" + page + "&id=" + _idplaylist.ToString();
            }
            else
            {
                postData = "add=1&gid=0&to_id=0&q=" + HttpUtility.UrlEncode(query, Encoding.Default) + "&st=" + page;
                addr = AUDIOSEARCH;
            }

            // ASCII is enough here because the only free text, the query, has already been
            // URL-encoded into escapes.
            byte[] data = Encoding.ASCII.GetBytes(postData);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(addr);
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.6) Gecko/2009011913 Firefox/3.0.6 (.NET CLR 3.5.30729)";
            // With redirects disabled, a redirect reply comes back as a non-OK status and is
            // handled by the status check below.
            request.AllowAutoRedirect = false;
            request.Referer = "http://vkontakte.ru/index.php";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Method = "POST";
            request.Headers["Cookie"] = _login.Cookie;
            request.ContentLength = data.Length;

            Stream reqStream = null;
            StreamReader sr = null;
            HttpWebResponse resp = null;
            // Reset for every page, so the error flag reflects the most recent request.
            _error = false;
            try
            {
                    ///write to forms
                try
                {
                    reqStream = request.GetRequestStream();
                }
                catch (WebException e)
                {
                    occuredException(e);

                    if (reqStream != null)
                        reqStream.Close();
                    // The failed page is skipped, and Run continues with the next offset because
                    // nothing is thrown.
                    return;
                }

                reqStream.Write(data, 0, data.Length);
                reqStream.Close();

                try
                {
                    resp = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    if (resp != null)
                        resp.Close();
                    occuredException(e);
                    return;
                }

                // Any status other than 200, such as 302, records a description and skips this
                // page.
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    _error = true;
                    _errDescription = "Search httpstatuscode: " + resp.StatusCode.ToString();
                    resp.Close();
                    reqStream.Close();
                    return;
                }
               
                sr = new StreamReader(resp.GetResponseStream(), Encoding.Default);
                try
                {
                    // Read and parse errors of type WebException or IOException are reported.
                    // Other exception types leave Search through the finally block.
                    string htmlCode = sr.ReadToEnd();
                    ParsePage(htmlCode);
                }
                catch (WebException e)
                {
                    occuredException(e);

                }
                catch (IOException e)
                {
                    occuredException(e);

                }

            }
            catch (ThreadAbortException e)
            {
                occuredException(e);
            }
            finally
            {
                // These close calls run on every path, including the early returns above.
                if (reqStream != null) reqStream.Close();
                if (sr != null) sr.Close();
                if (resp != null) resp.Close();
            }
        }

        public void ParsePage(string data)
        {
            /// get number of find results
            Regex pTotal = new Regex("<div class=\"summary\">.*?(\\d+)");
            Match totalMatch = pTotal.Match(data);
            int.TryParse(totalMatch.Groups[1].Value, out _found);

            // A plain search with no total parses nothing, but playlist pages are parsed even
            // without a summary.
            if (_found == 0 && _idplaylist == 0)
            {
                return;
            }

            /// parse results
            Regex parserPlaylist = new Regex(@"<div class=""audioRow""[\s\S]*?return operate\((?<U>\d+),(?<host>\d+),(?<userid>\d+),'(?<file>\w+)',(?<duration>\d+)\)([\s\S]*?)(performer\k<U>)([\s\S]*?)"">(?<artist>[\w\s]+)[\s\S]*?title\k<U>"">(?<song>.*?)<[\s\S]*?");

            MatchCollection coll = parserPlaylist.Matches(data);

            foreach (Match m in coll)
            {
                AudioFile audio = new AudioFile();

                audio.Artist = m.Groups["artist"].Value;
                // A failed TryParse leaves 0, so a row with a zero host or userid shows the
                // message box and is not added.
                int.TryParse(m.Groups["duration"].Value, out audio.Duration);
                int.TryParse(m.Groups["host"].Value, out audio.Host);
                int.TryParse(m.Groups["userid"].Value, out audio.UserId);
                audio.File = m.Groups["file"].Value;
                audio.Song = m.Groups["song"].Value;

                if (audio.Artist == null || audio.File == null || audio.Host == 0 || audio.UserId == 0 || audio.Artist == null || audio.Song == null)
                    MessageBox.Show("Error in parsing");
                else
                    _files.Add(audio);

                // Counted even for rows that are not added.
                _found++;
            }

        }

        protected override void Run()
        {
            try
            {
                Search(Query,0);

                // With limit 300, a plain search requests offsets 0, 100 and 200, but stops before
                // any offset that has reached _found. Playlist mode ignores _found and requests
                // every offset below the limit.
                for (int i = 100; i < _searchLimit; i += 100)
                {
                    if (i >= _found && _idplaylist == 0)
                        break;

                    Search(Query, i);
                }

            }
            catch (ThreadAbortException e)
            {
                // The runtime re-raises ThreadAbortException at the end of this catch block, so
                // the report is made before the thread ends.
                occuredException(e);
            }

        }
    }


}
