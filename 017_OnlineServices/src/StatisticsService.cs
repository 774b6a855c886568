/*
 * Posts caller-supplied JSON statistics to the statistics service and checks whether that service
 * answers. AddAsync needs a session ID from the resource manager, builds a REST consumer around
 * GetHmac and a proxy-checked handler, and posts to the add path under Url. CanConnect blocks on a
 * GET to the ready path. Both log failures and return false instead of throwing.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Shared;
using BraraTro.Utils;
using Util;
using System.Net.Http;
using Microsoft.Extensions.Logging;


namespace Online.Services
{
    public class StatisticsService : BaseService, IStatisticsService
    {
        public StatisticsService(ILog log, IResourceManager resourceManager) :
             base(OnlineService.Statistics, log, resourceManager)
        {

        }

        public async Task<bool> AddAsync(string json)
        {
            // With no session set, nothing is sent; the same session ID is passed to the
            // consumer's Init below.
            if (resourceManager.SessionID == Guid.Empty)
            {
                log.LogDebug(GetType(), "SessionID is not set");
                return false;
            }
            

            log.LogDebug(GetType(), "Statistics Url " + Url);
            string callUrl = Url + "/v1/stats/Add/";
            log.LogDebug(GetType(), "CallUrl:" + callUrl);
            try
            {
                // A new consumer and handler are built on every call, with the proxy check done
                // against the base Url.
                GenericRestConsumer rc = new GenericRestConsumer(ConsumerContext, GetHmac, (ILogger<GenericRestConsumer>)null, new HttpClientHandler().FetchHandlerWithProxyCheck(Url, log));
                rc.Init(null, resourceManager.SessionID.ToString(), null, resourceManager.GetInternalProductName());            
                var uri = new Uri(callUrl);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // The response is not inspected, so true only means no exception was thrown.
                await rc.HttpPostAsync(uri, content);
                return true;
            }
            catch (Exception ex)
            {
                log.LogException(GetType(), "Error calling AddAsync: " + callUrl, ex);
                return false;
            }
        }

        private async Task<bool> CanConnectAsync(string callUrl)
        {
            try
            {
                using (HttpClient client = new HttpClient(new HttpClientHandler().FetchHandlerWithProxyCheck(base.Url, log)))
                using (HttpResponseMessage r = await client.GetAsync(callUrl).ConfigureAwait(false))
                {
                    // Any non-success status, such as 503, gives false; network errors fall to the
                    // catch below.
                    return r.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                log.LogException(GetType(), "Error calling CanConnect: " + callUrl, ex);
                return false;
            }
        }

        public bool CanConnect()
        {
            log.LogDebug(GetType(), "Statistics Url " + Url);
            string endPoint = "/ready";
            string callUrl = Url + endPoint;
            log.LogDebug(GetType(), "CallUrl:" + callUrl);
            // This blocks the caller until the GET completes; the inner await uses
            // ConfigureAwait(false), so its continuation does not need the caller's context.
            return CanConnectAsync(callUrl).GetAwaiter().GetResult();
        }
    }
}
