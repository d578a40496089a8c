/*
 * Checks that MiddlewareClient builds request URIs the same way with or without a trailing slash
 * on the base address.
 */
using System.Collections.Generic;
using System.Net.Http;
using Service.Middleware;
using Xunit;

namespace Kiosk.Tests
{
    public class MiddlewareClientRequestTests
    {
        [Theory]
        [InlineData("http://127.0.0.1:5080")]
        [InlineData("http://127.0.0.1:5080/")]
        public void GetClientRequestAddsVersionAndEscapedQueryToTheAction(string baseUri)
        {
            var client = new MiddlewareClient(baseUri, "key");

            var request = client.GetClientRequest(HttpMethod.Get, "api/productimage/KIOSK 1", new Dictionary<string, string> { { "productCode", "A&B=1" } });

            Assert.Equal(HttpMethod.Get, request.Method);
            // The space becomes %20 in the path, api-version=3.1 comes first, and "A&B=1" is
            // escaped to A%26B%3D1 so it stays one value.
            Assert.Equal("http://127.0.0.1:5080/api/productimage/KIOSK%201?api-version=3.1&productCode=A%26B%3D1", request.RequestUri.AbsoluteUri);
        }
    }
}
