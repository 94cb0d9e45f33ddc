/*
 * Talks to the VPN backend over HTTP. Each Try* or action method builds a URL from
 * Globals.APP_SERVER_URL, one of the relative paths below and query values, then posts it through
 * CallPOSTWebAPI on a thread-pool task. It parses the JSON reply with Newtonsoft, writes the
 * results into Globals and calls into whichever window is waiting. Transport errors come back as
 * strings starting with _Exception_Prefix rather than as exceptions. In most methods an exception
 * moves APP_SERVER_URL to the next backup address with setApiURL and reruns the method with
 * attempt + 1 until tryAgain refuses, after which ShowError stops the current page's loading.
 * Login and registration chain into GetAllLocation, which rebuilds ServerLocations, starts
 * TestPing to choose OptLocation and then moves the current page to the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows.Media.Imaging;
using Ikev2VPN.Properties;
using Newtonsoft.Json.Linq;

namespace Ikev2VPN.Global
{
    public class Communication
    {
        /// <summary>
        /// Every method here is static, so the instance itself only serves to reach LocationsList;
        /// constructing one also publishes it as Globals.Communication.
        /// </summary>
        public Communication()
        {
            Globals.Communication = this;
        }

        /// <summary>
        /// Marks an error result from CallGETWebAPI or CallPOSTWebAPI. Callers test with Contains,
        /// so a reply body holding this text anywhere is skipped the same way as a failed call.
        /// </summary>
        public const string _Exception_Prefix = "exception:";

        /// <summary>
        /// Each path ends with its first query key and "=", so callers append that value directly
        /// and add any further values as "&amp;key=value". The full address is
        /// Globals.APP_SERVER_URL followed by the path.
        /// </summary>
        public const string _GET_LOGIN_URL = "users/client/api/login.php?name=";
        public const string _GET_REGISTER_URL = "users/client/api/register.php?name=";
        public const string _GET_STOP_VPN_URL = "users/admin/vpnuser/vpn_off.php?id=";
        public const string _GET_NOTICE_URL = "users/client/api/notice.php?user_id=";
        public const string _GET_SEND_CODE_URL = "users/client/api/sendcode.php?name=";
        public const string _GET_CHECK_CODE_URL = "users/client/api/checkcode.php?name=";
        public const string _GET_TURN_OFF_URL = "users/client/api/turnoff.php?username=";
        public const string _GET_CHECK_VERSION_URL = "users/client/api/checkversion.php?platform=";
        public const string _GET_DISCONNECT_URL = "users/client/api/disconnect.php?username=";
        public const string _GET_SERVER_URL = "users/client/api/allservers.php?username=";
        public const string _GET_EM_SERVER_URL = "users/client/api/emservers.php?username=";
        public const string _GET_CHECK_USER_URL = "users/client/api/checkuser.php?username=";
        public const string _GET_REPORT_SERVER_URL = "users/client/api/reportserver.php?username=";
        public const string _GET_FORCE_STOP_URL = "users/client/api/forcestop.php?username=";
        public const string _GET_CHECK_CONNECT_URL = "users/client/api/checkserver1.php?username=";
        public const string _GET_CHECK_CONNECTED_URL = "users/client/api/checkconnected.php?username=";
        public const string _GET_ROUTE_URL = "users/client/api/routes.php?username=";
        public const string _GET_ADD_V2RAY_URL = "users/client/api/v2ray_add.php?username=";
        public const string _GET_CHECK_V2RAY_URL = "users/client/api/v2ray_check.php?username=";
        public const string _GET_DISCONNECT_V2RAY_URL = "users/client/api/v2ray_disconnect.php?username=";
 
        /// <summary>
        /// Sends a GET to apiUriString + parameter and returns the response body. A malformed
        /// address or a WebException is turned into a prefixed error string instead, so the result
        /// is never null and never throws for those two cases.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> CallGETWebAPI(string apiUriString,
            string parameter = "")
        {
            string re = null;
            try
            {
                // new Uri throws UriFormatException for a malformed address, and GetResponseAsync
                // throws WebException for transport failures and for 4xx or 5xx status codes; both
                // are caught below.
                var httpResponseMessage =
                    await System.Net.WebRequest.Create(new Uri(apiUriString + parameter)).GetResponseAsync();

                using (System.IO.StreamReader sr = new System.IO.StreamReader(httpResponseMessage.GetResponseStream()))
                {
                    re = sr.ReadToEnd();
                }
            }
            catch (UriFormatException)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_ADDRESS_ERROR");
            }
            catch(System.Net.WebException)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_SERVER_ERROR");
                // Writes only the part before '?', so query values such as the password are not
                // printed.
                Console.WriteLine(apiUriString?.Split('?')[0]);
            }

            // Guarantees callers a non-null string even if the try block ended without assigning
            // one.
            if (re == null)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_ERROR");
            }

            return re;
        }

        /// <summary>
        /// Posts to apiUriString and returns the body as text. All real parameters travel in the
        /// query string. HttpClient.PostAsync does not throw on a non-success status, so an error
        /// page is returned as its body; the caller's JObject.Parse then throws
        /// JsonReaderException, which moves the caller onto the retry path. Other exceptions, such
        /// as HttpRequestException from HttpClient, are not caught here and propagate to the
        /// caller's catch blocks.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> CallPOSTWebAPI(string apiUriString)
        {
            string re = null;
            try
            {
                // The form content holds a single empty key with an empty value, so the posted
                // body is just "=".
                var values = new Dictionary<string, string>
                {
                    {"", ""}
                };

                // A new HttpClient is created and disposed on each call, together with the content
                // and the response.
                using (HttpClient client = new HttpClient())
                using (var content = new FormUrlEncodedContent(values))
                using (var response = await client.PostAsync(apiUriString, content))
                    re = await response.Content.ReadAsStringAsync();
            }
            catch (UriFormatException)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_ADDRESS_ERROR");
            }
            catch (System.Net.WebException)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_SERVER_ERROR");
                Console.WriteLine(apiUriString?.Split('?')[0]);
            }

            if (re == null)
            {
                re = string.Format("{0}{1}", _Exception_Prefix, "CONNECTION_STATUS_ERROR");
            }

            return re;
        }


        /// <summary>
        /// Logs the user in. Being async void, it cannot be awaited; its outcome shows up only
        /// through Globals and window calls. On a non-failed status it stores the account fields,
        /// saves the credentials in the registry and calls GetAllLocation, which navigates onward.
        /// On RESULT_FAILED it tells the splash or login page.
        /// </summary>
        public static async void TryLogin(string userid, string password, int attempt = 0)
        {
            try
            {
                string res = null;
                // userid and password are inserted without escaping, so they must not contain
                // characters with meaning in a URL such as '&', '#' or '+'.
                string loginAPI = Globals.APP_SERVER_URL + _GET_LOGIN_URL + userid + "&pwd=" + password;
                // The request runs on a thread-pool thread. The await resumes on the caller's
                // context, so the window calls below run wherever TryLogin was started.
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(loginAPI); }))
                    res = await request;

                // A prefixed error string skips all processing. Nothing is retried and no window
                // is told, because no exception was thrown.
                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    // Stored globally so that other code can read the last server status.
                    Globals.responseStatus = JResponse[Globals.STR_STATUS].ToObject<int>();
                    // Any status other than RESULT_FAILED counts as success here, which is a
                    // looser test than TryRegister's check for RESULT_SUCCESS.
                    if (Globals.responseStatus != Globals.RESULT_FAILED)
                    {
                        JObject dataobj = JResponse[Globals.STR_DATA].ToObject<JObject>();

                        Globals.userName = userid;
                        Globals.userPassword = password;

                        // Each of these keys must be present in data. A missing key makes the
                        // indexer return null, and ToObject then throws NullReferenceException,
                        // which sends the whole call to the retry path.
                        Globals.userID = dataobj[Globals.STR_ID].ToObject<int>();
                        Globals.userEmail = dataobj[Globals.STR_HMAIL].ToObject<string>();
                        Globals.userLevel = dataobj[Globals.STR_HYID].ToObject<int>();
                        Globals.userExpiredDate = dataobj[Globals.STR_LASTDATE].ToObject<string>();

                        Globals.userDownAmount = dataobj[Globals.STR_OUTDATE].ToObject<int>();
                        Globals.userUpAmount = dataobj[Globals.STR_INDATE].ToObject<int>();

                        string ipData = dataobj[Globals.STR_USERIP].ToObject<string>();
                        if (ipData != null)
                        {
                            string[] ips = ipData.Split('=');
                            if (ips.Length > 0)
                                Globals.userIP = ips[0];
                        }

                        Globals.userToken = dataobj[Globals.STR_TOKEN].ToObject<string>();
                        // The notice block is optional. JObject's indexer returns null when the
                        // key is absent, which skips the block.
                        if (dataobj[Globals.STR_NOTICE] != null)
                        {
                            JObject noticeobj = dataobj[Globals.STR_NOTICE].ToObject<JObject>();

                            Globals.noticeContentEn = noticeobj[Globals.STR_CONTENT_EN].ToObject<string>();
                            Globals.noticeContentKr = noticeobj[Globals.STR_CONTENT_KR].ToObject<string>();
                            Globals.noticeUrl = noticeobj[Globals.STR_URL].ToObject<string>();
                            Globals.noticeID = noticeobj[Globals.STR_ID].ToObject<int>();
                        }

                        // A JSON null counts as 0. If the key is absent altogether, the indexer
                        // yields null and reading .Type throws, which goes to the catch and retry.
                        if (dataobj[Globals.STR_TOUTDATE].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeDownAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeDownAmount = dataobj[Globals.STR_TOUTDATE].ToObject<int>();
                        }

                        // Same handling as toutdate, but the key is written as a literal rather
                        // than taken from Globals.
                        if (dataobj["tindate"].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeUpAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeUpAmount = dataobj["tindate"].ToObject<int>();
                        }

                        // The user name is saved as a plain setting and the password through the
                        // protected variant. The server list is then loaded, and a successful load
                        // moves the current page on.
                        RegistryTools.SaveSetting(Globals.APP_NAME, "userName", Globals.userName); 
                        RegistryTools.SaveProtectedSetting(Globals.APP_NAME, "userPassword", Globals.userPassword);
                        GetAllLocation(Globals.userName, Globals.userPassword);
                    }
                    else
                    {
                        // Only the splash and login pages react to a rejected login; on any other
                        // page nothing visible happens.
                        if (Globals.PAGE_CURRENT == Globals.PAGE_SPLASH)
                        {
                            Globals.SplashWindow.GoToWindow();
                        }else if(Globals.PAGE_CURRENT == Globals.PAGE_LOGIN)
                        {
                            Globals.LoginWindow.ShowIncorrectPassword();
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                // A non-JSON reply, such as an HTML error page, lands here. The next address is
                // chosen before retrying, so the new call uses it. The recursive call is not
                // awaited, so this invocation ends at once.
                setApiURL();
                if (tryAgain(attempt))
                    TryLogin(userid, password, attempt + 1);
            } catch (Exception exc)
            {
                // Covers network failures from HttpClient, missing JSON keys, which raise
                // NullReferenceException, and conversion errors from ToObject; all take the same
                // rotate-and-retry path.
                setApiURL();
                if (tryAgain(attempt))
                    TryLogin(userid, password, attempt + 1);
            }
        }

        /// <summary>
        /// Fetches the route list and appends an entry to Globals.ChinaIPs for each line of the
        /// form "address mask". The list is not cleared here, so each successful call adds its
        /// entries again.
        /// </summary>
        public static async void TryGetRoutes(string name, int attempt = 0)
        {
            try
            {
                string res = null;
                using (var request =
                    System.Threading.Tasks.Task.Run(
                        async () => { return await CallPOSTWebAPI(Globals.APP_SERVER_URL + _GET_ROUTE_URL + name); }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() == Globals.RESULT_SUCCESS)
                    {
                        JObject dataobj = JResponse[Globals.STR_DATA].ToObject<JObject>();
                        string ips = dataobj[Globals.STR_ROUTE].ToObject<string>();

                        foreach (var ip in ips.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
                        {
                            string[] sp = ip.Split(' ');
                            if (sp.Length > 1)
                            {
                                Globals.ChinaIPs.Add(new Route()
                                {
                                        MainIP = sp[0],
                                        MaskIP = sp[1]
                                });
                            }
                        }
                    }
                    
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryGetRoutes(name, attempt + 1);

            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryGetRoutes(name, attempt + 1);
            }
        }

        /// <summary>
        /// Asks the admin endpoint to stop the VPN for a user id. The reply is awaited but never
        /// read, so only an exception from the request starts rotation and retry. This overload
        /// takes one string; a call with two strings resolves to the username and password overload
        /// below.
        /// </summary>
        public static async void ForceStopVPN(string userid, int attempt = 0)
        {
            try
            {
                string api = Globals.APP_SERVER_URL + _GET_STOP_VPN_URL + userid;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    await request;
                }
                
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ForceStopVPN(userid, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ForceStopVPN(userid, attempt + 1);
            }
        }

        /// <summary>
        /// Tells the server to drop a connection. Every exception is swallowed here: there is no
        /// address rotation, no retry and no ShowError.
        /// </summary>
        public static async void TryDisconnectServer(string userid, string password, string serverid)
        {
            try
            {
                string api = Globals.APP_SERVER_URL + _GET_DISCONNECT_URL + userid + "&password=" + password + "&serverid=" + serverid;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    await request;
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
            } catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Reports the currently selected server, IP and protocol, taken from Globals at call time,
        /// along with the app and system versions. The reply is discarded.
        /// </summary>
        public static async void ReportServer(int attempt = 0)
        {
            try
            {
                
                string api = Globals.APP_SERVER_URL + _GET_REPORT_SERVER_URL + Globals.userName + "&password=" + Globals.userPassword + "&platform=Windows&app_version="+ Globals.APP_VERSION + "&system_version=" +
                    Globals.SYSTEM_VERSION + "&server_name=" + Globals.selectedServerName + "&server_ip=" + Globals.selectedIP +
                    "&server_protocol=" + Globals.selectedProtocol;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    await request;
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ReportServer(attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ReportServer(attempt + 1);
            }
        }

        /// <summary>
        /// Uses the forcestop endpoint with user name and password, unlike the user-id overload
        /// above, which calls vpn_off.
        /// </summary>
        public static async void ForceStopVPN(string username, string password, int attempt = 0)
        {
            try
            {
                string api = Globals.APP_SERVER_URL + _GET_FORCE_STOP_URL + username + "&password=" + password;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    await request;
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ForceStopVPN(username, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    ForceStopVPN(username, password, attempt + 1);
            }
        }

        /// <summary>
        /// Sends a support message. Only this method escapes its free-text value with
        /// Uri.EscapeDataString; the user id is numeric. A non-failed status stops the support
        /// window's spinner, while a RESULT_FAILED status or a prefixed error leaves it running.
        /// </summary>
        public static async void AddNotice(string content, int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_NOTICE_URL + Globals.userID.ToString() + "&content=" + Uri.EscapeDataString(content);
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() != Globals.RESULT_FAILED)
                    {
                        Globals.SupportWindow.StopLoading();
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    AddNotice(content, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    AddNotice(content, attempt + 1);
            }
        }


        /// <summary>
        /// Registers a V2Ray session and stores the returned data string in Globals.v2rayActID.
        /// CheckV2rayLog and DisconnectV2ray send that id, so this call must succeed first.
        /// Otherwise they send whatever v2rayActID holds; a null value concatenates as an empty
        /// string.
        /// </summary>
        public static async void AddV2rayLog(int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_ADD_V2RAY_URL + Globals.userName + "&password=" + Globals.userPassword;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() == Globals.RESULT_SUCCESS)
                    {
                        Console.WriteLine("V2ray add log success");
                        Globals.v2rayActID = JResponse[Globals.STR_DATA].ToObject<string>();
                    }
                    else
                    {
                        Console.WriteLine("V2ray add log failed");
                        // Only the path before '?' is logged, keeping the password out of the
                        // console.
                        Console.WriteLine(api.Split('?')[0]);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    AddV2rayLog(attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    AddV2rayLog(attempt + 1);
            }
        }

        /// <summary>
        /// Polls the V2Ray session named by v2rayActID. When the server answers RESULT_FAILED,
        /// MainWindow.DisconnectV2ray is called; any other status does nothing.
        /// </summary>
        public static async void CheckV2rayLog(int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_CHECK_V2RAY_URL + Globals.userName + "&actid=" + Globals.v2rayActID;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() == Globals.RESULT_FAILED)
                    {
                        Globals.MainWindow.DisconnectV2ray();
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    CheckV2rayLog(attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    CheckV2rayLog(attempt + 1);
            }
        }

        /// <summary>
        /// Ends the V2Ray session named by v2rayActID. The status is read and discarded, but
        /// parsing it still matters: a non-JSON reply or a missing status key throws and starts
        /// rotation and retry.
        /// </summary>
        public static async void DisconnectV2ray(int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_DISCONNECT_V2RAY_URL + Globals.userName + "&actid=" + Globals.v2rayActID;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    JResponse[Globals.STR_STATUS].ToObject<int>();
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    DisconnectV2ray(attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    DisconnectV2ray(attempt + 1);
            }
        }


        /// <summary>
        /// Asks the server which server to connect to for a protocol. An empty address means
        /// automatic choice, and OptLocation's IP from TestPing is sent as a hint, or an empty
        /// string if no optimal location is known yet. On success it records the chosen server in
        /// Globals and hands its details to MainWindow.CheckAccount together with tcp.
        /// </summary>
        public static async void TryCheckConnect(string protocol, string address, string tcp, int attempt = 0)
        {
            try
            {
                string res = null;
                string opt_ip = "";
                if (Globals.OptLocation != null)
                {
                    opt_ip = Globals.OptLocation.LocationIP;
                }
                string api = Globals.APP_SERVER_URL + _GET_CHECK_CONNECT_URL + Globals.userName + "&password=" + Globals.userPassword + "&protocol=" + protocol + "&address=" + address + "&optimize_server=" + opt_ip + "&platform=Windows";
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    Globals.responseStatus = JResponse[Globals.STR_STATUS].ToObject<int>();
                    
                    // The is-JObject test treats an absent key, a JSON null and any non-object
                    // value alike.
                    if (!(JResponse["server"] is JObject))
                    {
                        // No server to connect to: only the expired dialog needs none.
                        if (Globals.responseStatus == Globals.RESULT_EXPIRED)
                            Globals.MainWindow.CheckAccount("", "", "", "", "", tcp);
                        else
                            Globals.MainWindow.ShowNoticeDialog(Properties.Resources.error_connect_failed);
                        return;
                    }
                    // id, ipname, protocol, port, config and ip must all be present in the server
                    // object, or the call goes to the retry path.
                    JObject serverobj = JResponse["server"].ToObject<JObject>();

                    int id = serverobj[Globals.STR_ID].ToObject<int>();
                    string ipname = serverobj[Globals.STR_IPNAME].ToObject<string>();
                    string serverProtocol = serverobj[Globals.STR_PROTOCOL].ToObject<string>();
                    string port = serverobj[Globals.STR_PORT].ToObject<string>();
                    string config = serverobj[Globals.STR_CONFIG].ToObject<string>();
                    string ip = serverobj[Globals.STR_IP].ToObject<string>();

                    Globals.selectedServerName = ipname;
                    Globals.selectedServerId = id.ToString();
                    Globals.selectedProtocol = serverProtocol;
                    Globals.selectedIP = ip;
                    // address must not be null. Equals is called on it, and a null would throw and
                    // be retried with the same null.
                    if (address.Equals(""))
                    {
                        Globals.isAutoServer = true;
                    } else
                    {
                        Globals.isAutoServer = false;
                    }

                    Globals.MainWindow.CheckAccount(id.ToString(), ip, serverProtocol, config, port, tcp);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckConnect(protocol, address, tcp, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckConnect(protocol, address, tcp, attempt + 1);
            }
        }

        /// <summary>
        /// Checks with the server whether this client is connected. app_id joins the user name, the
        /// Windows platform constant and the install time with underscores. STATUS_CONNECTED marks
        /// the connection as confirmed and resets the disconnect counter. For other statuses only
        /// V2Ray increments disconnectedCount; other protocols leave the state unchanged. Errors
        /// move to the next address but are never retried and never reach ShowError.
        /// </summary>
        public static async void TryCheckVpnConnected(string protocol)
        {
            try
            {
                string res = null;
                string app_id = Globals.userName + "_" + Globals.PLATFORM_WINDOWS + "_" + Globals.INSTALL_TIME;
                string api = Globals.APP_SERVER_URL + _GET_CHECK_CONNECTED_URL + Globals.userName +
                                  "&password=" + Globals.userPassword + "&protocol=" + protocol + "&app_version=" + Globals.APP_VERSION + "&app_id=" + app_id + "&os=Windows";
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    int status = JResponse[Globals.STR_STATUS].ToObject<int>();
                    Console.WriteLine("status >>>>" + status);
                    if (status == Globals.STATUS_CONNECTED)
                    {
                        Globals.MainWindow.confirmConnected = true;
                        Globals.MainWindow.disconnectedCount = 0;
                        Globals.IsConnected = true;
                        Globals.IsConnecting = false;
                    }
                    else
                    {
                        if (protocol == Globals.PROTOCOL_V2RAY)
                        {
                            Globals.MainWindow.confirmConnected = false;
                            Globals.MainWindow.disconnectedCount += 1;
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
            } catch (Exception exc)
            {
                setApiURL();
            }
        }

        /// <summary>
        /// Startup check sent with the fixed protocol value "appstart". Once a status has been
        /// parsed, confirmFirstCheck is set whatever its value. If the server reports the client as
        /// connected, the location whose LocationID equals line_id becomes SelectedLocation and
        /// MainWindow.TryFirstConnect is called. ServerLocations must already be loaded. A line_id
        /// of 0 matches the auto entry that GetAllLocation puts first, and no match does nothing.
        /// </summary>
        public static async void TryCheckFirstVpnConnected()
        {
            try
            {
                string res = null;
                string app_id = Globals.userName + "_" + Globals.PLATFORM_WINDOWS + "_" + Globals.INSTALL_TIME;
                string api = Globals.APP_SERVER_URL + _GET_CHECK_CONNECTED_URL + Globals.userName +
                                  "&password=" + Globals.userPassword + "&protocol=" + "appstart" + "&app_version=" + Globals.APP_VERSION + "&app_id=" + app_id + "&os=Windows";
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    int status = JResponse[Globals.STR_STATUS].ToObject<int>();
                    Console.WriteLine("status >>>>" + status);
                    Globals.confirmFirstCheck = true;
                    if (status == Globals.STATUS_CONNECTED)
                    {
                        int line_id = JResponse["line_id"].ToObject<int>();
                        for (int i = 0; i < Globals.ServerLocations.Count; i ++)
                        {
                            if (Globals.ServerLocations[i].LocationID == line_id)
                            {
                                Globals.SelectedLocation = Globals.ServerLocations[i];
                                Globals.MainWindow.TryFirstConnect();
                                return;
                            }
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
            } catch (Exception exc)
            {
                setApiURL();
            }
        }

        /// <summary>
        /// Asks the server to turn the user's connection off. The reply is parsed only so that a
        /// non-JSON answer throws and triggers rotation and retry.
        /// </summary>
        public static async void TryDisconnect(string username, string password, int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_TURN_OFF_URL + username +
                                  "&password=" + password;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryDisconnect(username, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryDisconnect(username, password, attempt + 1);
            }
        }

        /// <summary>
        /// Refreshes the account fields after login, using the same parsing as TryLogin but leaving
        /// the stored name, password, email and token untouched, then calls MainWindow.SetInitUI. A
        /// RESULT_FAILED status changes nothing and does not update the UI.
        /// </summary>
        public static async void TryCheckUser(string username, string password, string connected, string forcestop, int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_CHECK_USER_URL + username +
                                  "&password=" + password + "&connected=" + connected + "&force=" + forcestop;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    Globals.responseStatus = JResponse[Globals.STR_STATUS].ToObject<int>();
                    if (Globals.responseStatus != Globals.RESULT_FAILED)
                    {
                        JObject dataobj = JResponse[Globals.STR_DATA].ToObject<JObject>();
                        
                        Globals.userID = dataobj[Globals.STR_ID].ToObject<int>();
                        Globals.userLevel = dataobj[Globals.STR_HYID].ToObject<int>();
                        Globals.userExpiredDate = dataobj[Globals.STR_LASTDATE].ToObject<string>();

                        Globals.userDownAmount = dataobj[Globals.STR_OUTDATE].ToObject<int>();
                        Globals.userUpAmount = dataobj[Globals.STR_INDATE].ToObject<int>();

                        string ipData = dataobj[Globals.STR_USERIP].ToObject<string>();
                        if (ipData != null)
                        {
                            string[] ips = ipData.Split('=');
                            if (ips.Length > 0)
                                Globals.userIP = ips[0];
                        }

                        if (dataobj[Globals.STR_TOUTDATE].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeDownAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeDownAmount = dataobj[Globals.STR_TOUTDATE].ToObject<int>();
                        }

                        if (dataobj["tindate"].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeUpAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeUpAmount = dataobj["tindate"].ToObject<int>();
                        }

                        if (dataobj[Globals.STR_NOTICE] != null)
                        {
                            JObject noticeobj = dataobj[Globals.STR_NOTICE].ToObject<JObject>();

                            Globals.noticeContentEn = noticeobj[Globals.STR_CONTENT_EN].ToObject<string>();
                            Globals.noticeContentKr = noticeobj[Globals.STR_CONTENT_KR].ToObject<string>();
                            Globals.noticeUrl = noticeobj[Globals.STR_URL].ToObject<string>();
                            Globals.noticeID = noticeobj[Globals.STR_ID].ToObject<int>();
                        }

                        Globals.MainWindow.SetInitUI();
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckUser(username, password, connected, forcestop, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckUser(username, password, connected, forcestop, attempt + 1);
            }
        }

        /// <summary>
        /// Fetches the emergency server list and connects to one entry straight away. Each OpenVPN
        /// entry's config is written to TempPath as "&lt;id&gt;.ovpn". The last OpenVPN entry ends
        /// up in EmOpenVPNServer and the last IKEv2 entry in EmIKEv2Server, because later entries
        /// overwrite earlier ones. OpenVPN is preferred when one was found. Neither field is reset
        /// here, so a value left by an earlier call still counts.
        /// </summary>
        public static async void TryGetStableServer(string username, string password, int attempt = 0)
        {
            try
            {
                string res = null;

                string api = Globals.APP_SERVER_URL + _GET_EM_SERVER_URL + username +
                                  "&password=" + password + "&platform=Windows&app_version=" + Globals.APP_VERSION + "&system_version=" + Globals.SYSTEM_VERSION +
                                  "&server_name=" + Globals.selectedServerName + "&server_ip=" + Globals.selectedIP +
                                  "&server_protocol=" + Globals.selectedProtocol;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() == Globals.RESULT_SUCCESS)
                    {
                        var dataArrayObj = JResponse[Globals.STR_DATA].ToObject<JArray>();

                        foreach (var dataobj in dataArrayObj)
                        {
                            JObject serverobj = JObject.Parse(dataobj.ToString());

                            int id = serverobj[Globals.STR_ID].ToObject<int>();
                            string ipName = serverobj[Globals.STR_IPNAME].ToObject<string>();
                            string ip = serverobj[Globals.STR_IP].ToObject<string>();
                            int hyid = serverobj[Globals.STR_HYID].ToObject<int>();
                            string protocol = serverobj[Globals.STR_PROTOCOL].ToObject<string>();
                            string country = serverobj[Globals.STR_COUNTRY].ToObject<string>();
                            string config = serverobj[Globals.STR_CONFIG].ToObject<string>();

                            if (protocol.Equals(Globals.PROTOCOL_OPENVPN))
                            {
                                // The file name comes from the server id; for example, id 12
                                // writes TempPath\12.ovpn. WriteAllText replaces any earlier
                                // contents.
                                if (!File.Exists(Path.Combine(Globals.TempPath, id + ".ovpn")))
                                {
                                    File.Create(Path.Combine(Globals.TempPath, id + ".ovpn")).Dispose();
                                }

                                File.WriteAllText(Path.Combine(Globals.TempPath, id + ".ovpn"), config);

                                // A country value longer than two characters carries two flags.
                                // For example, "krus" gives "kr_flag.png" and "us_flag.png". A
                                // three-character value makes Substring(2, 2) throw, which is
                                // caught and retried.
                                if (country.Length > 2)
                                {
                                    Globals.EmOpenVPNServer = new LocationData()
                                    {
                                        LocationID = id,
                                        LocationName = ipName,
                                        LocationIP = ip,
                                        Protocol = protocol,
                                        FlagURL = country.Substring(0, 2) + "_flag.png",
                                        FlagURL2 = country.Substring(2, 2) + "_flag.png",
                                        LocationLevel = hyid,
                                        IsAuto = 1
                                    };
                                }
                                else 
                                {
                                    Globals.EmOpenVPNServer = new LocationData()
                                    {
                                        LocationID = id,
                                        LocationName = ipName,
                                        LocationIP = ip,
                                        Protocol = protocol,
                                        FlagURL = country + "_flag.png",
                                        FlagURL2 = country + "_flag.png",
                                        LocationLevel = hyid,
                                        IsAuto = 1
                                    };
                                }
                            }

                            if (protocol.Equals(Globals.PROTOCOL_IKEV2))
                            {

                                if (country.Length > 2)
                                {
                                    Globals.EmIKEv2Server = new LocationData()
                                    {
                                        LocationID = id,
                                        LocationName = ipName,
                                        LocationIP = ip,
                                        Protocol = protocol,
                                        FlagURL = country.Substring(0, 2) + "_flag.png",
                                        FlagURL2 = country.Substring(2, 2) + "_flag.png",
                                        LocationLevel = hyid,
                                        IsAuto = 1
                                    };
                                }
                                else
                                {
                                    Globals.EmIKEv2Server = new LocationData()
                                    {
                                        LocationID = id,
                                        LocationName = ipName,
                                        LocationIP = ip,
                                        Protocol = protocol,
                                        FlagURL = country + "_flag.png",
                                        FlagURL2 = country + "_flag.png",
                                        LocationLevel = hyid,
                                        IsAuto = 1
                                    };
                                }
                            }
                            
                        }

                        // From here the connection counts as automatic, and SelectedLocation must
                        // be non-null, since its IP is cleared.
                        Globals.isAutoServer = true;
                        Globals.SelectedLocation.LocationIP = "";
                        // A null Protocol on EmOpenVPNServer means no OpenVPN entry was recorded,
                        // so the IKEv2 server is used instead.
                        if (Globals.EmOpenVPNServer.Protocol == null)
                        {
                            Globals.selectedServerName = Globals.EmIKEv2Server.LocationName;
                            Globals.selectedServerId = Globals.EmIKEv2Server.LocationID.ToString();
                            Globals.selectedProtocol = Globals.EmIKEv2Server.Protocol;
                            Globals.selectedIP = Globals.EmIKEv2Server.LocationIP;
                            // The UI shows "kr_flag.png" for both flags, whatever the server's
                            // country.
                            Globals.MainWindow.SetLocationUI(Globals.EmIKEv2Server.LocationName, Globals.EmIKEv2Server.Protocol, "kr_flag.png", "kr_flag.png");
                            // The IKEv2 server is connected through ConnectL2TP with its IP and
                            // protocol.
                            Globals.MainWindow.ConnectL2TP(Globals.EmIKEv2Server.LocationIP, Globals.EmIKEv2Server.Protocol);
                        } else
                        {
                            Globals.selectedServerName = Globals.EmOpenVPNServer.LocationName;
                            Globals.selectedServerId = Globals.EmOpenVPNServer.LocationID.ToString();
                            Globals.selectedProtocol = Globals.EmOpenVPNServer.Protocol;
                            Globals.selectedIP = Globals.EmOpenVPNServer.LocationIP;
                            Globals.MainWindow.SetLocationUI(Globals.EmOpenVPNServer.LocationName, Globals.EmOpenVPNServer.Protocol, "kr_flag.png", "kr_flag.png");
                            // The OpenVPN path passes only the id, which matches the "<id>.ovpn"
                            // file written above.
                            Globals.MainWindow.ConnectOpenVPN(Globals.EmOpenVPNServer.LocationID.ToString());
                        }
                    } else
                    {
                        Globals.MainWindow.ShowNoticeDialog("Can't get stable server");
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryGetStableServer(username, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryGetStableServer(username, password, attempt + 1);
            }
        }


        /// <summary>
        /// Creates the account and, on success, fills Globals as TryLogin does, saves the
        /// credentials and loads the server list. Unlike login, only RESULT_SUCCESS counts, and
        /// every other status is shown as a duplicate-account error. TryCheckCode calls this with
        /// the email and password stored earlier by TrySendEmail.
        /// </summary>
        public static async void TryRegister(string name, string email, string password, int attempt = 0)
        {
            try
            {
                string res = null;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        // name, email and password are inserted without escaping, so they must not
                        // contain characters with meaning in a URL.
                        return await CallPOSTWebAPI(Globals.APP_SERVER_URL + _GET_REGISTER_URL + name + "&email=" + email +
                                                    "&pwd=" + password);
                    }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    Globals.responseStatus = JResponse[Globals.STR_STATUS].ToObject<int>();
                    if (Globals.responseStatus == Globals.RESULT_SUCCESS)
                    {
                        JObject dataobj = JResponse[Globals.STR_DATA].ToObject<JObject>();

                        Globals.userName = name;
                        Globals.userPassword = password;

                        Globals.userID = dataobj[Globals.STR_ID].ToObject<int>();
                        Globals.userEmail = dataobj[Globals.STR_HMAIL].ToObject<string>();
                        Globals.userLevel = dataobj[Globals.STR_HYID].ToObject<int>();
                        Globals.userExpiredDate = dataobj[Globals.STR_LASTDATE].ToObject<string>();

                        Globals.userDownAmount = dataobj[Globals.STR_OUTDATE].ToObject<int>();
                        Globals.userUpAmount = dataobj[Globals.STR_INDATE].ToObject<int>();
                        Globals.userToken = dataobj[Globals.STR_TOKEN].ToObject<string>();

                        string ipData = dataobj[Globals.STR_USERIP].ToObject<string>();
                        if (ipData != null)
                        {
                            string[] ips = ipData.Split('=');
                            if (ips.Length > 0)
                                Globals.userIP = ips[0];
                        }

                        if (dataobj[Globals.STR_TOUTDATE].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeDownAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeDownAmount = dataobj[Globals.STR_TOUTDATE].ToObject<int>();
                        }

                        if (dataobj["tindate"].Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        {
                            Globals.userRealTimeUpAmount = 0;
                        }
                        else
                        {
                            Globals.userRealTimeUpAmount = dataobj["tindate"].ToObject<int>();
                        }

                        if (dataobj[Globals.STR_NOTICE] != null)
                        {
                            JObject noticeobj = dataobj[Globals.STR_NOTICE].ToObject<JObject>();

                            Globals.noticeContentEn = noticeobj[Globals.STR_CONTENT_EN].ToObject<string>();
                            Globals.noticeContentKr = noticeobj[Globals.STR_CONTENT_KR].ToObject<string>();
                            Globals.noticeUrl = noticeobj[Globals.STR_URL].ToObject<string>();
                            Globals.noticeID = noticeobj[Globals.STR_ID].ToObject<int>();
                        }

                        RegistryTools.SaveSetting(Globals.APP_NAME, "userName", Globals.userName); 
                        RegistryTools.SaveProtectedSetting(Globals.APP_NAME, "userPassword", Globals.userPassword);
                        GetAllLocation(Globals.userName, Globals.userPassword);
                    }
                    else
                    {
                        Globals.RegisterWindow.Spinner.Visibility = System.Windows.Visibility.Hidden;
                        Globals.RegisterWindow.ShowErrorStatus(Properties.Resources.error_duplicated);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryRegister(name, email, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryRegister(name, email, password, attempt + 1);
            }
        }

        /// <summary>
        /// First step of registration: asks the server to email a verification code. The password
        /// is not sent; on success it is only kept in Globals, with the name and email, for
        /// TryRegister. The numeric 404 is compared with the JSON status field, not the HTTP
        /// status. A status matching none of the four branches leaves the register window loading.
        /// </summary>
        public static async void TrySendEmail(string name, string email, string password, int attempt = 0)
        {
            try
            {
                string res = null;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await CallPOSTWebAPI(Globals.APP_SERVER_URL + _GET_SEND_CODE_URL + name + "&email=" +
                                                   email);
                    }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    int status = JResponse[Globals.STR_STATUS].ToObject<int>();
                    if (status == Globals.RESULT_SUCCESS)
                    {
                        Globals.RegisterWindow.StopLoading();
                        Globals.userName = name;
                        Globals.userPassword = password;
                        Globals.userEmail = email;
                        Globals.RegisterWindow.GoToVerify();
                    }
                    else if (status == Globals.RESULT_FAILED)
                    {
                        Globals.RegisterWindow.StopLoading();
                        Globals.RegisterWindow.ShowErrorStatus(Properties.Resources.cant_send_email);
                    }
                    else if(status == Globals.RESULT_USER_EXIST){
                        Globals.RegisterWindow.StopLoading();
                            
                        Globals.RegisterWindow.ShowErrorStatus(Properties.Resources.error_duplicated);
                    } else if (status == 404)
                    {
                        Globals.RegisterWindow.StopLoading();
                        
                        Globals.RegisterWindow.ShowErrorStatus(Properties.Resources.error_duplicated_email);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TrySendEmail(name, email, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TrySendEmail(name, email, password, attempt + 1);
            }
        }

        /// <summary>
        /// Compares the app version with the server's. RESULT_SUCCESS sets isLowVersion and calls
        /// checkVersion with false when the server's version equals VERSION_CODE stored in the
        /// registry, and with true otherwise. With the "" default, a missing setting therefore
        /// gives true unless the server version is empty. Any other status clears isLowVersion and
        /// passes the app's own version with false.
        /// </summary>
        public static async void TryCheckVersion(int attempt = 0)
        {
            try
            {
                string res = null;
                string api = Globals.APP_SERVER_URL + _GET_CHECK_VERSION_URL + "Windows" + "&version=" + Globals.APP_VERSION; 
                using (var request =
                    System.Threading.Tasks.Task.Run(async () => { return await CallPOSTWebAPI(api); }))
                {
                    res = await request;
                }

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    int status = JResponse[Globals.STR_STATUS].ToObject<int>();
                    // Reaching this line means the current address returned parsable JSON.
                    Console.WriteLine("API => {0} works", Globals.APP_SERVER_URL);
                    if (status == Globals.RESULT_SUCCESS)
                    {
                        Globals.isLowVersion = true;
                        JObject dataobj = JResponse[Globals.STR_DATA].ToObject<JObject>();
                        string version = dataobj[Globals.STR_VERSION].ToObject<string>();
                        string oldversion = (string)RegistryTools.GetSetting(Globals.APP_NAME, "VERSION_CODE", "");
                        if (oldversion.Equals(version))
                        {
                            Globals.SplashWindow.checkVersion(false, version);
                        }
                        else
                        {
                            Globals.SplashWindow.checkVersion(true, version);
                        }
                    }
                    else
                    {
                        Globals.isLowVersion = false;
                        Globals.SplashWindow.checkVersion(false, Globals.APP_VERSION);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckVersion(attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckVersion(attempt + 1);
            }
        }

        /// <summary>
        /// Moves APP_SERVER_URL to the next backup address: 1 to 2, 2 to 3, 3 to 4, 4 to 5 and 5
        /// back to 1. Any other value, such as a starting address outside the list, goes to 1. With
        /// tryAgain's limit, a call starting outside the list runs against that address and then
        /// backups 1 to 4, while a call starting on backup 3 uses 3, 4, 5, 1 and 2. The field is
        /// shared, so every failing call advances it, including calls running at the same time.
        /// </summary>
        private static void setApiURL()
        {
            // A switch on strings needs constant case labels, so the BACKUP_SERVER_URL values must
            // be const.
            switch (Globals.APP_SERVER_URL)
            {
                case Globals.BACKUP_SERVER_URL1:
                    Console.WriteLine("API => {0} doesn't work", Globals.BACKUP_SERVER_URL1);
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL2;
                    break;
                case Globals.BACKUP_SERVER_URL2:
                    Console.WriteLine("API => {0} doesn't work", Globals.BACKUP_SERVER_URL2);
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL3;
                    break;
                case Globals.BACKUP_SERVER_URL3:
                    Console.WriteLine("API => {0} doesn't work", Globals.BACKUP_SERVER_URL3);
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL4;
                    break;
                case Globals.BACKUP_SERVER_URL4:
                    Console.WriteLine("API => {0} doesn't work", Globals.BACKUP_SERVER_URL4);
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL5;
                    break;
                case Globals.BACKUP_SERVER_URL5:
                    Console.WriteLine("API => {0} doesn't work", Globals.BACKUP_SERVER_URL5);
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL1;
                    break;
                default:
                    Globals.APP_SERVER_URL = Globals.BACKUP_SERVER_URL1;
                    break;
            }
        }

        /// <summary>
        /// A failed call is tried again once on each of the five backend addresses; after that the
        /// page that waits for it stops loading.
        /// </summary>
        private static bool tryAgain(int attempt)
        {
            // attempt 0 to 3 returns true, so a method runs at most five times counting the first
            // call. The failure with attempt 4 calls ShowError.
            if (attempt < 4)
                return true;
            ShowError();
            return false;
        }


        /// <summary>
        /// Sends the emailed code for checking. On success it registers with the email and password
        /// that TrySendEmail stored in Globals, so TrySendEmail must succeed first.
        /// RESULT_USER_EXIST is shown here as the code-time error. Statuses matching no branch
        /// leave the verify window loading.
        /// </summary>
        public static async void TryCheckCode(string code, string name, int attempt = 0)
        {
            try
            {
                string res = null;
                using (var request =
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await CallPOSTWebAPI(Globals.APP_SERVER_URL + _GET_CHECK_CODE_URL + name + "&code=" +
                                                    code);
                    }))
                    res = await request;

                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    int status = JResponse[Globals.STR_STATUS].ToObject<int>();
                    if (status == Globals.RESULT_SUCCESS)
                    {
                        TryRegister(name, Globals.userEmail, Globals.userPassword);
                    }
                    else if (status == Globals.RESULT_FAILED)
                    {
                        Globals.VerifyEmailWindow.StopLoading();
                        Globals.VerifyEmailWindow.ShowNoticeDialog(Properties.Resources.error_code);
                    }
                    else if(status == Globals.RESULT_USER_EXIST){
                        Globals.VerifyEmailWindow.StopLoading();
                        
                        Globals.VerifyEmailWindow.ShowNoticeDialog(Properties.Resources.error_code_time);
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckCode(code, name, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    TryCheckCode(code, name, attempt + 1);
            }
        }



        /// <summary>
        /// Rebuilds ServerLocations with an auto entry first, then one entry per server whose
        /// protocol is one of the six supported. It writes OpenVPN configs to TempPath, starts
        /// TestPing and moves the splash, login or verify page to the main window. The list is
        /// cleared at the start of every attempt, so retries do not duplicate entries. A
        /// non-success status leaves only the auto entry and no navigation happens.
        /// </summary>
        public static async void GetAllLocation(string username, string password, int attempt = 0)
        {
            Globals.ServerLocations.Clear();
            // The auto entry has ID 0 and IsAuto 0, so TestPing skips it, and a line_id of 0 in
            // TryCheckFirstVpnConnected selects it.
            LocationData auto = new LocationData()
            {
                LocationID = 0,
                LocationName = Properties.Resources.auto_server,
                LocationIP = "",
                Protocol = "",
                FlagURL = "kr_flag.png",
                FlagURL2 = "kr_flag.png",
                LocationLevel = 1,
                IsAuto = 0,
            };
            Globals.ServerLocations.Add(auto);
            try
            {
                string res = null;
                // Example shape: user "u1" gives "u1_", then the platform constant, "_" and the
                // install time.
                string app_id = username + "_" + Globals.PLATFORM_WINDOWS + "_" + Globals.INSTALL_TIME;
                string serverurl = Globals.APP_SERVER_URL + _GET_SERVER_URL + username + "&password=" + password + "&app_version=" + 
                    Globals.APP_VERSION + "&app_id=" + app_id + "&os=Windows";
                using (var request =
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await CallPOSTWebAPI(serverurl);
                    }))
                    res = await request;
                if (!res.Contains(_Exception_Prefix))
                {
                    var JResponse = JObject.Parse(res);
                    if (JResponse[Globals.STR_STATUS].ToObject<int>() == Globals.RESULT_SUCCESS)
                    {
                        var dataArrayObj = JResponse[Globals.STR_DATA].ToObject<JArray>();

                        foreach (var dataobj in dataArrayObj)
                        {
                            JObject serverobj = JObject.Parse(dataobj.ToString());

                            int id = serverobj[Globals.STR_ID].ToObject<int>();
                            string ipName = serverobj[Globals.STR_IPNAME].ToObject<string>();
                            string ip = serverobj[Globals.STR_IP].ToObject<string>();
                            int hyid = serverobj[Globals.STR_HYID].ToObject<int>();
                            string protocol = serverobj[Globals.STR_PROTOCOL].ToObject<string>();
                            string country = serverobj[Globals.STR_COUNTRY].ToObject<string>();
                            string config = serverobj[Globals.STR_CONFIG].ToObject<string>();
                            int port = serverobj[Globals.STR_PORT].ToObject<int>();
                            // is_auto, tcp, port and the other keys are required; a missing one
                            // throws and the whole list is reloaded on the next attempt.
                            int is_auto = serverobj["is_auto"].ToObject<int>();
                            string tcp = serverobj["tcp"].ToObject<string>();

                            if (protocol.Equals(Globals.PROTOCOL_OPENVPN))
                            {
                                if (!File.Exists(Path.Combine(Globals.TempPath, id + ".ovpn")))
                                {
                                    File.Create(Path.Combine(Globals.TempPath, id + ".ovpn")).Dispose();
                                }

                                File.WriteAllText(Path.Combine(Globals.TempPath, id + ".ovpn"), config);
                            }

                            // Entries with any other protocol are dropped; an OpenVPN entry's
                            // config file is still written above before this test.
                            if (protocol.Equals(Globals.PROTOCOL_IKEV2) || 
                                protocol.Equals(Globals.PROTOCOL_PPTP) ||
                                protocol.Equals(Globals.PROTOCOL_SSTP) ||
                                protocol.Equals(Globals.PROTOCOL_OPENVPN) ||
                                protocol.Equals(Globals.PROTOCOL_V2RAY) ||
                                protocol.Equals(Globals.PROTOCOL_L2TP)
                                )
                            {

                                LocationData locationData = new LocationData()
                                {
                                        LocationID = id,
                                        LocationName = ipName,
                                        V2Port = port,
                                        LocationIP = ip,
                                        Protocol = protocol,
                            V2Config = config,
                                        IsAuto = is_auto,
                                        FlagURL = country.Substring(0, 2) + "_flag.png",
                                        FlagURL2 = (country.Length > 2 ? country.Substring(2, 2) : country) + "_flag.png",
                                        LocationLevel = hyid,
                                        Tcp = tcp
                                };
                                Globals.ServerLocations.Add(locationData);
                            }
                        }
                        // TestPing is async void, so it returns at its first await. Navigation
                        // below can run while pings continue, and OptLocation may still be unset
                        // when the main page appears.
                        TestPing();

                        if (Globals.PAGE_CURRENT == Globals.PAGE_SPLASH)
                        {
                            Globals.SplashWindow.GoToMain();
                        }
                        else if (Globals.PAGE_CURRENT == Globals.PAGE_LOGIN)
                        {
                            Globals.LoginWindow.GoToMain();
                        }
                        else if (Globals.PAGE_CURRENT == Globals.PAGE_VERIFY_EMAIL)
                        {
                            Globals.VerifyEmailWindow.GoToMain();
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    GetAllLocation(username, password, attempt + 1);
            } catch (Exception exc)
            {
                setApiURL();
                if (tryAgain(attempt))
                    GetAllLocation(username, password, attempt + 1);
            }
        }

        /// <summary>
        /// Pings the servers one after another, each with a 1000 ms timeout, and records the lowest
        /// round trip in Globals.OptLocation for TryCheckConnect. Entries whose FlagURL contains
        /// "cn" or whose IsAuto is not 1 are not pinged; they get the 100000 value meaning no
        /// result and a blank TestResult. For example, round trips of 80, 35 and 50 ms make the 35
        /// ms entry OptLocation. OptLocation is not reset first, so if nothing answers, an earlier
        /// value stays.
        /// </summary>
        private static async void TestPing()
        {
            double optPingTime = 100000;
            for (int i = 0; i < Globals.ServerLocations.Count; i++)
            {
                if (Globals.ServerLocations[i].FlagURL.Contains("cn") || Globals.ServerLocations[i].IsAuto != 1)
                {
                    Globals.ServerLocations[i].Ping = 100000;
                    Globals.ServerLocations[i].TestResult = "";
                }
                else
                {
                    // The lambda reads i, but each task is awaited before the loop advances, so it
                    // always sees the current index.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            System.Net.NetworkInformation.PingReply reply;
                            using (System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping())
                                reply = myPing.Send(Globals.ServerLocations[i].LocationIP, 1000);
                            if (reply != null)
                            {
                                // A failed ping (timeout or unreachable host) reports a
                                // RoundtripTime of 0, so 0 is treated as unreachable.
                                if (reply.RoundtripTime == 0)
                                {
                                    Globals.ServerLocations[i].Ping = 100000;
                                    Globals.ServerLocations[i].TestResult = "Not reachable";
                                }
                                else
                                {
                                    Globals.ServerLocations[i].Ping = reply.RoundtripTime;
                                    Globals.ServerLocations[i].TestResult = reply.RoundtripTime + "ms";
                                    if (reply.RoundtripTime < optPingTime)
                                    {
                                        optPingTime = reply.RoundtripTime;
                                        Globals.OptLocation = Globals.ServerLocations[i];
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from Ping.Send, such as an unresolvable or empty address,
                            // mark only this entry as unreachable and do not stop the loop.
                            Globals.ServerLocations[i].Ping = 100000;
                            Globals.ServerLocations[i].TestResult = "Not reachable";
                            Console.WriteLine(e.ToString());
                        }
                    });
                }
            }
            // Blocks the thread running the continuation for 100 ms after the last ping.
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Stops the spinner on the splash, login, register or verify page, whichever is current.
        /// On any other page nothing happens. tryAgain calls this once the retries run out.
        /// </summary>
        public static void ShowError()
        {
            if(Globals.PAGE_CURRENT == Globals.PAGE_SPLASH)
            {
                Globals.SplashWindow.StopLoading();
            }else if(Globals.PAGE_CURRENT == Globals.PAGE_LOGIN)
            {
                Globals.LoginWindow.StopLoading();
            }else if(Globals.PAGE_CURRENT == Globals.PAGE_REGISTER)
            {
                Globals.RegisterWindow.StopLoading();
            }else if(Globals.PAGE_CURRENT == Globals.PAGE_VERIFY_EMAIL)
            {
                Globals.VerifyEmailWindow.StopLoading();
            }
        }

        /// <summary>
        /// A shared static list that GetFlag searches; this class never adds to it.
        /// </summary>
        readonly static List<LocationData> Locations = new List<LocationData>();
        /// <summary>
        /// Read-only view of the same static list, identical for every instance.
        /// </summary>
        public IReadOnlyList<LocationData> LocationsList => Locations;

        /// <summary>
        /// Returns a copy of ImageData from the first entry whose FlagURL equals flagURL exactly,
        /// or null when none matches. Clone gives a separate, modifiable copy, so callers cannot
        /// change the stored image. The as cast yields null if the stored image is not a
        /// BitmapImage.
        /// </summary>
        public static BitmapImage GetFlag(string flagURL)
        {
            foreach (LocationData data in Locations)
            {
                if (data.FlagURL == flagURL)
                    return data.ImageData.Clone() as BitmapImage;
            }
            return null;
        }
    }
}
