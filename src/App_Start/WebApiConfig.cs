/*
 * Maps each request under Api/ to a controller and action by URL, with an optional trailing id,
 * e.g. Api/VMR/ListMeetings.
 */
using System.Web.Http;

namespace Ralvivia.PEXIP.Api
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "Api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
