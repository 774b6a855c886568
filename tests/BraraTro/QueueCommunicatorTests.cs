using BraraTro.SoftwareIntegration.Queue;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    public class QueueCommunicatorTests
    {
        [SqsFact]
        public async Task Message_IsSentAndReceived()
        {
            // The SDK's own settings: AWS_ENDPOINT_URL_SQS points it at the server on this machine; any key will do there.
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID") ?? "tests");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY") ?? "tests");
            QueueCommunicatorContext context = new QueueCommunicatorContext { QueuesName = "braratro-tests-" + Guid.NewGuid().ToString("N") };
            QueueCommunicator communicator = new QueueCommunicator(NullLogger<QueueCommunicator>.Instance, Options.Create(context));

            QueueCommunicatorConnection connection = await communicator.GetConnectionAsync();

            Assert.True(await connection.SendMessageAsync("spelling job 42"));
            Assert.Equal("spelling job 42", await connection.GetNextItem());
        }
    }

    /// <summary>
    /// Runs only where AWS_ENDPOINT_URL_SQS names an SQS-compatible server on this machine (.ci/run starts one with sqs-server.mjs).
    /// </summary>
    public sealed class SqsFactAttribute : FactAttribute
    {
        public SqsFactAttribute()
        {
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_SQS");
            if (string.IsNullOrEmpty(endpoint) || !new Uri(endpoint).IsLoopback)
            {
                Skip = "AWS_ENDPOINT_URL_SQS does not name an SQS-compatible server on this machine.";
            }
        }
    }
}
