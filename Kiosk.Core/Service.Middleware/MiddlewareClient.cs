/*
 * Wraps the kiosk's middleware REST API in blocking calls, one method per endpoint, each turning
 * the response into a DTO, a list or a flag instead of throwing. Every call starts with
 * GetClientRequest, which builds the shared HttpClient on first use, sets static
 * ServicePointManager options and forms the address from the normalized base, the action and an
 * api-version query pair. Most calls then add the x-api-key header and skip the request when no
 * key is stored. They send through the caller's HttpClient or the shared one and wait
 * synchronously on each task. In most methods a 401 raises Unauthorized, other failures are
 * logged, and any exception is caught and logged as a warning so the method returns its default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using NLog;
using Service.Middleware.Model;
using Newtonsoft.Json;

namespace Service.Middleware
{
    /// <summary>
    /// Holds one base address and one key per instance. Endpoint methods take an optional
    /// HttpClient so a caller can supply its own; a null argument falls back to the instance's
    /// client, which is created on first use.
    /// </summary>
    public class MiddlewareClient
    {
        /// <summary>
        /// Shared by all instances. Non-401 HTTP failures are logged at Error and caught exceptions
        /// at Warn, while a 401 and a missing key leave no entry here.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised synchronously on the calling thread, with this client as sender and empty args,
        /// when a keyed call other than GetPromotions gets a 401. The call still returns its
        /// default value, so any reaction to a rejected key belongs in the handlers.
        /// </summary>
        public event EventHandler Unauthorized;

        /// <summary>
        /// Base address, stored with a trailing slash so actions such as "api/ping/K1" are appended
        /// as further path segments.
        /// </summary>
        private string uri;
        /// <summary>
        /// Value sent as x-api-key. If it is null or empty, GetApiKey reports false and the keyed
        /// methods send nothing.
        /// </summary>
        private string apiKey;
        /// <summary>
        /// Created on the first GetClientRequest call and reused afterwards. It stays null until
        /// then, so methods that fall back to it must build their request first.
        /// </summary>
        private HttpClient client;

        // this client is not thread safe.
        public MiddlewareClient(string uri, string apiKey)
        {
            this.uri = uri;
            // Example: a base ending in "mw" becomes "mw/", so "api/sales/K1" later yields
            // "mw/api/sales/K1"; a base that already ends in "/" is kept as it is. A null uri
            // throws here from EndsWith.
            if (!uri.EndsWith("/")) this.uri += "/";
            // Stored as given and not checked, so an empty key is only noticed when a call reaches
            // GetApiKey.
            this.apiKey = apiKey;
        }

        [Conditional("DEBUG")]
        public void DebugIgnoreSslCert()
        {
            ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) => { return true; };
        }

        /// <summary>
        /// Builds the request for one endpoint and, on first use, the shared client. It adds no
        /// headers or content; callers attach those afterwards. Keyed and unkeyed methods both go
        /// through it, so its settings apply to every call made by this class.
        /// </summary>
        public HttpRequestMessage GetClientRequest(HttpMethod method, string action, Dictionary<string, string> queryString = null)
        {
            // Runs once per instance. The settings set inside are static on ServicePointManager
            // and so are shared by the whole process, not just this client.
            if (client == null)
            {
                // Replaces the allowed protocol set with TLS 1.2 alone rather than adding to it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // 60000 ms: cached DNS answers are refreshed after one minute.
                ServicePointManager.DnsRefreshTimeout = (int)TimeSpan.FromMinutes(1.0).TotalMilliseconds;

                // The handler accepts gzip or deflate responses and unpacks them transparently, so
                // ReadAsStringAsync later sees plain text.
                client = new HttpClient(new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                });
            }

            // Every request carries api-version=3.1, whatever the endpoint.
            Dictionary<string, string> nameValueCollection = new Dictionary<string, string>() { { "api-version", "3.1" } };
            // ToDictionary rejects duplicate keys, so a caller that also passes an api-version key
            // gets an ArgumentException. The callers' catch blocks then log it.
            if (queryString != null)
                nameValueCollection = nameValueCollection.Concat(queryString).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


            // Joins base, action and the ToQueryString result with no separator added here. An
            // action that starts with "/" would produce a double slash, and text that is not a
            // valid absolute URI makes the Uri constructor throw.
            Uri uri = new Uri(this.uri + action + Ui.Kiosk.NetworkTester.ToQueryString(nameValueCollection));
            var request = new HttpRequestMessage(method, uri);

            // Gives pooled connections to this host a one-minute lease, after which they are
            // closed and reopened and can pick up DNS changes. It is set on every request, not
            // only the first.
            ServicePointManager.FindServicePoint(uri).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1.0).TotalMilliseconds;

            return request;
        }

        /// <summary>
        /// Try-pattern accessor: gives the stored key and true, or string.Empty and false when none
        /// is set. Every keyed method checks it after building the request, so a missing key ends
        /// the call with its default result and no log entry.
        /// </summary>
        public bool GetApiKey(out string apiKey)
        {
            bool retval = false;
            apiKey = string.Empty;
            if (!string.IsNullOrEmpty(this.apiKey))
            {
                apiKey = this.apiKey;
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Fetches the product list: all products when equipmentName is null or empty, otherwise
        /// those for that equipment. Returns null on a missing key, a failed status or an
        /// exception, unlike the list methods that start from an empty list.
        /// </summary>
        public List<ProductDTO> GetProducts(HttpClient httpClient, string equipmentName = null)
        {
            List<ProductDTO> retval = null;
            try
            {
                // Example: null gives "api/products", while "K1" gives "api/products/K1".
                string action = string.IsNullOrEmpty(equipmentName) ? "api/products" : $"api/products/{equipmentName}";

                // Called before the client fallback below because, on the first call, this is what
                // creates this.client.
                using var request = GetClientRequest(HttpMethod.Get, action);

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    // Reassigning the parameter only changes the local copy; the caller's variable
                    // is untouched.
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    // ResponseContentRead buffers the whole body before the task completes, and
                    // Wait blocks this thread. Network errors, cancellation and the client's
                    // timeout surface as an AggregateException that the catch below handles.
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    // Disposed when the method's scope ends, after the body has been read.
                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();                        
                        task2.Wait();

                        // A JSON null body deserializes to null, so even a success can return
                        // null; malformed JSON throws and is logged as a warning.
                        retval = JsonConvert.DeserializeObject<List<ProductDTO>>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 is not logged; only subscribers hear about it.
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetProducts Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything, including the AggregateException from Wait and JSON errors,
                // so no exception leaves this method.
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Fetches planogram slots for one equipment. It starts from an empty list, and a null or
        /// empty equipmentName returns that empty list without sending a request.
        /// </summary>
        public List<PlanogramSlotDTO> GetPlanograms(HttpClient httpClient, string equipmentName = null)
        {
            List<PlanogramSlotDTO> retval = new List<PlanogramSlotDTO>();
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Get, $"api/planogram/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;

                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            // Overwrites the empty default; a JSON null body replaces it with
                            // null.
                            retval = JsonConvert.DeserializeObject<List<PlanogramSlotDTO>>(task2.Result);
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The empty list is returned after notifying subscribers.
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"GetPlanograms Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Same flow as GetPlanograms against the displayograms route: an empty list by default,
        /// and no request without an equipment name.
        /// </summary>
        public List<DisplayogramDTO> GetDisplayograms(HttpClient httpClient, string equipmentName = null)
        {
            List<DisplayogramDTO> retval = new List<DisplayogramDTO>();
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Get, $"api/displayograms/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;

                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            // A JSON null body turns the empty default into null.
                            retval = JsonConvert.DeserializeObject<List<DisplayogramDTO>>(task2.Result);
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"GetPlanograms Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Fetches one image record chosen by productCode and imageType, which are sent as query
        /// pairs next to api-version. Returns null on any failure.
        /// </summary>
        public ProductImageDTO GetProductImage(HttpClient httpClient, string equipmentName, string productCode, string imageType)
        {
            ProductImageDTO retval = null;
            try
            {
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                // Add rejects duplicate keys, but these two keys are fixed and distinct. A null
                // code or type is allowed as a value and handed on to ToQueryString unchanged.
                queryString.Add("productCode", productCode);
                queryString.Add("imageType", imageType);

                // The equipment name goes in the path and is not checked, so a null name yields a
                // path ending in "productimage/".
                using var request = GetClientRequest(HttpMethod.Get, $"api/productimage/{equipmentName}", queryString);

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        retval = JsonConvert.DeserializeObject<ProductImageDTO>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetProductImage Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                // The null default is returned after the warning.
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Fetches all image records for one equipment, starting from an empty list. A null
        /// equipmentName is not guarded here and requests "api/productImages/" with nothing after
        /// the slash.
        /// </summary>
        public List<ProductImageDTO> GetProductImages(HttpClient httpClient, string equipmentName = null)
        {
            List<ProductImageDTO> retval = new List<ProductImageDTO>();
            try
            {
                using var request = GetClientRequest(HttpMethod.Get, $"api/productImages/{equipmentName}");

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        // A JSON null body turns the empty default into null.
                        retval = JsonConvert.DeserializeObject<List<ProductImageDTO>>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetProductImages Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Fetches promotions. Unlike the other methods it takes no HttpClient and always sends
        /// through this.client, which is non-null by then because the next step creates it when
        /// missing.
        /// </summary>
        public List<PromotionDTO> GetPromotions(string equipmentName = null)
        {
            List<PromotionDTO> retVal = new List<PromotionDTO>();
            try
            {
                using var request = GetClientRequest(HttpMethod.Get, $"api/Promotions/{equipmentName}");

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);

                    // Uses this.client only, so a caller cannot route this call through another
                    // HttpClient.
                    var task = this.client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        retVal = JsonConvert.DeserializeObject<List<PromotionDTO>>(task2.Result);
                    }
                    else
                    {
                        // A 401 lands here as an ordinary error log; this method does not raise
                        // Unauthorized.
                        logger.Error($"GetPromotions Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Reachability check that sends no api key. Returns true only for a 2xx whose body is PONG
        /// in any letter case; every other outcome, including a non-2xx status, is caught, logged
        /// as a warning and gives false.
        /// </summary>
        public bool Ping(HttpClient httpClient, string equipmentName)
        {
            try
            {
                using var request = GetClientRequest(HttpMethod.Get, $"api/ping/{equipmentName}");
                if (httpClient == null)
                {
                    httpClient = this.client;
                }
                var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                task.Wait();

                using var response = task.Result;

                // Throws HttpRequestException for any non-2xx status, so a 401 goes to the catch
                // and never raises Unauthorized.
                response.EnsureSuccessStatusCode();

                var task2 = response.Content.ReadAsStringAsync();
                task2.Wait();

                // The match is exact apart from case: a body of pong passes, but a JSON-quoted
                // "PONG" or one with a trailing newline does not.
                if (string.Equals(task2.Result, "PONG", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return false;
        }

        /// <summary>
        /// Uploads a batch of sales for one equipment as a JSON array in the POST body. Returns
        /// true only when the server answers 2xx with the body true; a missing name or key returns
        /// false without a request.
        /// </summary>
        public bool PostSales(HttpClient httpClient, string equipmentName, List<SaleDTO> sales)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/sales/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        // An empty list is sent as [] and a null list as null; empty batches are
                        // not skipped.
                        string json = JsonConvert.SerializeObject(sales);
                        // Sets Content-Type to application/json with a utf-8 charset.
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            // Example: a 200 with body True returns true, while a 200 with body ok
                            // or an empty body returns false with no log entry. So false here
                            // means not confirmed, not necessarily rejected.
                            if (string.Equals(task2.Result, "true", StringComparison.CurrentCultureIgnoreCase))
                            {
                                retVal = true;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"PostSales Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Serialization errors from SerializeObject are caught here too, and the method
                // returns false.
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Same flow and success rule as PostSales, for reload records on the reloads route.
        /// </summary>
        public bool PostReloads(HttpClient httpClient, string equipmentName, List<ReloadDTO> reloads)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/reloads/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        string json = JsonConvert.SerializeObject(reloads);
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            // Only a body of true in any letter case confirms the upload; any
                            // other 2xx body gives false silently.
                            if (string.Equals(task2.Result, "true", StringComparison.CurrentCultureIgnoreCase))
                            {
                                retVal = true;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"PostReloads Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Posts one collection object, not a list, on the cash route. Success again needs a 2xx
        /// with body true.
        /// </summary>
        public bool PostCashCollection(HttpClient httpClient, string equipmentName, CollectionDTO collections)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/cash/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        // A null collections argument is sent as the JSON literal null.
                        string json = JsonConvert.SerializeObject(collections);
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            if (string.Equals(task2.Result, "true", StringComparison.CurrentCultureIgnoreCase))
                            {
                                retVal = true;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"PostCashCollection Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Heartbeat for one equipment. On a 2xx the raw body is handed back as responseCommand and
        /// true is returned; otherwise responseCommand stays empty and the result is false.
        /// </summary>
        public bool Heartbeat(HttpClient httpClient, string equipmentName, out string responseCommand, string subComponentIpAddress = "")
        {
            bool retVal = false;
            // Assigned first so the out value is defined on every early exit and when an exception
            // is caught.
            responseCommand = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Get, $"api/Heartbeat/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        // The header is only sent when a sub-component address is given; the
                        // default empty string leaves it out.
                        if (!string.IsNullOrEmpty(subComponentIpAddress))
                        {
                            request.Headers.Add("subcomponentIpAddress", subComponentIpAddress);
                        }
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var task2 = response.Content.ReadAsStringAsync();
                            task2.Wait();

                            // The body is neither parsed nor trimmed, so an empty 2xx body still
                            // returns true with an empty command.
                            responseCommand = task2.Result;
                            retVal = true;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"Heartbeat Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // responseCommand keeps string.Empty, or the body if the exception came after it
                // was set.
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Convenience overload that discards the returned command and keeps only the success flag.
        /// </summary>
        public bool Heartbeat(HttpClient httpClient, string equipmentName, string subComponentIpAddress)
        {
            return Heartbeat(httpClient, equipmentName, out _, subComponentIpAddress);
        }

        /// <summary>
        /// Registers with the middleware. It sends provisionRequest as JSON and is the only POST
        /// here that runs without an api key check or header. Returns the server's response, or
        /// null on failure, on an empty body or on an exception.
        /// </summary>
        public ProvisionResponseDTO PostProvision(HttpClient httpClient, ProvisionRequestDTO provisionRequest)
        {
            ProvisionResponseDTO retval = null;

            try
            {
                using var request = GetClientRequest(HttpMethod.Post, $"api/Provision");

                string json = JsonConvert.SerializeObject(provisionRequest);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                if (httpClient == null)
                {
                    // Reached with client already built, since GetClientRequest ran first.
                    httpClient = client;
                }

                var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                task.Wait();

                using var response = task.Result;
                if (response.IsSuccessStatusCode)
                {
                    var task2 = response.Content.ReadAsStringAsync();
                    task2.Wait();

                    var responseString = task2.Result;
                    // An empty 2xx body leaves the result null rather than being deserialized.
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        retval = JsonConvert.DeserializeObject<ProvisionResponseDTO>(responseString);
                    }
                }
                else
                {
                    // Identifies the request by its tag. This branch also covers a 401, because
                    // this method does not raise Unauthorized.
                    logger.Error($"MetadataUpdate Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {provisionRequest.tag}");
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retval;
        }

        /// <summary>
        /// Posts equipment metadata. Success is decided by the status code alone, and the response
        /// body is never read.
        /// </summary>
        public bool MetadataUpdate(HttpClient httpClient, string equipmentName, MetadataDTO equipment)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/MetadataUpdate/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        // A null equipment argument is sent as the JSON literal null.
                        string json = JsonConvert.SerializeObject(equipment);
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            retVal = true;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"MetadataUpdate Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Fetches weather data for one equipment. A 2xx with an empty body gives null, as does any
        /// failure.
        /// </summary>
        public WeatherDTO GetWeather(HttpClient httpClient, string equipmentName)
        {
            WeatherDTO retval = null;
            try
            {
                using var request = GetClientRequest(HttpMethod.Get, $"api/weather/{equipmentName}");

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        var result = task2.Result;
                        // Deserialization is skipped for an empty body, leaving retval null.
                        if (!string.IsNullOrEmpty(result))
                        {
                            retval = JsonConvert.DeserializeObject<WeatherDTO>(result);
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetWeather Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            return retval;
        }

        /// <summary>
        /// Posts message records. As in MetadataUpdate, any 2xx counts as success and the body is
        /// ignored.
        /// </summary>
        public bool PostMessages(HttpClient httpClient, string equipmentName, List<MessageDTO> alerts)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/messages/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        // An empty list is still sent, as [].
                        string json = JsonConvert.SerializeObject(alerts);
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            retVal = true;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"PostMessages Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Posts event records with the same status-only success rule as PostMessages.
        /// </summary>
        public bool PostEvents(HttpClient httpClient, string equipmentName, List<EventDTO> events)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    using var request = GetClientRequest(HttpMethod.Post, $"api/events/{equipmentName}");

                    string apiKey;
                    if (GetApiKey(out apiKey))
                    {
                        request.Headers.Add("x-api-key", apiKey);

                        string json = JsonConvert.SerializeObject(events);
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        if (httpClient == null)
                        {
                            httpClient = this.client;
                        }
                        var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        task.Wait();

                        using var response = task.Result;
                        if (response.IsSuccessStatusCode)
                        {
                            retVal = true;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Unauthorized?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            logger.Error($"PostEvents Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Fetches advertisements, starting from null. A null result means the list could not be
        /// obtained or the server sent JSON null, while an empty list means the server returned one
        /// with no entries.
        /// </summary>
        public List<AdvertisementDTO> GetAdvertisements(HttpClient httpClient, string equipmentName)
        {
            List<AdvertisementDTO> retVal = null;
            try
            {
                // equipmentName is not checked, so null yields the bare "api/advertisements/"
                // route.
                using var request = GetClientRequest(HttpMethod.Get, $"api/advertisements/{equipmentName}");

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        retVal = JsonConvert.DeserializeObject<List<AdvertisementDTO>>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetAdvertisements Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Fetches one data file record. The identifier travels as the dataFileGuid query pair
        /// rather than in the path.
        /// </summary>
        public DataFileDTO GetFile(HttpClient httpClient, string equipmentName, string dataFileId)
        {
            DataFileDTO retVal = null;
            try
            {
                // dataFileId is passed as given; its format is not checked before the request.
                Dictionary<string, string> queryString = new Dictionary<string, string>()
                {
                    { "dataFileGuid", dataFileId }
                };

                using var request = GetClientRequest(HttpMethod.Get, $"api/DataFile/{equipmentName}", queryString);

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        // A JSON null body also leaves the result null.
                        retVal = JsonConvert.DeserializeObject<DataFileDTO>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetFile Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed body, returns null after this warning.
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }

        /// <summary>
        /// Fetches network usage statistics for one equipment. Like GetAdvertisements, it returns
        /// null on any failure.
        /// </summary>
        public List<StatsDTO> GetNetworkUsage(HttpClient httpClient, string equipmentName)
        {
            List<StatsDTO> retVal = null;
            try
            {                
                using var request = GetClientRequest(HttpMethod.Get, $"api/networkusage/{equipmentName}");

                string apiKey;
                if (GetApiKey(out apiKey))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    if (httpClient == null)
                    {
                        httpClient = this.client;
                    }
                    var task = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    task.Wait();

                    using var response = task.Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var task2 = response.Content.ReadAsStringAsync();
                        task2.Wait();

                        // A JSON null body also yields null, the same as a failed call.
                        retVal = JsonConvert.DeserializeObject<List<StatsDTO>>(task2.Result);
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Unauthorized?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        logger.Error($"GetAdvertisements Error: Server responded with ({response.StatusCode}){response.ReasonPhrase} for {equipmentName}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }

            return retVal;
        }
    }
}
