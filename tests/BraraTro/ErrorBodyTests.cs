/*
 * Runs ErrorHandlingMiddleware in memory over a request delegate that throws
 * SessionDoesNotExistsException, wraps the written response in an HttpResponseMessage, and checks
 * that GenericException.GeneretFromHttpCallAsync throws a plain Exception naming the status and
 * quoting the body's errorCode.
 */
using BraraTro.Exceptions;
using BraraTro.Exceptions.ExceptionClasses;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    public class ErrorBodyTests
    {
        [Fact]
        public async Task ErrorBodyWithoutTrace_BecomesAPlainExceptionWithTheStatus()
        {
            ErrorHandlingMiddleware middleware = new ErrorHandlingMiddleware(NullLogger<ErrorHandlingMiddleware>.Instance, Options.Create(new ErrorHandlingMiddlewareContext()));
            DefaultHttpContext context = new DefaultHttpContext();
            context.Response.Body = new MemoryStream();

            await middleware.InvokeAsync(context, c => throw new SessionDoesNotExistsException());
            // The middleware leaves the stream at its end, and StreamContent reads from the
            // current position, so without rewinding the body would be empty.
            context.Response.Body.Position = 0;
            HttpResponseMessage response = new HttpResponseMessage((HttpStatusCode)context.Response.StatusCode) { Content = new StreamContent(context.Response.Body) };

            // ThrowsAsync<Exception> needs exactly Exception, so an exception of a derived type
            // fails the test.
            Exception e = await Assert.ThrowsAsync<Exception>(() => GenericException.GeneretFromHttpCallAsync(response, null));
            Assert.StartsWith("BadRequest", e.Message);
            Assert.Contains("\"errorCode\":699665", e.Message);
        }
    }
}
