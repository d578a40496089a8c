/*
 * Checks whether an HTTP endpoint responds, using one lazily created HttpClient shared by all
 * calls. Ping builds its request through GetClientRequest, and that call has to come before the
 * client is used, because it is where the client and the process-wide ServicePointManager settings
 * are first set up. Failures are reported by URL in a dictionary the caller supplies, and the
 * result is a plain boolean.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ui.Kiosk
{
	public static class NetworkTester
	{
		private static HttpClient client;

		/// <summary>
		/// Extension method that percent-escapes keys and values. For example, {a: "1 2", b: "x"}
		/// gives "?a=1%202&amp;b=x", and an empty dictionary gives an empty string.
		/// </summary>
		public static string ToQueryString(this Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;

			foreach (KeyValuePair<string, string> pair in parameters)
			{
				if (!first)
				{
					sb.Append("&");
				}
				else
				{
					sb.Append("?");
				}

				sb.AppendFormat("{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value));

				first = false;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Blocks on the send, so the caller's thread waits for the full response. A 200 or 403
		/// counts as reachable. Any other status returns false and adds nothing to errorMessage.
		/// </summary>
		public static bool Ping(string url, string endUrl, Dictionary<string, string> queryString, Dictionary<string, string> errorMessage)
		{
			bool pingResult = false;
			try
			{
				HttpRequestMessage request = GetClientRequest(HttpMethod.Get, url, endUrl, queryString);
				Task<HttpResponseMessage> task = client.SendAsync(request, HttpCompletionOption.ResponseContentRead);

				task.Wait();
				HttpResponseMessage response = task.Result;

				if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Forbidden)
				{
					pingResult = true;
				}
			}
			catch (Exception ex)
			{
				// Wait wraps failures in AggregateException, so the transport's own message is
				// usually found on the inner exception.
				if (ex.InnerException?.Message != null)
				{
					errorMessage.Add(url, ex.InnerException.Message);
				}
				else
				{
					errorMessage[url] = "An error occured";
				}
			}

			return pingResult;
		}

		public static HttpRequestMessage GetClientRequest(HttpMethod method, String uri, String action, Dictionary<string, string> queryString)
		{
			Uri basicUri;
			string qs = string.Empty;

			if (queryString != null)
			{
				qs = ToQueryString(queryString);
			}

			if (client == null)
			{
				// Set once, before the client's first request, and it applies to every connection
				// in the process.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				ServicePointManager.DnsRefreshTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
				client = new HttpClient(new HttpClientHandler
				{
					AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
				});
			}

			basicUri = new Uri(uri + action + qs);
			HttpRequestMessage request = new HttpRequestMessage(method, basicUri);
			ServicePoint sp = ServicePointManager.FindServicePoint(basicUri);
			// Pooled connections to this endpoint are reused for at most 20000 ms, so DNS results
			// refreshed every 60000 ms reach new connections.
			sp.ConnectionLeaseTimeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds;
			return request;
		}
	}
}
