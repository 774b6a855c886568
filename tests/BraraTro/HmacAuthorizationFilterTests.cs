/*
 * Signs a PUT request with a client Hmac, builds the HmacAuthDocument the server side would see,
 * and runs HmacAuthorizationFilter on it directly. Only the client's secret and the signing time
 * vary between cases, while the server always knows Identity with Secret. Acceptance shows as a
 * succeeded context, and rejection as a BadHmacException.
 */
using BraraTro.Exceptions.ExceptionClasses;
using BraraTro.Utils;
using BraraTro.Utils.AuthorizationFilters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    public class HmacAuthorizationFilterTests
    {
        private const string Identity = "tests";
        private const string Secret = "tests-secret";

        [Theory]
        [InlineData(Secret, 0, true)]
        [InlineData("not-the-secret", 0, false)]
        [InlineData(Secret, -700, false)]
        public async Task SignedRequest_IsAcceptedOnlyWithTheKeyWithinTenMinutes(string clientSecret, int secondsOff, bool accepted)
        {
            Uri uri = new Uri("http://127.0.0.1:5000/accessidentifiers?x=1");
            string body = "[\"AI-1\"]";
            int requestTime = DateTime.UtcNow.UnixTimestamp() + secondsOff;
            // Body, URI, time and method here match the document below, so a mismatch can come
            // only from the key or the time.
            string signature = CreateHmac(clientSecret).GenerateHmac(body, uri, requestTime, "PUT");
            HmacContext serverKeys = new HmacContext { hmacIdentitys = new Dictionary<string, string> { { Identity, Secret } } };
            HmacAuthorizationFilter filter = new HmacAuthorizationFilter(Options.Create(serverKeys), CreateHmac(Secret), NullLogger<HmacAuthorizationFilter>.Instance);
            HmacAuthDocument document = new HmacAuthDocument { Authorization = Identity + ":" + signature, Body = body, Method = "PUT", RequestDateTime = requestTime, uri = uri };
            ValidHmacRequirement requirement = new ValidHmacRequirement();
            AuthorizationHandlerContext context = new AuthorizationHandlerContext(new[] { requirement }, new ClaimsPrincipal(), document);

            if (accepted)
            {
                await filter.HandleAsync(context);
                Assert.True(context.HasSucceeded);
            }
            else
            {
                await Assert.ThrowsAsync<BadHmacException>(() => filter.HandleAsync(context));
            }
        }

        /// <summary>
        /// The identity name stays Identity whatever the secret, so a wrong secret is checked under
        /// a name the server knows.
        /// </summary>
        private static Hmac CreateHmac(string secret)
        {
            return new Hmac(new ServiceContext { Name = Identity }, new HmacContext { hmacIdentitys = new Dictionary<string, string> { { Identity, secret } } });
        }
    }
}
