/*
 * Wraps RestSharp calls for one project. Each request gets a new RestClient with the caller's
 * timeout and the project's session cookies. RunCommandAsync (GET) and RunPostCommandAsync (form
 * POST) return empty content when no response arrives or an exception is thrown. In those cases
 * they raise the ServerBoxApi error counter and set IsTrustFailure on certificate trust errors.
 * Any response clears those values again. DownloadFileAsync returns the raw bytes, or null after a
 * thrown error. GetEncodedApiAdress escapes the query part of an API URL.
 */
using ZenteRen.IrasBasicCommon.Utility;
using Javax.Net.Ssl;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;

namespace ZenteRen.Utility
{
    internal class WebApi
    {
        internal IrasProject Project { get; private set; }

        /// <summary>
        /// A session such as "PHPSESSID=abc" becomes two cookies, PHPSESSID=abc and REZEPT=abc. Any
        /// other session string is sent whole as one cookie named Cookie.
        /// </summary>
        private (RestClient,RestRequest) GetNewRestRequest(string _url, int _timeout, Method _method)
        {
            RestClient client = new RestClient(_url);
            client.Timeout = _timeout;            
            RestRequest req = new RestRequest(_method);
            if (Project.Api.SessionString.Contains("PHPSESSID="))
            {                
                req.AddCookie("PHPSESSID", Project.Api.SessionString.Replace("PHPSESSID=" , ""));
                req.AddCookie("REZEPT", Project.Api.SessionString.Replace("PHPSESSID=", ""));
            }
            else
            {
                req.AddCookie("Cookie", Project.Api.SessionString);
            }
                      
            return (client , req);
        }        

        public WebApi(IrasProject project)
        {
            this.Project = project;            
            // This setting is process-wide through ServicePointManager, so request bodies are sent
            // without first waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;                      
        }

        /// <summary>
        /// A null exception, as when a failed response carries no ErrorException, leaves both the
        /// trust flag and the error counter unchanged.
        /// </summary>
        private void HandleRequestException(string webApiCommand,ServerBoxApi _api ,Exception ex)
        {
            if (ex != null)
            {
                Log.Write(LogCategory.Network, "WebRequest:" + webApiCommand + Environment.NewLine + "Exception: " + ex.Message);

                // A trust failure sets IsTrustFailure, whether it comes as a bare WebException or
                // wrapped in an AggregateException.
                var we = (ex as AggregateException)?.InnerException as WebException ?? ex as WebException;
                if (we != null && we.Status == WebExceptionStatus.TrustFailure)
                {                        
                    Project.Api.IsTrustFailure = true;
                }

                if (_api != null)
                {
                    _api.ErrorCounter++;
                }
            }
        }
        
        
        internal async Task<string> RunCommandAsync(string webApiCommand, int timeout, ServerBoxApi _api)
        {
            try
            {
                var reqData = GetNewRestRequest(webApiCommand, timeout,Method.GET);                          
                var ret = await reqData.Item1.ExecuteAsync(reqData.Item2);

                // A request that got no response (refused, timed out) counts as an error, as in
                // the POST path; any answer, whatever its HTTP code, clears the trust flag and the
                // error counter.
                if (ret.ResponseStatus == ResponseStatus.TimedOut || ret.ResponseStatus == ResponseStatus.Error)
                {
                    HandleRequestException(webApiCommand, _api, ret.ErrorException);
                    return string.Empty;
                }
                Project.Api.IsTrustFailure = false;
                if (_api != null)
                {
                    _api.ErrorCounter = 0;
                }

                return ret.Content;
            }
            catch (Exception ex)
            {
                HandleRequestException(webApiCommand, _api, ex);
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns the body together with whether the status was exactly 200. A 204 or 302 answer
        /// gives (content, false) but still resets the counters. A timeout also raises
        /// TimeoutCounter before the shared error handling runs.
        /// </summary>
        internal async Task<(string, bool)> RunPostCommandAsync(string webApiAdress, List<KeyValuePair<string,string>> postDataCollection, int timeout, ServerBoxApi _api)
        {
            try
            {
                var reqData = GetNewRestRequest(webApiAdress, timeout, Method.POST);
                reqData.Item2.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                
                // Each pair is added as a form parameter, in list order.
                foreach (var p in postDataCollection)
                {
                    reqData.Item2.AddParameter(p.Key, p.Value);
                }                

                var ret = await reqData.Item1.ExecuteAsync(reqData.Item2);

                if (ret.ResponseStatus == ResponseStatus.TimedOut)
                {
                    if (_api != null)
                    {
                        _api.TimeoutCounter++;
                    }
                    HandleRequestException(webApiAdress, _api, ret.ErrorException);
                    return (string.Empty , false);
                }
                else if (ret.ResponseStatus == ResponseStatus.Error)
                {
                    HandleRequestException(webApiAdress, _api, ret.ErrorException);
                    return (string.Empty, false);
                }

                Project.Api.IsTrustFailure = false;
                if (_api != null)
                {                    
                    _api.ErrorCounter = 0;
                    _api.TimeoutCounter = 0;
                }

                return (ret.Content, (int)ret.StatusCode == 200);
            }
            catch (Exception ex)
            {
                HandleRequestException(webApiAdress, _api, ex);
               return (string.Empty, false);
            }
        }

        /// <summary>
        /// An exception is logged and gives null. Any response returns its RawBytes whatever the
        /// status, and no counters or trust flag change.
        /// </summary>
        public async Task<byte[]> DownloadFileAsync(string url, int timeout)
        {                        
            byte[] ret = null;
            try
            {
                var reqData = GetNewRestRequest(url, timeout, Method.GET);
                var resp = await reqData.Item1.ExecuteAsync(reqData.Item2);

                ret = resp.RawBytes;                
            }
            catch (Exception e)
            {
                Log.Write(LogCategory.Api, "Download File fehlgeschlagen wegen: " + e);
            }
            return ret;
        }

        

        internal static string GetEncodedApiAdress(string _url)
        {
            if (_url.StartsWith("http://") || _url.StartsWith("https://"))
            {
                int last = _url.LastIndexOf("/");
                if (last != -1)
                {
                    last = _url.IndexOf("=", last);
                    if (last != -1)
                    {
                        string p1 = _url.Substring(0, last + 1);
                        string p2 = _url.Substring(last + 1, _url.Length - last - 1);
                        // Parts the api already escaped (%xx, e.g. a Base64 filter) stay as they
                        // are instead of being escaped a second time.
                        return (p1 + Uri.EscapeUriString(p2).Replace("%25", "%"));
                    }
                }
            }
            return _url;
        }

    }
}
