/*
 * Sends JSON requests over HTTP and returns the reply as a parsed JObject. The four verb wrappers
 * all funnel into Request, which writes an optional JObject body as UTF-8 and gets the response
 * through DoRequest, so error statuses still yield a readable response. A 204 reply gives null, a
 * 2xx reply gives its parsed body, and any other status is logged and then parsed and returned
 * too.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Fendetec.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Fendetec.Version5.Solr
{
    public class HttpJson
    {
        public static JObject Get(string url)
        {
            return Request("GET", url, null);
        }
        
        public static JObject Put(string url, JObject data)
        {
            return Request("PUT", url, data);
        }

        public static JObject Post( string url, JObject data )
        {
            return Request( "POST", url, data );
        }

        public static void Delete(string url)
        {
            Request("DELETE", url, null);
        }

        private static JObject Request( string method, string url, JObject data )
        {
            WebRequest req = WebRequest.Create( url );
            req.Method = method;

            if( data != null )
            {
                req.ContentType = "application/json";
                var body = System.Text.UTF8Encoding.UTF8.GetBytes( data.ToString() );
                // The length and content type must be set before GetRequestStream opens the body
                // stream.
                req.ContentLength = body.Length;
                using( Stream stream = req.GetRequestStream() )
                    stream.Write( body, 0, body.Length );
            }
            {
                var res = DoRequest( req );
        		using ( HttpWebResponse web_res = (HttpWebResponse)res )
        		{
                    // A 204 has no body to parse, so null is returned instead of reading an empty
                    // stream.
                    if( HttpStatusCode.NoContent == web_res.StatusCode )
                    {
                        return null;
                    }

        			string text;
        			
        			using( StreamReader reader = new StreamReader( web_res.GetResponseStream(), System.Text.Encoding.UTF8 ) )
        			{
        				text = reader.ReadToEnd();

                        if ((int)web_res.StatusCode >= 200 && (int)web_res.StatusCode < 300)
        				{
        					return JObject.Parse(text);
        				}
        			}

        			// JSON error bodies are re-serialized with indentation so the logged text is
        			// readable.
        			if( 0 <= web_res.ContentType.ToLower().IndexOf( "json" ) )
                    {
                        text = JObject.Parse( text ).ToString();
                    }

                    errorlogger.logmessage( string.Format( "{0} {1} => {2}\n{3}", method, url, web_res.StatusCode, text ) );
                    
                    // Error replies come back as JSON rather than as exceptions, so callers must
                    // inspect the content themselves.
                    return JObject.Parse( text );
        		}
            }
        }

        private static WebResponse DoRequest( WebRequest req )
        {
            try
            {
                // GetResponse throws WebException on error statuses; returning e.Response lets
                // Request still read their status and body.
                return req.GetResponse();
            }
            catch( WebException e )
            {
                return e.Response;
            }
        }
    }
}
