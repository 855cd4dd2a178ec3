/*
 * Sends one HTTP request to a fixed URL or a per-call URL, and records the status code and
 * response body so they can be read later. PostData sends a POST when it is given a body and a GET
 * when the body is null or whitespace. It labels bodies that start with '<' as text/xml and all
 * others as form data. Each call resets the two result fields first, so GetLastHTTPStatus and
 * GetLastResponseBody describe only the latest call made on this instance. HttpStatusCode.Unused
 * is the marker for "no response", returned when the URL is bad, the body cannot be written or no
 * reply arrives.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using Evritra.VantageService.Utilities.LogUtil;

namespace PririZa
{
    public class PostXML
    {
        /// <summary>
        /// The default target, parsed once. The constructor throws if post_url is null or not an
        /// absolute URI.
        /// </summary>
        private readonly Uri _posturl;
        /// <summary>
        /// Body of the last response, or null when no body was read.
        /// </summary>
        private string _response = null;
        /// <summary>
        /// Status of the last call. It stays Unused until a response that carries a status arrives.
        /// </summary>
        private HttpStatusCode _status = HttpStatusCode.Unused;

        public PostXML(string post_url)
        {
            _posturl = new Uri(post_url);
        }

        public HttpStatusCode GetLastHTTPStatus()
        {
            return _status;
        }

        public string GetLastResponseBody()
        {
            return _response;
        }

        /// <summary>
        /// Returns the response's status, including an error status carried by a WebException, or
        /// Unused when there is no response. For example, a 404 reply makes GetResponse throw, but
        /// the exception's Response is still read, so 404 and the error body are both stored and
        /// 404 is returned.
        /// </summary>
        public HttpStatusCode PostData(string xml_string, string url = null)
        {
            System.Net.HttpWebRequest request = null;
            System.Net.HttpWebResponse response = null;
            System.IO.StreamWriter stream_writer = null;
            System.IO.StreamReader stream_reader = null;
            // Both fields are cleared first, so a failed call never leaves the previous call's
            // result readable.
            _status = System.Net.HttpStatusCode.Unused;
            _response = null;

            try
            {
                // A null url uses the constructor's target. A malformed url throws here and is
                // swallowed by the outer catch, so the method returns Unused.
                request = System.Net.WebRequest.Create((null == url) ? _posturl : new Uri(url)) as System.Net.HttpWebRequest;
                // For a scheme that is not HTTP, the cast gives null and nothing is sent, so
                // Unused is returned.
                if (request != null)
                {
                    if (!String.IsNullOrWhiteSpace(xml_string))
                    {
                        request.Method = "POST";
                        // Only a leading '<' counts as XML, so a body that begins with whitespace
                        // is sent as form data.
                        if (StringIsXML(xml_string))
                        {
                            request.ContentType = "text/xml";
                            // Turns off the Expect: 100-continue handshake, so the body is sent
                            // with the headers instead of waiting for an interim reply.
                            request.ServicePoint.Expect100Continue = false;
                        }
                        else
                        {
                            request.ContentType = "application/x-www-form-urlencoded";
                        }

                        // A write failure returns Unused without requesting a response.
                        try
                        {
                            // StreamWriter writes UTF-8 by default, the same encoding used later
                            // to decode the response.
                            if ((stream_writer = new System.IO.StreamWriter(request.GetRequestStream())) != null)
                            {
                                stream_writer.Write(xml_string);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message.ToString());
                            // The finally below still closes the writer, and the outer finally
                            // tries to close the request stream before the caller gets Unused.
                            return _status;
                        }
                        finally
                        {
                            try
                            {
                                if (stream_writer != null)
                                {
                                    // Closing the writer also closes the request stream, which
                                    // finishes the body before GetResponse is called.
                                    stream_writer.Close();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message.ToString());
                            }
                            finally
                            {
                                stream_writer = null;
                            }
                        }
                    }
                    else
                    {
                        request.Method = "GET";
                    }
                    try
                    {
                        response = request.GetResponse() as System.Net.HttpWebResponse;
                    }
                    catch (WebException we)
                    {
                        // A protocol error such as a 4xx or 5xx reply still carries a response,
                        // which is kept so its status and body are recorded. A timeout or a
                        // name-resolution failure gives null here.
                        response = we.Response as System.Net.HttpWebResponse;
                        Evritra.VantageService.Utilities.LogUtil.Logger.Error(we.Message.ToString());
                    }
                    catch
                    {
                        // Any other failure is treated as no response.
                        response = null;
                    }
                    finally
                    {
                        try
                        {
                            if (null != response)
                            {
                                _status = response.StatusCode;
                                // The body is always decoded as UTF-8, whatever charset the
                                // response declares.
                                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                                try
                                {
                                    if ((stream_reader = new System.IO.StreamReader(response.GetResponseStream(), encoding)) != null)
                                    {
                                        _response = stream_reader.ReadToEnd();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e.Message.ToString());
                                }
                                finally
                                {
                                    try
                                    {
                                        if (stream_reader != null)
                                        {
                                            stream_reader.Close();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error(e.Message.ToString());
                                    }
                                    finally
                                    {
                                        stream_reader = null;
                                    }
                                }
                            }
                            else
                            {
                                // With no response at all the status stays Unused, so callers can
                                // tell this apart from any real HTTP code.
                                _status = System.Net.HttpStatusCode.Unused;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message.ToString());
                        }
                    }
                }
            }
            catch
            {
                // Fall through on invalid URL or other errors
            }
            finally
            {
                try
                {
                    if (null != response)
                    {
                        // The body stream is closed separately before the response itself. If the
                        // reader has already closed it, the empty catch absorbs the error.
                        response.GetResponseStream().Close();
                    }
                }
                catch
                {
                    // Already closed
                }
                finally
                {
                    if (null != response)
                    {
                        response.Close();
                    }
                    response = null;
                }
                try
                {
                    if (null != request)
                    {
                        // After a GET or a finished POST this call normally throws, and the empty
                        // catch treats that as the stream being closed already.
                        request.GetRequestStream().Close();
                    }
                }
                catch
                {
                    // Already closed
                }
                finally
                {
                    request = null;
                }
            }
            return _status;
        }


        /// <summary>
        /// Checks only for a leading '&lt;', without regard to case or culture. No parsing is done,
        /// so any text that starts with '&lt;' counts as XML.
        /// </summary>
        private bool StringIsXML(string s)
        {
            return (null != s) && s.StartsWith("<", true, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
