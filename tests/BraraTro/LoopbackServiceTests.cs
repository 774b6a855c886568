/*
 * One LoopbackService, started once for the class through IClassFixture, serves three paths:
 * paging through Roles, an error reaching GenericRestConsumer as its typed exception, and the
 * Request.GetRestResponse helper signing with a given identity and surfacing the server's error.
 */
using BraraTro.Classes;
using BraraTro.Exceptions.ExceptionClasses;
using BraraTro.Utils;
using BraraTro.Utils.Helpers.IntegrationTest;
using BraraTro.Utils.WebServiceSettings;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    public class LoopbackServiceTests : IClassFixture<LoopbackService>
    {
        private readonly LoopbackService service;

        public LoopbackServiceTests(LoopbackService service)
        {
            this.service = service;
        }

        [Fact]
        public async Task SignedPagedCall_SendsRangeAndReadsTheTotalFromContentRange()
        {
            // Roles is given the service address under the Api name.
            WebServiceUrls urls = new WebServiceUrls { urls = new Dictionary<string, string> { { "Api", service.BaseUrl } } };
            Roles roles = new Roles(service.Consumer(service.KnownSession), Options.Create(urls), null);

            // These are items 2 to 3 of the five role names, which are teacher and parent, with a
            // total of 5.
            PagedResult<Role> page = await roles.GetDataUsingPaginationAsync(2, 3);

            Assert.Equal(5, page.TotalResults);
            Assert.Equal(new[] { "teacher", "parent" }, page.Result.Select(r => r.Name));
        }

        [Fact]
        public async Task ServerError_ReachesACallerWithoutLoggerAsItsType()
        {
            // A new Guid never equals KnownSession, so OneSession rejects it.
            GenericRestConsumer consumer = service.Consumer(Guid.NewGuid().ToString());

            // The error body written by ErrorHandlingMiddleware comes back as
            // SessionDoesNotExistsException with its id and its 400 status.
            SessionDoesNotExistsException e = await Assert.ThrowsAsync<SessionDoesNotExistsException>(() => consumer.HttpGetAsync<List<Role>>(new Uri(service.BaseUrl + "/roles")));

            Assert.Equal(ExceptionIDEnums.SessionDoesNotExistsException, e.ExceptionID);
            Assert.Equal(400, e.StatusCode);
            Assert.StartsWith("ErrorMessage: Bad Request.", e.Message);
        }

        [Fact]
        public void TestHelperRequest_SignsWithTheCallersIdentityAndReportsTheServersError()
        {
            Dictionary<string, string> identity = new Dictionary<string, string> { { LoopbackService.Identity, LoopbackService.Secret } };

            string roles = Request.GetRestResponse(service.BaseUrl + "/roles", service.KnownSession, hmacIdentifier: identity, authHeaderName: "X-Custom-Authorization");

            Assert.Contains("administrator", roles);
            // With an unknown session the helper throws a plain Exception whose message begins
            // with the status name.
            Exception e = Assert.Throws<Exception>(() => Request.GetRestResponse(service.BaseUrl + "/roles", Guid.NewGuid(), hmacIdentifier: identity, authHeaderName: "X-Custom-Authorization"));
            Assert.StartsWith("BadRequest", e.Message);
        }
    }
}
