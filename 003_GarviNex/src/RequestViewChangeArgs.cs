/*
 * Carries a view-change request: the target view, an optional request and its data, and a success
 * flag.
 */
namespace GarviNex
{
    public class RequestViewChangeArgs
    {
        public string View { get; set; }
        public string Request { get; set; }
        public object RequestData { get; set; }

        /// <summary>
        /// Used for detecting failed requests.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Success is not set here, so it starts false until someone sets it.
        /// </summary>
        public RequestViewChangeArgs(string view, string request = null, object requestData = null)
        {
            this.View = view;
            this.Request = request;
            this.RequestData = requestData;
        }
    }
}
