namespace rensaRen.Web.Models.Exceptions
{
    /// <summary>Stores the error</summary>
    public class ErrorModel
    {
        /// <summary>Gets or sets an error</summary>
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public ApiException Error { get; set; }

        /// <summary>Gets or sets an response status code</summary>
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public int StatusCode { get; set; }
    }
}
