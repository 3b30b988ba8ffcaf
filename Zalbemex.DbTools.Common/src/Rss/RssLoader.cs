/*
 * Shows an RSS feed as HTML in a WebBrowser control, using an XSLT stylesheet embedded as an
 * assembly resource. Init first shows the transformed cached copy, or a loading message. When a
 * feed URI is set, it then fetches the feed on a separate thread, caches the raw XML, transforms
 * it and displays the result. All display updates go through ShowText, which marshals onto the
 * browser's UI thread. The cache file is a single rss.xml under common application data, shared by
 * every loader instance in the application.
 */
namespace Zalbemex.DbTools.Common.Rss
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;

    /// <summary>
    /// Summary description for RssLoader.
    /// </summary>
    public class RssLoader
    {
        private WebBrowser _browser = null;
        private Assembly _asm = null;
        private string _cachePath = string.Empty;
        private string _rssStylesheetResourceName = string.Empty;
        private string _rssUri = string.Empty;

        public RssLoader( Assembly asm, string rssResourceName, string rssUri )
        {
            _asm = asm;
            _rssStylesheetResourceName = rssResourceName;
            _rssUri = rssUri;
        }

        public RssLoader( string rssResourceName, string rssUri )
        {
            // The stylesheet is looked up in whichever assembly executes this constructor's code.
            _asm = Assembly.GetExecutingAssembly();
            _rssStylesheetResourceName = rssResourceName;
            _rssUri = rssUri;
        }

        /// <summary>
        /// Callback for ShowMessage
        /// </summary>
        private void SetText( object sender, TextEventArgs e )
        {
            // The message is placed as markup inside an html element, not as escaped text.
            _browser.DocumentText = "<html>" + e.Message + "</html>";
        }

        /// <summary>
        /// Initialize rss loader
        /// </summary>
        public void Init( WebBrowser browserControl )
        {
            // Must be set before the fetch thread starts, because every display call targets this
            // control.
            _browser = browserControl;

            if( CacheExists )
            {
                _browser.DocumentText = GetHtmlFromCache();
            }
            else
            {
                ShowText( "Loading..." );
            }

            // With no URI, the browser is set to an empty html document and nothing is fetched.
            if( string.IsNullOrEmpty( _rssUri ) )
            {
                ShowText( "" );
            }
            else
            {
                // Separate thread to fetch the RSS feed if url exists
                new Thread( new ThreadStart( LoadLatestRss ) ).Start();
            }
        }

        /// <summary>
        /// Get latest RSS feed
        /// </summary>
        private void LoadLatestRss()
        {
            string html = string.Empty;

            try
            {
                Uri rssuri = new Uri( _rssUri );
                WebRequest rssrequest = WebRequest.Create( rssuri );
                Stream newsStream = rssrequest.GetResponse().GetResponseStream();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    doc.Load( newsStream );
                }
                finally
                {
                    newsStream.Close();
                }
                // A failure to write the cache is ignored, so the fresh feed is still displayed.
                try
                {
                    // Cache the new RSS feed
                    doc.Save( CacheFileName );
                }
                catch { }

                // The raw feed is cached before transformation, so a later cache read transforms
                // it again.
                html = TransformToHtml( doc );
            }
            catch( Exception x )
            {
                // Error fetching RSS: if we don't have cached contents, show it in browser.
                if( !CacheExists )
                {
                    // When a cached copy exists, the error is not shown and the cached view stays.
                    // html stays empty, so nothing more is displayed.
                    ShowText( "Could not connect to Melretro.com." + Environment.NewLine + Environment.NewLine + x.Message );
                }
            }

            // Show the new RSS
            if( html.Length > 0 )
            {
                ShowText( html );
            }
        }

        /// <summary>
        /// Convert RSS format to HTML
        /// </summary>
        private string TransformToHtml( XmlDocument doc )
        {
            string html = string.Empty;

            // The resource name must match a manifest resource in _asm. The stylesheet reader is
            // closed in the finally block whether or not the transform succeeds.
            XmlReader stylesheet = new XmlTextReader( _asm.GetManifestResourceStream( _rssStylesheetResourceName ) );

            try
            {
                StreamReader reader = null;
                XslCompiledTransform xslt = new XslCompiledTransform();
                xslt.Load( stylesheet );
                MemoryStream output = new MemoryStream();
                xslt.Transform( doc, new XsltArgumentList(), output );
                // The memory stream is rewound so the reader starts from the beginning of the
                // transformed output.
                output.Position = 0;
                reader = new StreamReader( output );
                html = reader.ReadToEnd();
                reader.Close();
            }
            finally
            {
                stylesheet.Close();
            }

            return html;
        }


        private string GetHtmlFromCache()
        {
            // Returns an empty string when there is no cache file, without transforming anything.
            if( !CacheExists )
                return string.Empty;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load( CacheFileName );

            return TransformToHtml( doc );
        }

        /// <summary>
        /// Show the given messages in browser.
        /// </summary>
        internal void ShowText( string text )
        {
            try
            {
                TextEventArgs e = new TextEventArgs( text );
                // Calls from the fetch thread go through a synchronous Invoke. Any exception, for
                // instance from a disposed or unset browser, is swallowed.
                if( _browser.InvokeRequired )
                {
                    _browser.Invoke( new TextEventHandler( SetText ), new object[] { this, e } );
                }
                else
                    SetText( null, e );
            }
            catch { }
        }

        public string CacheFileName
        {
            get
            {
                // CommonAppDataPath is machine-wide and includes company, product and version
                // folders, so every user of the same product version shares one cache file.
                return Path.Combine( Application.CommonAppDataPath, "rss.xml" );
            }
        }

        public bool CacheExists
        {
            get { return File.Exists( CacheFileName ); }
        }
    }
}
