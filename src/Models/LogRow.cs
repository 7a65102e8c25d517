namespace Ralvivia.PEXIP.Api.Models
{
    /// <summary>
    /// An audit log line; Severity is a Serilog LogEventLevel name.
    /// </summary>
    public class LogRow
    {
        public string Severity { get; set; }
        public string Component { get; set; }
        public string Message { get; set; }
    }
}
