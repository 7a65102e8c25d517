/*
 * Starts the service: sets a Serilog logger that writes every level from Verbose up to a file
 * under App_Data, logs the start, then registers the Web API routes.
 */
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using Serilog;

namespace Ralvivia.PEXIP.Api
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(HostingEnvironment.MapPath("~/App_Data/api-log.txt"))
                .CreateLogger();
            Log.Information("Service starting");
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
