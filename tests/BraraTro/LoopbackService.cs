/*
 * InitializeAsync starts a real host on a free loopback port and DisposeAsync stops it, and xUnit
 * calls both around the tests that share it. Requests pass ErrorHandlingMiddleware, then
 * SessionLogMiddleware, then AuthorizeAsync, then the controllers, so an exception thrown by an
 * authorization handler reaches the outermost middleware and becomes the error response.
 * AuthorizeAsync discards both authorization results, so only a throwing handler stops a request.
 * Consumer signs with the same Identity and Secret the host is configured with, and OneSession
 * accepts only KnownSession.
 */
using BraraTro.Classes;
using BraraTro.Exceptions;
using BraraTro.Interfaces;
using BraraTro.Utils;
using BraraTro.Utils.AuthorizationFilters;
using BraraTro.Utils.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    /// <summary>
    /// A service on 127.0.0.1 built as a host builds it with the library: ErrorHandlingMiddleware, SessionLogMiddleware,
    /// the HMAC and session-id filters and PaginationActionFilter; and a client that calls it as the desktop folders do.
    /// </summary>
    public sealed class LoopbackService : IAsyncLifetime
    {
        public const string Identity = "tests";
        public const string Secret = "tests-secret";
        private WebApplication app;

        public string KnownSession { get; } = Guid.NewGuid().ToString();
        public string BaseUrl { get; private set; }

        public async Task InitializeAsync()
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            // Port 0 lets the system pick a free port, and after StartAsync app.Urls reports the
            // address actually bound.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            builder.Services.AddTransient<ErrorHandlingMiddleware>();
            builder.Services.Configure<ServiceContext>(o => o.Name = Identity);
            // These must equal the values Consumer signs with, or the HMAC check would reject
            // every request.
            builder.Services.Configure<HmacContext>(o => o.hmacIdentitys = new Dictionary<string, string> { { Identity, Secret } });
            builder.Services.AddSingleton<IHmac, Hmac>();
            builder.Services.AddSingleton<ISessionModel>(new OneSession(KnownSession));
            // The default IAuthorizationService hands each requirement to every registered
            // IAuthorizationHandler.
            builder.Services.AddSingleton<IAuthorizationHandler, HmacAuthorizationFilter>();
            builder.Services.AddSingleton<IAuthorizationHandler, SessionIDAuthorizationFilter>();
            builder.Services.AddAuthorization();
            // The controller lives in the test assembly, which MVC does not scan by itself because
            // the entry assembly is the test runner's.
            builder.Services.AddControllers().AddApplicationPart(typeof(LoopbackService).Assembly);

            app = builder.Build();
            app.UseMiddleware<ErrorHandlingMiddleware>();
            app.UseMiddleware<SessionLogMiddleware>();
            app.Use(AuthorizeAsync);
            app.MapControllers();
            await app.StartAsync();
            // The suffix matches the controller's braratro route.
            BaseUrl = app.Urls.First() + "/braratro";
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public GenericRestConsumer Consumer(string session)
        {
            Hmac hmac = new Hmac(new ServiceContext { Name = Identity }, new HmacContext { hmacIdentitys = new Dictionary<string, string> { { Identity, Secret } } });
            GenericRestConsumer consumer = new GenericRestConsumer(new GenericRestConsumerContext { RequestTimeOutSeconds = 10 }, hmac, httpClientHandler: new HttpClientHandler());
            // The session is the caller's choice: KnownSession passes OneSession, and any other
            // value makes the session check fail.
            consumer.Init(null, session, null, "tests");
            return consumer;
        }

        private static async Task AuthorizeAsync(HttpContext context, RequestDelegate next)
        {
            HttpRequest request = context.Request;
            // Buffering lets the body be read here for the signature check and read again by the
            // controller after the rewind below.
            request.EnableBuffering();
            string body;
            using (StreamReader reader = new StreamReader(request.Body, leaveOpen: true))
            {
                body = await reader.ReadToEndAsync();
            }
            request.Body.Position = 0;
            // A missing or non-numeric requestDateTime header leaves 0.
            int.TryParse(request.Headers["requestDateTime"], out int requestDateTime);

            IAuthorizationService authorization = context.RequestServices.GetRequiredService<IAuthorizationService>();
            // GetDisplayUrl gives the full URL with its query string, which is the URI the
            // signature is checked against.
            await authorization.AuthorizeAsync(context.User, new HmacAuthDocument
            {
                Authorization = request.Headers["X-Custom-Authorization"],
                Body = body,
                Method = request.Method,
                RequestDateTime = requestDateTime,
                uri = new Uri(request.GetDisplayUrl())
            }, new ValidHmacRequirement());
            await authorization.AuthorizeAsync(context.User, new AuthDocument { Authorization = request.Headers["X-Custom-Authorization"], SessionID = request.Headers["SessionID"] }, new ValidSessionIDRequirement());
            await next(context);
        }

        /// <summary>
        /// Only ValidateSession and GetSession by id are supported, and any id other than the one
        /// given here gets false or null.
        /// </summary>
        private sealed class OneSession : ISessionModel
        {
            private readonly string sessionId;

            public OneSession(string sessionId)
            {
                this.sessionId = sessionId;
            }

            public Task<SessionBase> GetSession(string sessionId)
            {
                return Task.FromResult(sessionId == this.sessionId ? new SessionBase { UserName = "tests" } : null);
            }

            public Task<SessionBase> GetSession(UserIdentification ui)
            {
                throw new NotSupportedException();
            }

            public Task<bool> ValidateSession(string sessionId)
            {
                return Task.FromResult(sessionId == this.sessionId);
            }

            public Task SaveState(SessionBase sessionBase, string sessionId, int sessionTimeout)
            {
                throw new NotSupportedException();
            }
        }
    }

    [Route("braratro")]
    public class LoopbackRolesController : ControllerBase
    {
        private static readonly List<string> RoleNames = new List<string> { "pupil", "teacher", "parent", "administrator", "support" };

        [HttpGet("roles")]
        [PaginationActionFilter]
        public List<Role> GetRoles()
        {
            HttpRangeHeader range = new HttpRangeHeader(Request.Headers);
            // A missing end means the whole list, and an end past the list is clipped. With "role
            // 2-3", end is min(3, 5) = 3, and Enumerable.Range(2, 2) yields positions 2 and 3,
            // which are teacher and parent. A start past end gives a negative count, which
            // Enumerable.Range rejects with an exception.
            int end = Math.Min(range.End ?? RoleNames.Count, RoleNames.Count);
            return Enumerable.Range(range.Start, end - range.Start + 1)
                .Select(i => new Role { Name = RoleNames[i - 1], Start = range.Start, End = end, TotalRecordCount = RoleNames.Count })
                .ToList();
        }
    }
}
